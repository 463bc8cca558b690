/*
 * On Start, deactivates every child of settingsParent (this transform by default) and activates
 * one chosen at random. Random.Range with int bounds excludes the upper bound, so the index runs
 * from 0 to count − 1.
 */
using UnityEngine;

public class RandomLevelSettings : MonoBehaviour
{
    [SerializeField] private Transform settingsParent;

    private void Start()
    {
        if (settingsParent == null)
        {
            settingsParent = transform;
        }

        int count = settingsParent.childCount;

        if (count == 0)
        {
            return;
        }

        int randomIndex;

        for (int i = 0; i < count; i++)
        {
            settingsParent.GetChild(i).gameObject.SetActive(false);
        }

        randomIndex = Random.Range(0, count);
        settingsParent.GetChild(randomIndex).gameObject.SetActive(true);
    }
}
