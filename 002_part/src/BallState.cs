/*
 * Holds the ball's position, velocity, rotation, spin, power and element values as one
 * serializable struct, copied by value wherever it is assigned.
 */
using System;
using UnityEngine;

[Serializable]
public struct BallState {
    public Vector3 position;
    public Vector3 velocity;
    public Quaternion rotation;

    public Vector3 previousPosition;

    public bool wasAirborne;

    public float spinDurationLeft;
    public float spinAngle;

    public int powerLevel;

    public int fxState;

    public string elementStateName;
    public string previousElementStateName;

    public int elementTeamId;
}
