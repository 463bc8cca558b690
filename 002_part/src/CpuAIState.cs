/*
 * Per CPU player AI values: a target point, when it next updates, and harassment timers.
 */
using System;
using UnityEngine;

[Serializable]
public struct CpuAIState {
    public Vector3 target;
    public float nextTargetUpdate;
    public bool shouldPassTheBall;
    public float counterCloseToEnemy;
    public float harassmentTimer;
    public float harrassmentLimit;
}
