/*
 * Logs goalkeeper behaviour against shots and defines the flat, serializable data classes that
 * hold a mid-match snapshot. GKShotLog keeps a single in-flight record in static state. OnKick
 * opens it, NoteThreat and NoteDive annotate it, and it is closed by keeper contact, by Tick
 * seeing a Goal or GoalKick boundary event that differs from the one at the kick, by a 3-second
 * timeout, or by the next qualifying kick. Close appends one text line per shot. The snapshot
 * classes hold only data, and GameSnapshotData nests the ball, camera, curtain, dead-ball, team,
 * AI and input-map snapshots together with the trajectory and aiming state.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Diagnostics: every on-frame shot writes one line with what the keeper
/// did about it and where the ball ended.  Armed on the kick (skips low
/// taps and slow balls), closed at the FIRST boundary event after the kick.
/// </summary>
public static class GKShotLog
{
    /// <summary>
    /// File.AppendAllText resolves this relative path against the process's current working
    /// directory.
    /// </summary>
    private const string PATH = "Temp/gk_shots.log";

    /// <summary>
    /// Only one shot is tracked at a time. A new kick overwrites the whole record, which resets
    /// threatSeen to false and dive to null.
    /// </summary>
    private struct Rec
    {
        /// <summary>
        /// Every Note method and Tick checks this flag first, so calls made while no shot is open
        /// are ignored.
        /// </summary>
        public bool   open;
        public float  t0;                  // Time.time at shot
        public Vector3 origin, vel;
        public int    gkTeam;
        public Vector3 gkAtKick;
        public bool   threatSeen;
        public string dive;                // anim name
        public float  diveAt;              // seconds after kick
        public Vector3 diveFrom;
        /// <summary>
        /// This is the boundary event current at the kick. Tick only closes on an event that
        /// differs from it, so a stale Goal left over from earlier play is not read as this shot's
        /// result.
        /// </summary>
        public DeadBall.BoundaryEvent evAtKick;
    }
    private static Rec r;

    // ---- capture ------------------------------

    public static void OnKick(Vector3 origin, Vector3 vel, Ball.PowerLevel power)
    {
        // The enum is compared by its underlying integer, so any power ranked below SHOOT is
        // dropped.
        if ((int)power < (int)Ball.PowerLevel.SHOOT) return;    // taps aren't shots
        // Because the test is strictly less-than, a ball at 11.9 is rejected while one at exactly
        // 12 is logged.
        if (vel.magnitude < 12f) return;                          // crosses/long balls aren't shots
        var gm = Game.Instance; if (gm == null) return;
        // The earlier record is written out before it is overwritten, so no shot is lost silently.
        if (r.open) Close("superseded");                          // previous shot's keeper never acted
        // The keeper's team comes from the sign of vel.x. For example, vel.x = 5 means team 2
        // defends, while vel.x = -5 or exactly 0 means team 1.
        r = new Rec {
            open = true, t0 = Time.time, origin = origin, vel = vel,
            gkTeam = vel.x > 0f ? 2 : 1,      // team attacking +X is shooting AT
            evAtKick = gm.m_deadBall.lastEvent
        };
        // If no keeper is found, gkAtKick keeps its default of the zero vector.
        var gk = (r.gkTeam == 2 ? gm.team2 : gm.team1).getGoalKeeper();
        if (gk != null) r.gkAtKick = gk.m_position;
    }

    /// <summary>
    /// The threat flag is sticky: once set it stays true until the next kick, and calls passing
    /// false never clear it.
    /// </summary>
    public static void NoteThreat(int gkTeamId, bool threat)
    {
        if (r.open && gkTeamId == r.gkTeam && threat) r.threatSeen = true;
    }

    /// <summary>
    /// Only the first dive is kept, and its time is measured from the kick. For example, t0 = 10.00
    /// and Time.time = 10.45 gives diveAt = 0.45.
    /// </summary>
    public static void NoteDive(int gkTeamId, string anim, Vector3 from)
    {
        if (!r.open || gkTeamId != r.gkTeam || r.dive != null) return; // first dive only
        r.dive = anim; r.diveAt = Time.time - r.t0; r.diveFrom = from;
    }

    /// <summary>
    /// Contact closes the record at once with CONTACT, so a goal that follows the touch is not
    /// logged for this shot.
    /// </summary>
    public static void NoteKeeperContact(int gkTeamId)
    {
        if (r.open && gkTeamId == r.gkTeam) Close("CONTACT");
    }

    /// <summary>Once per frame: close on the first boundary event.</summary>
    public static void Tick()
    {
        // Three outcomes can close the record here: GOAL, WIDE, or expired once more than 3
        // seconds have passed. Any other new boundary event falls through to the timeout.
        if (!r.open) return;
        // Without a Game the record is dropped without writing a line.
        var gm = Game.Instance; if (gm == null) { r.open = false; return; }
        var ev = gm.m_deadBall.lastEvent;
        // Only a change from evAtKick counts. An event that was already current at the kick never
        // ends the shot early.
        if (ev != r.evAtKick)
        {
            if (ev == DeadBall.BoundaryEvent.Goal) { Close("GOAL"); return; }
            else if (ev == DeadBall.BoundaryEvent.GoalKick) { Close("WIDE"); return; }
        }
        // safety: close after 3s regardless (ball bounced around in play)
        if (Time.time - r.t0 > 3f) Close("expired");
    }

    /// <summary>
    /// open is cleared before anything else, so later Note calls and Ticks ignore this shot. The
    /// remaining fields stay as they are until the next kick replaces them.
    /// </summary>
    private static void Close(string outcome)
    {
        r.open = false;
        // The ball's end position is sampled at the moment of closing, not at the boundary event
        // itself.
        var ball = Game.Instance != null ? Game.Instance.getBallPosition(0f) : Vector3.zero;
        // Shot origin and keeper positions are printed as x and z only, while ballEnd also
        // includes height y. The timestamp is wall-clock time to a tenth of a second.
        string line =
            $"{System.DateTime.Now:HH:mm:ss.f} SHOT from=({r.origin.x:F1},{r.origin.z:F1}) " +
            $"vel={r.vel.magnitude:F1} velY={r.vel.y:F1} " +
            $"gk=t{r.gkTeam}@({r.gkAtKick.x:F1},{r.gkAtKick.z:F1}) " +
            $"threatSeen={(r.threatSeen?"Y":"N")} " +
            $"dive={(r.dive??"NONE")}" + (r.dive!=null ? $"@{r.diveAt:F2}s from=({r.diveFrom.x:F1},{r.diveFrom.z:F1})" : "") + " " +
            $"outcome={outcome} ballEnd=({ball.x:F1},{ball.y:F1},{ball.z:F1})\n";
        // Write failures are swallowed, so a missing Temp folder or a locked file only loses that
        // line.
        try { File.AppendAllText(PATH, line); } catch { }
    }
}

/// <summary>
/// Mid-match state snapshot types for save/restore.
/// </summary>
[Serializable]
public class PlayerSnapshot
{
    /// <summary>
    /// Player transform, movement and per-state fields are copied out as plain values. The generic
    /// action is nested below as its own serializable object.
    /// </summary>
    public Vector3 position;
    public Quaternion rotation;
    public int state;
    public float stateTimer;
    public float speed;
    public float accel;
    public Vector3 moveDirection;
    public Vector3 targetPosition;
    public bool hasToMoveToTarget;
    public int hp;
    public float dashTimer;
    public float ballGrabCooldown;
    public float ballHitCooldown;
    public bool ballShot;
    public float ballExtraForceDuration;
    public float ballExtraForceScripted;
    public float aiRandomTimer;
    public SoccerPlayer.AnimMarkers markers;
    public bool controllerAssignedThisFrame;
    public int teamId;
    public int playerIndex;
    // States with private fields
    public bool diveRight;
    public bool throwinTop;
    public float rotY;
    public bool cornerShot;
    public bool goalkickShot;
    public Quaternion savedRotation;
    public Vector3 savedPosition;
    public Vector3 posAtStateStart;
    public Quaternion rotAtStateStart;
    public Vector3 directionAfterContrePied;
    public Vector3 crosshairShift;
    public bool autoGotoCross;
    public Vector3 ballDirection;
    public Quaternion startRotation;
    public bool projectileLaunched;
    public int punchVictimIndex;
    // Element animation freeze support
    public string elementBodyName;
    public string animName;             // name of current clip
    /// <summary>
    /// A normalized time of 0.5, for example, means the clip was halfway through.
    /// </summary>
    public float animNormalizedTime;    // 0..1 where we froze it
    public int animFrameCounter;
    public int animTotalFrames;
    // Per-bone positions
    public Vector3 boneHips;
    public Vector3 boneLeftFoot, boneRightFoot;
    public Vector3 boneLeftHand, boneRightHand;
    public Vector3 boneHead;
    // Active action info
    public GenericActionSnapshot genericAction;
}

/// <summary>
/// Holds the settings of the player's active generic action, referenced from
/// PlayerSnapshot.genericAction.
/// </summary>
[Serializable]
public class GenericActionSnapshot
{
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
}

/// <summary>
/// Ball physics plus its element states, which are stored by name as strings rather than as object
/// references.
/// </summary>
[Serializable]
public class BallSnapshot
{
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 angularVelocity;
    public Quaternion rotation;
    public float spinDurationLeft;
    public float spinAngle;
    public int powerLevel;
    public string elementStateName;
    public string previousElementStateName;
    public int fxState;
    public int elementTeamId;
    public Vector3 previousPosition;   // for idle rotation
    public bool wasAirborne;
}

/// <summary>
/// Tracking flags plus the world transforms of the virtual, zoom and main cameras.
/// </summary>
[Serializable]
public class CameraSnapshot
{
    public bool trackingActive;
    public Vector3 offenseBias;
    public Vector3 trackerPosition;
    public bool zoomActive;
    // Camera transforms
    public Vector3 virtualCamPosition;
    public Quaternion virtualCamRotation;
    public Vector3 zoomCamPosition;
    public Quaternion zoomCamRotation;
    public Vector3 mainCamPosition;
    public Quaternion mainCamRotation;
}

/// <summary>
/// Per-team score and power. GameSnapshotData holds one instance for each of team1 and team2.
/// </summary>
[Serializable]
public class TeamSnapshot
{
    public int score;
    public int scoreAdd;
    public int power;
}

[Serializable]
public class CpuAISnapshot
{
    public int controllerIndex;
    public Vector3 target;
    public float nextTargetUpdate;
    public bool shouldPassTheBall;
    public float harassmentTimer;
    public float harrassmentLimit;
    public float counterCloseToEnemy;
}

/// <summary>
/// Dead-ball bookkeeping, with the throw-in participants and kicker stored as integer indices.
/// </summary>
[Serializable]
public class DeadBallSnapshot
{
    public int throwinTeamId;
    public int throwinPlayerIndex;
    public int throwinPartnerIndex;
    public int kickerIndex;
    public bool ballReplaced;
    public Vector3 cornerKickPosition;
    public int lastEvent;
}

[Serializable]
public class CurtainSnapshot
{
    public int state;
    public int frameTimer;
    public int duration;
}

[Serializable]
public class InputsMapEntry
{
    public int controllerIndex;
    public int playerAllIndex;
    public int driver;
    public int controlsMode;
}

/// <summary>
/// The root object of a snapshot. Nested game objects are stored as snapshot classes, indices or
/// strings rather than as live references.
/// </summary>
[Serializable]
public class GameSnapshotData
{
    /// <summary>
    /// Because a const is static, CURRENT_VERSION is not a serialized field. Only version travels
    /// with the data.
    /// </summary>
    public const int CURRENT_VERSION = 5;

    public int version;
    public string name;
    public string comment;
    public string timestamp;

    // Top-level Game state
    public int gameState;
    public float stateTimer;
    public float stateTimerUnscaled;
    public int dipSwitches;
    /// <summary>
    /// This is an array with one bool per entry, and its length is not fixed here.
    /// </summary>
    public bool[] subStates;

    // Match clock and scheduling
    public float remainingTime;
    public int kickoffTeamId;
    public bool slowMotionEnabled;
    public float freezeDuration;
    public int outOfBoundsState;

    // Ball event state
    public string ballEventName;
    public Vector3 ballEventPosition;

    // Practice panel state
    public string practiceEventLabel;
    public bool practiceEventScored;

    // HUD text state
    public string hudBigLabel;

    // Ball ownership/touch tracking
    public int ballOwnerIndex;
    public int lastOwnerIndex;
    public int lastToTouchIndex;
    public int ballPowerLevel;
    public string ballElementName;
    public BallSnapshot ball;
    public Vector3 lastBallPosition;
    /// <summary>
    /// The random generator's state is kept as a string alongside the integer matchSeed.
    /// </summary>
    public string rngState;
    public int matchSeed;
    // Camera system
    public CameraSnapshot camera;
    // Screen curtain
    public CurtainSnapshot curtain;
    // DeadBall manager
    public DeadBallSnapshot deadBall;
    // Teams (score, power)
    public TeamSnapshot team1, team2;
    // Player states
    public SPState[] players;
    // CPU AI state
    public CpuAISnapshot[] cpuAIs;
    // Input controller mapping
    public InputsMapEntry[] inputsMapsTeam1;
    public InputsMapEntry[] inputsMapsTeam2;
    // Ball trajectory prediction state
    public bool trajectoryActive;
    public int trajectoryPlaybackFrame;
    public int trajectoryPredictedFrames;
    /// <summary>
    /// Positions, velocities and rotations are stored as separate arrays, together with per-element
    /// goal and keeper intersection arrays.
    /// </summary>
    public Vector3[] trajectoryPositions;
    public Vector3[] trajectoryVelocities;
    public Quaternion[] trajectoryRotations;
    public float trajectorySpinAngle;
    public float trajectorySpinLeft;
    public int trajectoryGroundHitFrame;
    public Vector3 trajectoryGroundHitPosition;
    public bool[] trajectoryIntersectsGoal;
    public bool[] trajectoryIntersectsKeeper;
    public Vector3[] trajectoryGoalIntersectionPos;
    public float[] trajectoryGoalIntersectionTime;
    public Vector3[] trajectoryKeeperIntersectionPos;
    public float[] trajectoryKeeperIntersectionTime;
    // Direction selector shot candidate aiming
    public Vector3 directionSelectorCurrentVec;
    public Vector3 directionSelectorDirBase;
    public float directionSelectorMaxRotY;
    public bool directionSelectorActive;
    public float directionSelectorRotationSpeed;
    public int directionSelectorKickerIndex;
    // Ball trajectory simulator state
    public Vector3 simPosition;
    public Vector3 simVelocity;
    public Quaternion simRotation;
    public float simSpinAngle;
    public float simSpinTimeLeft;
}
