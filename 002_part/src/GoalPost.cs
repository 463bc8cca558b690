/*
 * A MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class GoalPost : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
