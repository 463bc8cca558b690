/*
 * Lets player 1 step left or right through three stage buttons and keeps the chosen one focused
 * with Select. Start rebuilds the list from the three fields, replacing any serialized list, and
 * must run before Update. Both directions wrap, so moving left from index 0 lands on the last
 * stage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SF;

public class StageSelect : MonoBehaviour
{
    public Button neotokyo;
    public Button stadium;
    public Button trainingField;

    public List<Button> stages;
    public int selectedIndex = 0;

    void Start()
    {
        stages = new List<Button>() { neotokyo, stadium, trainingField };
        selectCurrent();
    }

    void Update()
    {
        if (SFInput.arcade1P(PlayerController.Mask.Left, false))
        {
            selectedIndex--;
            if (selectedIndex < 0)
                selectedIndex = stages.Count - 1;

            selectCurrent();
        }
        if (SFInput.arcade1P(PlayerController.Mask.Right, false))
        {
            selectedIndex++;
            if (selectedIndex >= stages.Count)
                selectedIndex = 0;

            selectCurrent();
        }
    }

    public void selectCurrent()
    {
        stages[selectedIndex].Select();
    }
}
