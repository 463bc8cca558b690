/*
 * Groups one player move's settings into a single serializable value type that is copied whole on
 * assignment: animation names, look-at and rotation flags, sound, impact, invincibility, element
 * and saved values.
 */
using System;
using UnityEngine;

[Serializable]
public struct ActionState {
    public bool rotateTowardsTarget;
    public float speedRotationToTarget;

    public string anim;
    public string animMirrored;

    public bool lookAtGoal;
    public bool lookAtBall;

    public bool applyFlipZ;

    public int soundStart;
    public int soundImpact;
    public int soundWhif;

    public int impactBone;
    public float impactMaxDistance;
    public Vector3 impactBaseVel;
    public Vector3 impactExtraVel;

    public bool invincibleToTackle;
    public bool invincibleToPunch;

    public int target;
    public bool applyCorridorToReceiver;

    public int transitTo;

    public float spinAngle;
    public bool releaseBall;

    public float randomYRotation;

    /// <summary>
    /// Left at default, these saved fields are zero; for the Quaternion that means all four
    /// components are zero, not the identity rotation.
    /// </summary>
    public Quaternion savedRotation;
    public Vector3 savedJoyDirection;
    public int savedTargetPlayerIndex;

    public int powerLevel;

    public bool airGlide;
    public float airGlideSpeed;

    public bool slowmotionUntilImpact;

    public int fxBoneName;
    public int fxBone;

    public int powerBonus;

    public bool imbueElement;

    public bool ignoreCrosshair;
}
