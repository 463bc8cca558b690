/*
 * A MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class SoccerGoal : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
