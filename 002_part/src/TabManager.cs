using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Immutable pairing of a tab's label and its panel object.
/// </summary>
public class TabConfig
{
    public string TabName { get; }
    public GameObject TabPanel { get; }

    public TabConfig(string tabName, GameObject tabPanel)
    {
        TabName = tabName;
        TabPanel = tabPanel;
    }
}

/// <summary>
/// Empty placeholder component.
/// </summary>
public class TextCanvas : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
