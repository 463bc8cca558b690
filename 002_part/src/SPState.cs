/*
 * Stores one soccer player's values as one serializable struct: identity, transform, state timing,
 * animation, movement, ball handling, health and the current action.
 */
using System;
using UnityEngine;

[Serializable]
public struct SPState {
    public int teamId;
    public int playerIndex;
    public bool isGoalKeeper;

    public Vector3 position;
    public Quaternion rotation;

    public SoccerPlayer.PlayerState state;
    public float stateTimer;
    public Vector3 posAtStateStart;
    public Quaternion rotAtStateStart;
    public bool skipStateUpdate;

    public string currentAnimName;
    public int animFrameCounter;
    public int animTotalFrames;
    public bool animLooping;

    public float speed;
    public float accel;

    public Vector3 lastMove;
    public Vector3 moveDirection;
    public Vector3 lastIntent;

    public Vector3 targetPosition;
    public bool hasToMoveToTarget;

    public Vector3 directionAfterContrePied;
    public bool diveRight;
    public bool autoGotoCross;

    public float ballGrabCooldown;
    public float ballHitCooldown;

    public Vector3 ballDirection;
    public bool ballShot;

    public float ballExtraForceDuration;
    public float ballExtraForceScripted;

    public int hp;
    public float dashTimer;

    /// <summary>
    /// Default-initialized Quaternion fields here are all zeros rather than the identity rotation,
    /// so they need explicit values before use as rotations.
    /// </summary>
    public Quaternion startRotation;

    public Quaternion savedRotation;
    public Vector3 savedPosition;

    public Vector3 crosshairShift;

    public float rotY;

    public bool controllerAssignedDuringThisFrame;

    public bool throwinTop;
    public bool cornerShot;
    public bool goalkickShot;

    public bool projectileLaunched;

    public float aiRandomTimer;

    public string gkGenericDefenseAnim;

    public string currentElementName;

    public int punchVictimIndex;

    /// <summary>
    /// Because ActionState is a struct, this field is never null and is copied whole with each
    /// SPState; hasAction is a separate flag beside it.
    /// </summary>
    public ActionState action;

    public bool hasAction;
}
