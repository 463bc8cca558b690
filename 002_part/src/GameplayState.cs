/*
 * Gathers match-wide values with nested team, ball, per-player and CPU AI states into one
 * serializable struct.
 */
using System;
using UnityEngine;

[Serializable]
public struct GameplayState {
    public int gameState;
    public float stateTimer;
    public float stateTimerUnscaled;
    public int dipSwitches;
    public int kickoffTeamId;
    public int ballOwnerIndex;
    public int lastOwnerIndex;
    public int lastToTouchIndex;
    public int ballPowerLevel;
    public float freezeDuration;
    public bool slowMotionEnabled;
    public int outOfBoundsState;
    public string ballEventName;
    public Vector3 ballEventPosition;
    public string practiceEventLabel;
    public bool practiceEventScored;
    public Vector3 lastBallPosition;

    public float remainingTime;
    public float timeScale;

    public bool isDemoGame;
    public bool gameEnded;

    public int attractTimer;

    public string rngState;

    public Vector3 directionSelectorCurrentVec;
    public Vector3 directionSelectorDirBase;
    public float directionSelectorMaxRotY;
    public bool directionSelectorActive;

    /// <summary>
    /// As structs, the team and ball values are copied in full with the enclosing state, unlike the
    /// arrays below.
    /// </summary>
    public STeamState team1;
    public STeamState team2;
    public BallState ball;
    /// <summary>
    /// Copying a GameplayState copies only these array references, so both copies share and modify
    /// the same player and AI entries.
    /// </summary>
    public SPState[] players;
    public CpuAIState[] cpuAIs;
    public int[] cpuAIControllerIndices;
}
