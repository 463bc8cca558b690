/*
 * Runs one footballer tick by tick. Game calls Tick, which counts down the timers, runs the state
 * machine in updateState, advances the clip clock, then pushes m_position, m_rotation and the
 * baked pose to the transform. States change only through initState, which resets the state timer
 * and starts the state's clip; updateState reads the controller's stick and buttons, formation
 * spots, keeper threat checks and clip ends to choose the next state. A button press builds a
 * SoccerAction that GENERIC_ACTION plays: at the clip's impact tick doImpact kicks the ball
 * through Game.kickBall or resolves a tackle, and when the clip ends the player enters the
 * action's transitTo. CaptureState and ApplyState copy the logical fields, the running action
 * included, into and out of an SPState.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// One player of a team, on the Resources prefab "3d/player/SoccerPlayer3D". Game ticks it (Tick); it
/// follows its controller's input (human or CPUAI) or runs to its formation spot, and kicks the ball
/// through SoccerAction and Game.kickBall. m_position and m_rotation are the logical state; the
/// transform follows them.
/// </summary>
public class SoccerPlayer : MonoBehaviour
{
    /// <summary>
    /// States that initState has no case for (the wobbles, falls, stand-ups and EJECTED) play a
    /// clip named after the lower-cased member, so renaming one also renames the clip it needs. An
    /// action's transitTo is saved as an int, so reordering members changes what a saved state
    /// loads.
    /// </summary>
    public enum PlayerState
    {
        WAITING,
        MOVE,
        MOVE_TO_TARGET,
        RUN,
        BALL_CONTROL,
        GENERIC_ACTION,
        THROWIN_IDLE,
        CORNERKICK_IDLE,
        GOALKICK_IDLE,
        GK_MOVE,
        GK_IDLE_BALL,
        GK_GENERIC_DEFENSE,
        GK_CLEAR_HAND,
        GK_CLEAR_FOOT,
        WOBBLE,
        WOBBLE_STOMACH,
        WOBBLE_WAIST,
        FALL_BACKWARD,
        FALL_FORWARD,
        STANDUP_BACK,
        STANDUP_STOMACH,
        EJECTED,
        DODGE,
    }

    /// <summary>
    /// A keeper's arm segment from a to b with radius r, in world space.
    /// </summary>
    public struct BodyCapsule
    {
        /// <summary>
        /// GetDiveCapsules fills these from bone pairs of the baked clip, moved into the world; r
        /// is always 0.15.
        /// </summary>
        public Vector3 a, b;
        public float r;
    }

    /// <summary>
    /// The current clip's best strike frame (AnimMeta's tag), -1 when the clip has none.
    /// </summary>
    [System.Serializable]
    public struct AnimMarkers
    {
        /// <summary>
        /// A baked-clip frame index, not a tick: impactTick converts it to ticks through the clip's
        /// sample rate and the playback speeds.
        /// </summary>
        public int bestStrike;
    }

    // --- Identity (set by Team) ---
    public Team team;
    /// <summary>
    /// m_playerIndex also picks the formation role (10 minus the index) and the default skin file
    /// name.
    /// </summary>
    public int m_teamId;
    public int m_playerIndex;
    /// <summary>
    /// Turns a MOVE request in initState into GK_MOVE and changes the idle clips and the height the
    /// ball is held at.
    /// </summary>
    public bool m_isGoalKeeper;

    // --- Logical transform ---
    public Vector3 m_position;
    /// <summary>
    /// The writes in this class keep it a pure yaw (a LookRotation of a flattened vector, or a
    /// Y-axis Euler); Tick and ApplyState can copy in other rotations.
    /// </summary>
    public Quaternion m_rotation = Quaternion.identity;
    public Vector3 forward => m_rotation * Vector3.forward;
    /// <summary>
    /// What syncTransform last wrote; Tick compares the transform against these to catch moves made
    /// by other scripts.
    /// </summary>
    private Vector3 m_lastTransformPosition;
    private Quaternion m_lastTransformRotation;

    // --- State machine ---
    public PlayerState m_state;
    /// <summary>
    /// Seconds in the current state: Tick adds Game.DT and initState zeroes it. RUN, EJECTED and
    /// autoKickDue read it.
    /// </summary>
    public float m_stateTimer;
    /// <summary>
    /// Keeps the state logic from running; the pose still plays (PlayerEditor's preview player).
    /// </summary>
    public bool skipStateUpdate;
    private Vector3 m_posAtStateStart;
    private Quaternion m_rotAtStateStart;

    // --- Animation ---
    public AnimPlayer m_animPlayer;
    /// <summary>
    /// Never null, since setAnim and ApplyState replace null with an empty string, so StartsWith in
    /// holdBall and the lookups in applyPose need no null check.
    /// </summary>
    public string m_currentAnimName = "";
    /// <summary>
    /// Ticks (1/60 s at time scale 1) since the clip started; m_animTotalFrames is the clip length in ticks.
    /// </summary>
    public int m_animFrameCounter;
    public int m_animTotalFrames;
    /// <summary>
    /// When true, m_animFrameCounter keeps growing past the clip length, animFinished never reports
    /// an end, and animFrameIndex wraps the frame instead.
    /// </summary>
    private bool m_animLooping;
    /// <summary>
    /// Playback multiplier set by setAnim, where a value of zero or less becomes 1; it is not
    /// saved, and ApplyState resets it to 1.
    /// </summary>
    private float m_animSpeed = 1f;
    /// <summary>
    /// Fractional tick clock: Tick adds Game.s_timeScale each call, so slow motion lengthens a clip
    /// in ticks; m_animFrameCounter is its floor.
    /// </summary>
    private float m_animTime;
    private AnimMarkers m_markers;
    /// <summary>
    /// While set, applyPose shows the clip name and frame index on debugCanvas.
    /// </summary>
    public static bool s_showAnimDebug;
    public Canvas debugCanvas;
    public TMP_Text debugText;

    // --- Movement ---
    private float m_speed;
    /// <summary>
    /// The last tick's change of m_speed per second, as move computes it; m_speed is the ground
    /// speed along forward.
    /// </summary>
    private float m_accel;
    private Vector3 m_lastMove;
    private Vector3 m_moveDirection;
    /// <summary>
    /// The last normalised stick direction above the dead zone; DODGE reads it to pick its side.
    /// </summary>
    private Vector3 m_lastIntent;
    /// <summary>
    /// Where MOVE_TO_TARGET walks to and, for a keeper dive, where GK_GENERIC_DEFENSE glides.
    /// </summary>
    public Vector3 m_targetPosition;
    private bool m_hasToMoveToTarget;
    private Vector3 m_directionAfterContrePied;
    /// <summary>
    /// Seconds of dash left. While it is positive move multiplies the target speed by
    /// Game.DASH_SPEED_MULT, and handleButtons starts no new dash.
    /// </summary>
    public float dashTimer;

    // --- Ball ---
    public float m_ballGrabCooldown;
    /// <summary>
    /// Counts down in Tick like the grab cooldown above; canGrabBall waits for the grab cooldown,
    /// which a tackle sets to 1.5 s on its victim.
    /// </summary>
    public float m_ballHitCooldown;
    private Vector3 m_ballDirection;
    public bool m_ballShot;
    /// <summary>
    /// Seconds an action button was held before the impact; kickVelocity reaches the full extra
    /// force at 0.3 s.
    /// </summary>
    private float m_ballExtraForceDuration;
    /// <summary>
    /// For a CPU-driven kicker, m_aiRandomTimer; kickVelocity takes the larger of this and the hold
    /// fraction.
    /// </summary>
    private float m_ballExtraForceScripted;
    /// <summary>
    /// Only z is used: the aim's offset across the goal mouth, which starts on the open side and
    /// moves with the stick during the wind-up.
    /// </summary>
    private Vector3 m_crosshairShift;
    /// <summary>
    /// Set on a pass receiver by doImpact. In MOVE with no controller it sends the player at the
    /// ball's predicted spot while the ball is loose; entering MOVE, GK_MOVE or RUN clears it, and
    /// so does an owned ball.
    /// </summary>
    private bool m_autoGotoCross;
    /// <summary>
    /// The action that GENERIC_ACTION and the keeper clear states play; the caller sets it before
    /// initState(GENERIC_ACTION), which starts it.
    /// </summary>
    public SoccerAction m_genericAction;
    /// <summary>
    /// Set once the running action's impact frame has been processed.
    /// </summary>
    private bool m_projectileLaunched;
    /// <summary>
    /// Index in Team.allPlayers of the ball owner the last tackle hit, -1 when none; startAction
    /// resets it.
    /// </summary>
    private int m_punchVictimIndex = -1;

    // --- Keeper and set pieces ---
    private bool m_diveRight;
    /// <summary>
    /// The clip GK_GENERIC_DEFENSE plays. If it is empty, initState falls back to the belly catch;
    /// a "gk_dive" prefix makes the state glide to m_targetPosition.
    /// </summary>
    public string m_gkGenericDefenseAnim = "";
    /// <summary>
    /// True when the throw is taken from the positive-z touchline, which makes infield the -z
    /// direction.
    /// </summary>
    private bool m_throwinTop;
    /// <summary>
    /// Both flags are reset on entering the matching idle set-piece state and set by doImpact once
    /// the kick leaves while Game is in CORNER_KICK or GOAL_KICK.
    /// </summary>
    public bool m_cornerShot;
    public bool m_goalkickShot;
    /// <summary>
    /// Throw-in aim in degrees from straight infield, kept within plus or minus 70.
    /// </summary>
    private float m_rotY;
    private Quaternion m_startRotation = Quaternion.identity;
    private Quaternion m_savedRotation = Quaternion.identity;
    /// <summary>
    /// It has two uses: the thrower's fixed spot while a set piece waits, and the unit sidestep
    /// direction during DODGE.
    /// </summary>
    private Vector3 m_savedPosition;

    // --- Misc ---
    public int m_hp = 2;
    /// <summary>
    /// Adds to the one-second delay before a CPU takes a set piece, and serves as the extra force
    /// of a CPU-driven kick.
    /// </summary>
    public float m_aiRandomTimer;
    /// <summary>
    /// Set by assignController and cleared in Tick once the state logic has run.
    /// </summary>
    private bool m_controllerAssignedDuringThisFrame;
    private string m_currentElementName;
    /// <summary>
    /// While false, activeController returns null for every player, so players follow formation
    /// logic and set pieces are taken automatically.
    /// </summary>
    public static bool s_controlsActive;

    // --- FX ---
    private Material m_fxMaterial;
    private Material m_fxMaterial2;
    private Material m_fxMaterial3;
    private VisualEffect m_aura;

    /// <summary>
    /// handleButtons checks them in this order and takes the first pressed button that yields an
    /// action, so A beats B, and B beats C, when pressed together.
    /// </summary>
    private static readonly PlayerController.Mask[] s_actionButtons = { PlayerController.Mask.A, PlayerController.Mask.B, PlayerController.Mask.C };
    /// <summary>
    /// The keeper's catching and diving clips, which isPlayingCatchAnim reports.
    /// </summary>
    private static readonly HashSet<string> s_catchAnims = new HashSet<string> {
        "gk_forward_catch", "gk_belly_catch", "gk_dive_left", "gk_dive_right", "gk_dive_high_left", "gk_dive_high_right" };
    /// <summary>
    /// Read two at a time as segments: upper arm to forearm and forearm to hand, for the left arm
    /// and then the right, giving four segments.
    /// </summary>
    private static readonly HumanBodyBones[] s_armSegments = {
        HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
        HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand };

    void Awake()
    {
        m_animPlayer = GetComponent<AnimPlayer>();
        if (m_animPlayer != null) m_animPlayer.Init();
        // Searched including inactive children; when none is found, setFxVisualEffect and
        // setAuraActivation skip the effect.
        m_aura = GetComponentInChildren<VisualEffect>(true);
        // The logical transform starts from the prefab's placement, so the first syncTransform
        // does not move the player.
        m_position = transform.position;
        m_rotation = transform.rotation;
        syncTransform();
    }

    // ============================================================
    // --- Tick ---

    public void Tick()
    {
        // A script that moved the transform (debug tools, Haoh) moves the player.
        if (!transform.position.Equals(m_lastTransformPosition)) m_position = transform.position;
        if (!transform.rotation.Equals(m_lastTransformRotation)) m_rotation = transform.rotation;

        // Cooldowns and the state timer run on Game.DT, while the clip clock below advances by
        // s_timeScale per tick.
        float dt = Game.DT;
        m_ballGrabCooldown = Mathf.Max(0f, m_ballGrabCooldown - dt);
        m_ballHitCooldown = Mathf.Max(0f, m_ballHitCooldown - dt);
        dashTimer = Mathf.Max(0f, dashTimer - dt);
        m_stateTimer += dt;

        if (!skipStateUpdate) updateState();
        // Cleared after the state logic, whatever it did.
        m_controllerAssignedDuringThisFrame = false;

        // Each tick adds s_timeScale, so at 0.5 a 60-tick clip takes 120 ticks. A non-looping
        // counter stops at m_animTotalFrames, which keeps animFinished true once the clip has
        // ended.
        m_animTime += Game.s_timeScale;
        m_animFrameCounter = m_animLooping ? (int)m_animTime : Mathf.Min((int)m_animTime, m_animTotalFrames);
        // The transform is synced before the pose is applied, so the next Tick's comparison sees
        // no outside move.
        syncTransform();
        applyPose();
    }

    private void updateState()
    {
        switch (m_state)
        {
            // Stands and keeps turning toward the ball at the rotation speed.
            case PlayerState.WAITING:
                m_speed = 0f;
                turnTowards(Game.Instance.getBallPosition() - m_position);
                break;

            case PlayerState.MOVE:
                updateMove(true);
                break;

            // Like MOVE but ignores buttons; after half a second it becomes MOVE. A throw-in ends
            // in RUN.
            case PlayerState.RUN:
                updateMove(false);
                if (m_stateTimer > 0.5f) initState(PlayerState.MOVE);
                break;

            case PlayerState.MOVE_TO_TARGET:
                updateMoveToTarget();
                break;

            // Coasts to a stop with the ball pinned, and returns to MOVE when the ball_control
            // clip ends.
            case PlayerState.BALL_CONTROL:
                slowDown();
                if (hasBall()) holdBall();
                if (animFinished("ball_control")) initState(PlayerState.MOVE);
                break;

            // The keeper's clear states reuse the action runner; initState built their action.
            case PlayerState.GENERIC_ACTION:
            case PlayerState.GK_CLEAR_HAND:
            case PlayerState.GK_CLEAR_FOOT:
                updateAction();
                break;

            case PlayerState.THROWIN_IDLE:
                updateThrowIn();
                break;

            case PlayerState.CORNERKICK_IDLE:
            case PlayerState.GOALKICK_IDLE:
                updateSetPiece();
                break;

            case PlayerState.GK_MOVE:
                updateKeeper();
                break;

            case PlayerState.GK_IDLE_BALL:
                updateKeeperWithBall();
                break;

            // A dive glides at 10 per second to the landing point dive chose, while a catch stays
            // put. When the clip ends the keeper keeps the ball in GK_IDLE_BALL or goes back to
            // GK_MOVE.
            case PlayerState.GK_GENERIC_DEFENSE:
                if (m_gkGenericDefenseAnim.StartsWith("gk_dive")) glideTo(m_targetPosition, 10f);
                if (hasBall()) holdBall();
                if (animFinished(m_currentAnimName)) initState(hasBall() ? PlayerState.GK_IDLE_BALL : PlayerState.GK_MOVE);
                break;

            case PlayerState.DODGE:
                // Sidestep to the side saved at the start, ball at the feet
                m_position += m_savedPosition * 6f * Game.DT;
                if (hasBall()) holdBall();
                if (animFinished("dodge")) initState(PlayerState.MOVE);
                break;

            // Pushed backward at 8 per second, falling linearly to zero after one second in the
            // state (6 at 0.25 s), then stands up from the back.
            case PlayerState.EJECTED:
                m_position -= forward * Mathf.Max(0f, 8f - 8f * m_stateTimer) * Game.DT;
                if (animFinished("ejected")) initState(PlayerState.STANDUP_BACK);
                break;

            // Each fall leads to its stand-up: backward to STANDUP_BACK, forward to
            // STANDUP_STOMACH.
            case PlayerState.FALL_BACKWARD:
            case PlayerState.FALL_FORWARD:
                if (animFinished(m_currentAnimName))
                    initState(m_state == PlayerState.FALL_BACKWARD ? PlayerState.STANDUP_BACK : PlayerState.STANDUP_STOMACH);
                break;

            // When a wobble or stand-up clip ends, the element mark is cleared and control returns
            // to MOVE (GK_MOVE for a keeper).
            case PlayerState.WOBBLE:
            case PlayerState.WOBBLE_STOMACH:
            case PlayerState.WOBBLE_WAIST:
            case PlayerState.STANDUP_BACK:
            case PlayerState.STANDUP_STOMACH:
                if (animFinished(m_currentAnimName))
                {
                    m_currentElementName = null;
                    initState(PlayerState.MOVE);
                }
                break;
        }
        // Whatever the state, the position ends the update flattened to y 0 and clamped 3 units
        // beyond the pitch lines; states that push the body (EJECTED, DODGE, dives) are bounded
        // here.
        clampToPitch();
    }

    // ============================================================
    // --- States ---

    public void initState(PlayerState p_newState)
    {
        // Keepers move in their own way.
        if (m_isGoalKeeper && p_newState == PlayerState.MOVE) p_newState = PlayerState.GK_MOVE;

        // Timer and start pose are reset on every call, even into the same state, so re-entering a
        // state restarts it.
        m_state = p_newState;
        m_stateTimer = 0f;
        m_posAtStateStart = m_position;
        m_rotAtStateStart = m_rotation;

        // MOVE, GK_MOVE, RUN and MOVE_TO_TARGET set no clip here; their updates pick one through
        // playLoop.
        switch (p_newState)
        {
            case PlayerState.WAITING:
                m_speed = 0f;
                setAnim(m_isGoalKeeper ? "gk_idle" : "idle", true);
                break;

            // The caller must set m_targetPosition first, as forceTo and moveToInitialPosition do.
            case PlayerState.MOVE_TO_TARGET:
                m_hasToMoveToTarget = true;
                break;

            case PlayerState.MOVE:
            case PlayerState.GK_MOVE:
            case PlayerState.RUN:
                // Entering free movement ends any pass-receiver run.
                m_autoGotoCross = false;
                break;

            case PlayerState.BALL_CONTROL:
                setAnim("ball_control");
                break;

            case PlayerState.GENERIC_ACTION:
                // The caller must set m_genericAction before this; with a null action nothing
                // starts, and updateAction leaves for MOVE on the next tick.
                startAction();
                break;

            case PlayerState.GK_CLEAR_HAND:
            case PlayerState.GK_CLEAR_FOOT:
                // Built from the stick at this moment: the foot punts at goal-kick speed, and the
                // hand throws at pass speed and may lock onto a teammate.
                m_genericAction = buildKeeperClear(p_newState == PlayerState.GK_CLEAR_FOOT);
                startAction();
                break;

            case PlayerState.THROWIN_IDLE:
            case PlayerState.CORNERKICK_IDLE:
            case PlayerState.GOALKICK_IDLE:
                // The ball is dead: it lies still, nobody but the thrower holds it, until the kick.
                m_speed = 0f;
                Game.Instance.getBall().m_velocity = Vector3.zero;
                if (p_newState != PlayerState.THROWIN_IDLE) Game.Instance.setBallOwner(null);
                // The sign of z says which touchline the thrower stands on.
                m_throwinTop = m_position.z > 0f;
                m_rotY = 0f;
                // updateThrowIn pins the thrower to this spot every tick.
                m_savedPosition = m_position;
                if (p_newState == PlayerState.CORNERKICK_IDLE) m_cornerShot = false;
                if (p_newState == PlayerState.GOALKICK_IDLE) m_goalkickShot = false;
                setAnim(p_newState == PlayerState.THROWIN_IDLE ? "throwin_idle" : (m_isGoalKeeper ? "gk_idle" : "idle"), true);
                break;

            case PlayerState.GK_IDLE_BALL:
                m_speed = 0f;
                setAnim("gk_idle_ball", true);
                break;

            case PlayerState.GK_GENERIC_DEFENSE:
                m_speed = 0f;
                // A belly catch when dive did not choose a clip.
                if (string.IsNullOrEmpty(m_gkGenericDefenseAnim)) m_gkGenericDefenseAnim = "gk_belly_catch";
                setAnim(m_gkGenericDefenseAnim);
                break;

            case PlayerState.DODGE:
                // Sidestep toward the stick, else to the right
                Vector3 right = m_rotation * Vector3.right;
                m_savedPosition = Vector3.Dot(m_lastIntent, right) < 0f ? -right : right;
                setAnim("dodge");
                break;

            default:
                // Knock-downs: the ball is lost and the player stops.
                loseBall();
                m_speed = 0f;
                // The clip is named after the state, for example FALL_FORWARD plays
                // "fall_forward".
                setAnim(p_newState.ToString().ToLower());
                break;
        }
    }

    /// <summary>
    /// MOVE and RUN: the stick steers a controlled player; otherwise the player runs at the ball as
    /// a pass receiver or toward its formation spot.
    /// </summary>
    private void updateMove(bool allowActions)
    {
        Game game = Game.Instance;
        PlayerController pc = activeController();
        Vector3 dir;
        if (pc != null)
        {
            // The stick is read flat; below the dead zone (0.1 long, 0.01 squared) the last intent
            // stays as it was.
            dir = flat(pc.moveDirection);
            if (dir.sqrMagnitude > 0.01f) m_lastIntent = dir.normalized;
            // A button that changed the state ends this update before any movement.
            if (allowActions && handleButtons(pc)) return;
        }
        else if (m_autoGotoCross && game.getBallOwner() == null)
        {
            // A pass receiver without a controller runs to meet the ball.
            dir = towards(game.getBallPosition(0.5f), 0.3f);
        }
        else
        {
            m_autoGotoCross = false;
            // Within 1.5 units of the formation spot the direction is zero, so the player brakes
            // to a stop there.
            dir = towards(getOptimizedPosition(false, 0f), 1.5f);
        }

        move(dir);
        // A stopped player with no controller turns to the ball; a controlled one keeps its
        // facing.
        if (m_speed < 0.5f && pc == null) turnTowards(game.getBallPosition() - m_position);
        if (hasBall()) holdBall();
        // The run clip plays above a speed of 0.5, the dribbling variant while owning the ball.
        playLoop(m_speed > 0.5f ? (hasBall() ? "run_ball" : "run") : "idle");
    }

    private void updateMoveToTarget()
    {
        PlayerController pc = activeController();
        // The controlled player may leave its spot with the stick, once the ball is live.
        if (pc != null && !ballIsDead() && flat(pc.moveDirection).sqrMagnitude > 0.01f)
        {
            initState(PlayerState.MOVE);
            return;
        }
        // Arrival is within 0.3: from then the direction is zero, so move brakes the player while
        // it turns to the ball.
        Vector3 dir = towards(m_targetPosition, 0.3f);
        if (dir == Vector3.zero)
        {
            m_hasToMoveToTarget = false;
            turnTowards(Game.Instance.getBallPosition() - m_position);
        }
        move(dir);
        if (hasBall()) holdBall();
        playLoop(m_speed > 0.5f ? "run" : (m_isGoalKeeper ? "gk_idle" : "idle"));
    }

    /// <summary>
    /// Buttons of the controlled player in MOVE. Returns true when the state changed.
    /// </summary>
    private bool handleButtons(PlayerController pc)
    {
        Game game = Game.Instance;
        // With the ball, D dodges. Without it, D starts a dash if the last one is over and the
        // team has the power, then returns false: the player still moves this tick, but no other
        // button is handled.
        if (pc.hasInput(PlayerController.Mask.D))
        {
            if (hasBall())
            {
                initState(PlayerState.DODGE);
                return true;
            }
            if (dashTimer <= 0f && team.power >= Game.DASH_COST)
            {
                team.power -= Game.DASH_COST;
                dashTimer = Game.DASH_DURATION;
            }
            return false;
        }
        // C pays the cost and lets Game run the super fury only when canSuperFury holds; otherwise
        // C falls through to the action buttons below.
        if (pc.hasInput(PlayerController.Mask.C) && canSuperFury())
        {
            team.power -= Game.SUPER_FURY_COST;
            game.startSuperFury(this);
            return true;
        }
        // A button with no recommended action, such as C without the ball and with no loose ball
        // in reach, is skipped, and the next pressed button is tried.
        foreach (var mask in s_actionButtons)
        {
            if (!pc.hasInput(mask)) continue;
            SoccerAction action = getRecommendedAction(mask);
            if (action == null) continue;
            m_genericAction = action;
            initState(PlayerState.GENERIC_ACTION);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Requires the ball, being the team's hero, enough power, a live INGAME or PRACTICE_SHOOT
    /// state and being within SUPER_SHOT_RANGE of the attacked goal.
    /// </summary>
    private bool canSuperFury()
    {
        Game game = Game.Instance;
        return hasBall() && team.getHero() == this && team.power >= Game.SUPER_FURY_COST
            && (game.m_state == Game.GameState.INGAME || game.m_state == Game.GameState.PRACTICE_SHOOT)
            && (game.getTargetGoalPosition(m_teamId) - m_position).magnitude < Game.SUPER_SHOT_RANGE;
    }

    private void updateThrowIn()
    {
        holdBall();
        // The thrower aims within 70 degrees of straight infield.
        Vector3 infield = new Vector3(0f, 0f, m_throwinTop ? -1f : 1f);
        // Without a controller the stick is zero, and the aim keeps its last angle.
        PlayerController pc = activeController();
        Vector3 stick = pc != null ? flat(pc.moveDirection) : Vector3.zero;
        // The stick counts only when it points infield (a positive dot product); its signed angle
        // from infield, clamped, becomes the aim. A stick at 90 degrees is ignored, and one at 80
        // degrees aims at 70.
        if (stick.sqrMagnitude > 0.01f && Vector3.Dot(stick, infield) > 0f)
            m_rotY = Mathf.Clamp(Vector3.SignedAngle(infield, stick, Vector3.up), -70f, 70f);
        // Rotation and position are rebuilt each tick from infield, the aim and the saved spot, so
        // nothing else can move the thrower.
        m_rotation = Quaternion.Euler(0f, m_rotY, 0f) * Quaternion.LookRotation(infield);
        m_position = m_savedPosition;

        // B or C throws strong and A throws light; with no human the light throw comes by itself
        // after the auto-kick delay.
        bool strong = pc != null && (pc.hasInput(PlayerController.Mask.B) || pc.hasInput(PlayerController.Mask.C));
        if (strong || (pc != null && pc.hasInput(PlayerController.Mask.A)) || autoKickDue(pc))
        {
            Game game = Game.Instance;
            // The throw goes along the rotation just built, and the thrower enters RUN after the
            // clip.
            m_genericAction = buildSetPieceKick("throwin", strong ? game.VEL_THROWIN_STRONG : game.VEL_THROWIN_LIGHT, Vector2.zero, forward, PlayerState.RUN);
            initState(PlayerState.GENERIC_ACTION);
        }
    }

    private void updateSetPiece()
    {
        Game game = Game.Instance;
        // The kicker faces the aim of the direction selector.
        Vector3 aim = flat(game.directionSelector.getDirection());
        // A selector direction near zero leaves the facing as it was.
        if (aim.sqrMagnitude > 0.01f) m_rotation = Quaternion.LookRotation(aim);
        PlayerController pc = activeController();
        // Any action button takes the kick.
        bool pressed = false;
        foreach (var mask in s_actionButtons)
            if (pc != null && pc.hasInput(mask)) pressed = true;
        if (!pressed && !autoKickDue(pc)) return;

        // Corners cross with extra force and goal kicks go without it, both toward the selector's
        // aim; a near-zero aim falls back to facing in actionTargetPoint.
        m_genericAction = m_state == PlayerState.CORNERKICK_IDLE
            ? buildSetPieceKick("cross", game.VEL_CORNERKICK, game.VEL_CORNERKICK_EXTRA, aim, PlayerState.MOVE)
            : buildSetPieceKick("goalkick", game.VEL_GOALKICK, Vector2.zero, aim, PlayerState.MOVE);
        initState(PlayerState.GENERIC_ACTION);
    }

    /// <summary>
    /// A kicker no human controls takes the set piece by itself after a moment.
    /// </summary>
    private bool autoKickDue(PlayerController pc)
    {
        // A CPU-driven controller counts as no human. With m_aiRandomTimer at 0.4, the kick comes
        // once the state has lasted more than 1.4 s.
        bool human = pc != null && pc.driver != PlayerController.Driver.CPU;
        return !human && m_stateTimer > 1f + m_aiRandomTimer;
    }

    // ============================================================
    // --- Keeper ---

    private void updateKeeper()
    {
        Game game = Game.Instance;
        Vector3 goal = game.getOwnGoalPosition(m_teamId);
        Vector3 ball = game.getBallPosition();
        // Stands 1.5 m out, on the line from the goal centre to the ball
        float inward = goal.x < 0f ? 1f : -1f;
        // Depth floors at 1.5 so a ball level with the line cannot blow up the ratio. With the
        // goal at x -50 and the ball at (-30, 0, 10): depth 20, home z = 10 × 1.5 / 20 = 0.75 and
        // home x = -48.5.
        float depth = Mathf.Max(1.5f, Mathf.Abs(ball.x - goal.x));
        Vector3 home = new Vector3(goal.x + inward * 1.5f, 0f,
            Mathf.Clamp(ball.z * 1.5f / depth, -Game.GK_MAX_OFFCENTER, Game.GK_MAX_OFFCENTER));
        // Set for a shot in flight: no strafing until the dive.
        bool shotInFlight = game.getBallOwner() == null && game.getBallPowerLevel() != Ball.PowerLevel.NORMAL
            && game.getBallVelocity().magnitude > game.CATCH_UNTIL;
        // glideTo moves at GK_STRAFE_SPEED and returns false within 0.2 of home, which selects the
        // idle clip.
        bool moving = !shotInFlight && glideTo(home, game.GK_STRAFE_SPEED);
        turnTowards(ball - m_position);
        playLoop(moving ? "gk_run" : "gk_idle");

        // Threat: the predicted ball path crosses this keeper's line soon
        bool threat = game.getBallOwner() == null && game.ballTrajectoryIntersectKeeper(team.teamID)
            && game.ballTimeToKeeper(team) < game.GK_DIVE_THREAT_TIME;
        // The flag is reported every tick, whether true or false.
        GKShotLog.NoteThreat(m_teamId, threat);
        // dive may still turn the threat down; the threat is checked again next tick.
        if (threat) dive(game.ballAndKeeperIntersection(team.teamID), game.ballTimeToKeeper(team));
    }

    private void dive(Vector3 threatPos, float threatTime)
    {
        Game game = Game.Instance;
        Vector3 right = m_rotation * Vector3.right;
        // Signed sideways distance of the threat from the keeper, positive to its right.
        float side = Vector3.Dot(threatPos - m_position, right);
        // A ball straight at the keeper is caught with the body; one too far is left.
        if (Mathf.Abs(side) < game.GK_DIVE_DELTA_Z && threatPos.y < 1.6f) return;
        if (Mathf.Abs(side) > 4f) return;

        m_diveRight = side > 0f;
        // The high variant is used over 1.2; a ball 1.4 high on the right gives
        // "gk_dive_high_right".
        m_gkGenericDefenseAnim = "gk_dive_" + (threatPos.y > 1.2f ? "high_" : "") + (m_diveRight ? "right" : "left");
        // The body lands so the arms meet the ball where they are at its height (a ball near the body
        // moves it back a little); a dive carries it 0.75 m at most.
        float reach = armReachAt(m_gkGenericDefenseAnim, threatPos.y);
        // With side 2.5 and reach 1.5 the body moves 1.0, clamped to 0.75 toward the ball. With
        // side 1.0 and reach 1.5 it moves 0.5 away from the ball, so the arm lands on it.
        m_targetPosition = m_position + right * (Mathf.Sign(side) * Mathf.Clamp(Mathf.Abs(side) - reach, -1f, 0.75f));
        GKDiveLab.RecordDive(threatPos, threatTime, m_gkGenericDefenseAnim, m_position, m_teamId);
        // The state changes at once, and GK_GENERIC_DEFENSE glides to the target while the clip
        // plays.
        initState(PlayerState.GK_GENERIC_DEFENSE);
    }

    /// <summary>
    /// How far to the side the arms of a dive clip are at the given height, in its last frame.
    /// </summary>
    private static float armReachAt(string anim, float height)
    {
        // 1.5 is returned when the clip is not baked or its first arm bone is missing.
        float reach = 1.5f, nearest = float.MaxValue;
        if (!BakedBoneData.TryGetClip(anim, out var clip)) return reach;
        for (int i = 0; i + 1 < s_armSegments.Length; i += 2)
        {
            // Bones are read in the clip's last frame, the pose the dive ends in; a missing bone
            // stops the search but keeps what was found.
            if (!BakedBoneData.TryGetBoneLocalPosition(anim, clip.frameCount - 1, s_armSegments[i], out Vector3 a)
                || !BakedBoneData.TryGetBoneLocalPosition(anim, clip.frameCount - 1, s_armSegments[i + 1], out Vector3 b))
                break;
            // Five points per segment (t = 0, 0.25, 0.5, 0.75, 1); the sideways x of the point
            // whose height is nearest the ball's wins.
            for (float t = 0f; t <= 1f; t += 0.25f)
            {
                Vector3 p = Vector3.Lerp(a, b, t);
                if (Mathf.Abs(p.y - height) < nearest) { nearest = Mathf.Abs(p.y - height); reach = Mathf.Abs(p.x); }
            }
        }
        return reach;
    }

    private void updateKeeperWithBall()
    {
        // A ball taken from the keeper (a practice reset gives it to a shooter) is let go.
        if (!hasBall()) { initState(PlayerState.GK_MOVE); return; }
        // Faces the team's attacking direction while the ball is held at chest height.
        turnTowards(team.forward);
        holdBall();
        PlayerController pc = activeController();
        // A throws by hand; B or C punts, and without a human the punt comes by itself after the
        // auto-kick delay.
        if (pc != null && pc.hasInput(PlayerController.Mask.A))
            initState(PlayerState.GK_CLEAR_HAND);
        else if ((pc != null && (pc.hasInput(PlayerController.Mask.B) || pc.hasInput(PlayerController.Mask.C))) || autoKickDue(pc))
            initState(PlayerState.GK_CLEAR_FOOT);
    }

    // ============================================================
    // --- Actions ---

    private void startAction()
    {
        Game game = Game.Instance;
        SoccerAction a = m_genericAction;
        // Per-action flags are reset here, so each action starts with no launch, no hold time and
        // no victim.
        m_ballShot = false;
        m_projectileLaunched = false;
        m_ballExtraForceDuration = 0f;
        // getController rather than activeController, so a CPU-driven player gets its scripted
        // force even while controls are off.
        PlayerController pc = getController();
        // CPU kicks vary their extra force by the player's own random timer.
        m_ballExtraForceScripted = pc != null && pc.driver == PlayerController.Driver.CPU ? m_aiRandomTimer : 0f;
        m_startRotation = m_rotation;
        m_punchVictimIndex = -1;
        // A null action still resets the flags; updateAction then leaves for MOVE.
        if (a == null) return;

        a.savedRotation = m_rotation;
        if (a.lookAtBall) lookAtTheBall();
        if (a.lookAtGoal) lookAt(game.getTargetGoalPosition(m_teamId));
        // The aim starts on the goal side away from the defending keeper.
        m_crosshairShift = new Vector3(0f, 0f, openSideOfGoal());
        SFSound.play(a.soundStart);
        // Slow motion lasts until the impact tick turns it off in updateAction.
        if (a.slowmotionUntilImpact) game.enableSlowMotion();
        setAnim(a.anim);
    }

    private void updateAction()
    {
        SoccerAction a = m_genericAction;
        // The action ends on its clip's last tick and enters transitTo; with no action it goes to
        // MOVE.
        if (a == null || animFinished(a.anim))
        {
            initState(a != null ? a.transitTo : PlayerState.MOVE);
            return;
        }
        Game game = Game.Instance;
        PlayerController pc = activeController();

        // The turn is a Slerp fraction of speedRotationToTarget × DT, capped at 1: at 10 with a DT
        // of 1/60, a sixth of the remaining angle per tick.
        if (a.rotateTowardsTarget)
        {
            Vector3 d = flat(actionTargetPoint(a) - m_position);
            if (d.sqrMagnitude > 0.01f)
                m_rotation = Quaternion.Slerp(m_rotation, Quaternion.LookRotation(d), Mathf.Clamp01(a.speedRotationToTarget * Game.DT));
        }

        // Until the impact, holding any action button adds DT once per tick to the hold time, and
        // the stick moves the crosshair within half the goal width.
        if (!m_projectileLaunched)
        {
            if (pc != null)
            {
                foreach (var mask in s_actionButtons)
                    if (pc.hasInputHeld(mask)) { m_ballExtraForceDuration += Game.DT; break; }
                // The stick moves the aim across the goal mouth while the shot winds up.
                if (a.target == SoccerAction.Target.GOAL && !a.ignoreCrosshair)
                    m_crosshairShift.z = Mathf.Clamp(m_crosshairShift.z + pc.moveDirection.z * game.SPEED_CROSSHAIR_SHIFT * Game.DT,
                        -game.GOAL_WIDTH / 2f, game.GOAL_WIDTH / 2f);
            }
            // The impact runs once, on the first tick at or past the strike tick.
            if (m_animFrameCounter >= impactTick())
            {
                m_projectileLaunched = true;
                if (a.slowmotionUntilImpact) game.disableSlowMotion();
                // Actions with zero reach, like the fury charge, have no impact.
                if (a.impactMaxDistance > 0f) doImpact(a);
            }
            // After the kick, so the kicked ball is not pinned to the feet for its first frame.
            if (hasBall()) holdBall();
        }

        // A slide glides forward at a fixed speed for the whole clip; other actions coast to a
        // stop.
        if (a.airGlide) m_position += forward * a.airGlideSpeed * Game.DT;
        else slowDown();
    }

    private int impactTick()
    {
        int f = m_markers.bestStrike;
        // Frame over sampleFps gives clip seconds, times clip.speed and 60 gives ticks, divided by
        // the playback speeds. Frame 12 at 30 fps with every speed at 1 gives tick 24.
        if (f >= 0 && BakedBoneData.TryGetClip(m_currentAnimName, out var clip) && clip.sampleFps > 0f)
            return Mathf.RoundToInt(f / clip.sampleFps * (clip.speed > 0f ? clip.speed : 1f) * 60f / (m_animSpeed * AnimMeta.GetSpeed(m_currentAnimName)));
        // Without a tag or a baked clip, the impact falls at two fifths of the clip, for example
        // tick 12 of 30.
        return m_animTotalFrames * 2 / 5;
    }

    private void doImpact(SoccerAction a)
    {
        Game game = Game.Instance;
        // A zero base velocity marks a tackle: the impact hits a player, not the ball.
        if (a.impactBaseVel == Vector3.zero)
        {
            tackleImpact(a);
            return;
        }
        bool owned = hasBall();
        Vector3 ball = game.getBallPosition();
        // The kick whiffs unless the kicker owns the ball, or the ball is loose, may be kicked and
        // lies within impactMaxDistance of the impact bone.
        if (!owned && (game.getBallOwner() != null || !game.canBallBeKicked()
            || (ball - impactPoint(a.impactBone)).magnitude > a.impactMaxDistance))
        {
            SFSound.play(a.soundWhif);
            return;
        }

        Vector3 vel = kickVelocity(a, ball);
        // The receiver is sent running to meet the ball.
        if (a.target == SoccerAction.Target.TEAMATE && a.savedTargetPlayer != null)
            a.savedTargetPlayer.m_autoGotoCross = true;
        game.kickBall(this, vel, a.powerLevel, a.spinAngle, a.imbueElement);
        m_ballShot = true;
        m_ballDirection = vel.normalized;
        SFSound.play(a.soundImpact);
        // Power is added only when the kick connects.
        addPower(a.powerBonus);
        if (game.m_state == Game.GameState.CORNER_KICK) m_cornerShot = true;
        if (game.m_state == Game.GameState.GOAL_KICK) m_goalkickShot = true;
    }

    private void tackleImpact(SoccerAction a)
    {
        Game game = Game.Instance;
        SoccerPlayer owner = game.getBallOwner();
        // A miss when there is no owner, the owner is a teammate or invincible, or stands beyond
        // reach of a point one unit in front of the tackler.
        if (owner == null || !isOpponent(owner) || owner.isInvincible()
            || (owner.m_position - (m_position + forward)).magnitude > a.impactMaxDistance)
        {
            SFSound.play(a.soundWhif);
            return;
        }
        m_punchVictimIndex = Team.allPlayers.IndexOf(owner);
        // A standing tackle takes the ball, a slide knocks the owner and the ball over.
        owner.initState(a.airGlide ? PlayerState.FALL_FORWARD : PlayerState.WOBBLE_STOMACH);
        // The victim cannot grab the ball again for 1.5 s.
        owner.m_ballGrabCooldown = 1.5f;
        // The slide's loose ball leaves at 6 forward and 2 up.
        if (a.airGlide) game.kickBall(this, forward * 6f + Vector3.up * 2f);
        else game.setBallOwner(this);
        SFSound.play(a.soundImpact);
        addPower(a.powerBonus);
    }

    private Vector3 kickVelocity(SoccerAction a, Vector3 ball)
    {
        // The extra-force fraction is the hold time over 0.3 s or the CPU's scripted value,
        // whichever is larger, capped at 1; 0.15 s held gives 0.5.
        float extra = Mathf.Clamp01(Mathf.Max(m_ballExtraForceDuration / 0.3f, m_ballExtraForceScripted));
        // Base and extra velocities hold ground speed in z and lift in y, not world axes.
        Vector3 baseVel = a.impactBaseVel + a.impactExtraVel * extra;
        Vector3 aim = actionTargetPoint(a);
        Vector3 dir = flat(aim - ball);
        float dist = dir.magnitude;
        // An aim right on the ball falls back to facing.
        dir = dist > 0.01f ? dir / dist : forward;
        // Yaw spread from DeterministicRandom, plus or minus 2 degrees for a normal shot.
        if (a.randomYRotation != 0f)
            dir = Quaternion.Euler(0f, DeterministicRandom.Range(-a.randomYRotation, a.randomYRotation), 0f) * dir;

        float h = baseVel.z, v = baseVel.y;
        if (a.target == SoccerAction.Target.GOAL)
        {
            // Lift so the ball reaches the aim height at the goal (gravity 19, as DeterministicBallSim)
            float t = Mathf.Max(0.05f, dist / h);
            // With dist 13 and h 26, t is 0.5; for an aim 0.9 above the ball, v = (0.9 + 9.5 ×
            // 0.25) / 0.5 = 6.55, kept within 0 to 12.
            v = Mathf.Clamp((aim.y - ball.y + 9.5f * t * t) / t, 0f, 12f);
        }
        else if (a.target == SoccerAction.Target.TEAMATE && a.savedTargetPlayer != null)
        {
            // A lob's flight time 2v/19 at speed h covers dist: v 5 and dist 20 give h 38 before
            // the clamp to half and one and a half times the base. A ground pass uses v² = 8² + 2
            // × 7 × dist: dist 10 gives about 14.3, capped at twice the base.
            if (v > 3f) h = Mathf.Clamp(dist * 19f / (2f * v), h * 0.5f, h * 1.5f);   // a lob lands on the receiver
            else h = Mathf.Min(Mathf.Sqrt(14f * dist + 64f), h * 2f);                 // a ground pass reaches him at about 8 (friction 7)
        }
        // The flat direction times ground speed, plus the lift.
        return dir * h + Vector3.up * v;
    }

    private Vector3 actionTargetPoint(SoccerAction a)
    {
        Game game = Game.Instance;
        switch (a.target)
        {
            case SoccerAction.Target.GOAL:
                // The goal the player faces, aimed at the crosshair
                float gx = (forward.x >= 0f ? 1f : -1f) * Game.PITCH_SIZE.x / 2f;
                // The x side follows the sign of forward.x, at half the pitch length; the height
                // is 1 and z comes from the crosshair unless it is ignored.
                return new Vector3(gx, 1f, a.ignoreCrosshair ? 0f : m_crosshairShift.z);
            case SoccerAction.Target.TEAMATE:
                if (a.savedTargetPlayer == null) break;
                Vector3 p = a.savedTargetPlayer.m_position;
                // Ground passes lead the receiver by THROUGH_PASS_SHIFT, its x flipped to the
                // team's attacking direction.
                if (a.applyCorridorToReceiver)
                    p += new Vector3(game.THROUGH_PASS_SHIFT.x * team.forward.x, 0f, game.THROUGH_PASS_SHIFT.z);
                return p;
        }
        // JOY_DIRECTION, and a teammate pass without a receiver, aim 20 units along the saved
        // stick, or along facing when the stick was neutral.
        Vector3 joy = a.savedJoyDirection.sqrMagnitude > 0.01f ? a.savedJoyDirection : forward;
        return m_position + flat(joy).normalized * 20f;
    }

    /// <summary>
    /// The side of the faced goal away from its keeper, where a shot aims before the stick moves it.
    /// </summary>
    private float openSideOfGoal()
    {
        Game game = Game.Instance;
        Team defending = forward.x >= 0f ? game.team2 : game.team1;
        SoccerPlayer keeper = defending != null ? defending.getGoalKeeper() : null;
        // A keeper on the positive-z half sends the aim to negative z.
        float side = keeper != null && keeper.m_position.z > 0f ? -1f : 1f;
        // 1.2 inside the post, never below zero: a goal 7.32 wide gives 2.46.
        return side * Mathf.Max(0f, game.GOAL_WIDTH / 2f - 1.2f);
    }

    private Vector3 impactPoint(HumanBodyBones bone)
    {
        // The baked bone at the shown frame, rotated and moved into the world; without baked data,
        // a fixed point in front at foot or head height.
        if (BakedBoneData.TryGetBoneLocalPosition(m_currentAnimName, animFrameIndex, bone, out Vector3 local))
            return m_position + m_rotation * local;
        return m_position + forward * 0.6f + Vector3.up * (bone == HumanBodyBones.Head ? 1.7f : 0.4f);
    }

    private void addPower(int bonus)
    {
        // Kept within 0 to MAX_POWER, so a fury shot's negative bonus cannot go below zero.
        team.power = Mathf.Clamp(team.power + bonus, 0, Game.MAX_POWER);
    }

    /// <summary>
    /// With the ball, A passes (auto controls shoot instead when in range), B lobs and C shoots.
    /// Without it, A tackles, B slides, and C volleys or heads a loose ball within 2.5 and below
    /// 2.2 high.
    /// </summary>
    public SoccerAction getRecommendedAction(PlayerController.Mask mask)
    {
        Game game = Game.Instance;
        if (hasBall())
        {
            if (mask == PlayerController.Mask.A)
            {
                // Auto controls shoot instead of passing when close to the goal and facing it.
                PlayerController pc = getController();
                Vector3 toGoal = flat(game.getTargetGoalPosition(m_teamId) - m_position);
                bool shootingPosition = toGoal.magnitude < Game.AUTO_SHOOT_RANGE
                    && Mathf.Abs(Vector3.SignedAngle(forward, toGoal, Vector3.up)) < Game.AUTO_SHOOT_FACING;
                // Only auto-control players shoot from A.
                return pc != null && pc.isAuto && shootingPosition ? buildShot(false) : buildPass(false);
            }
            if (mask == PlayerController.Mask.B) return buildPass(true);
            // The fury shot needs one meter level of power.
            if (mask == PlayerController.Mask.C) return buildShot(team.power >= Game.METER_LEVEL);
            return null;
        }
        if (mask == PlayerController.Mask.A) return buildTackle(false);
        if (mask == PlayerController.Mask.B) return buildTackle(true);
        if (mask == PlayerController.Mask.C && game.getBallOwner() == null)
        {
            Vector3 ball = game.getBallPosition();
            // Over 1.2 high a header, below it a volley.
            if (flat(ball - m_position).magnitude < 2.5f && ball.y < 2.2f) return buildVolley(ball.y > 1.2f);
        }
        return null;
    }

    private SoccerAction buildPass(bool lob)
    {
        Game game = Game.Instance;
        Vector2 v = lob ? game.VEL_CROSS : game.VEL_PASS;
        Vector2 e = lob ? game.EXTRA_FORCE_CROSS : game.EXTRA_FORCE_PASS;
        SoccerAction a = new SoccerAction();
        a.anim = lob ? "cross" : "pass";
        // The stick at press time, or facing; the receiver is the best teammate around it.
        a.savedJoyDirection = intent();
        a.savedTargetPlayer = findPassTarget(a.savedJoyDirection);
        a.target = a.savedTargetPlayer != null ? SoccerAction.Target.TEAMATE : SoccerAction.Target.JOY_DIRECTION;
        // Only ground passes lead the receiver.
        a.applyCorridorToReceiver = !lob;
        a.rotateTowardsTarget = true;
        a.impactBone = HumanBodyBones.RightFoot;
        a.impactMaxDistance = 1.5f;
        // The Vector2 speeds map x to ground speed (z) and y to lift.
        a.impactBaseVel = new Vector3(0f, v.y, v.x);
        a.impactExtraVel = new Vector3(0f, e.y, e.x);
        a.soundImpact = lob ? SFX.Cross : SFX.Pass;
        a.powerLevel = Ball.PowerLevel.NORMAL;
        a.releaseBall = true;
        a.transitTo = PlayerState.MOVE;
        a.powerBonus = 10;
        return a;
    }

    private SoccerAction buildShot(bool fury)
    {
        Game game = Game.Instance;
        SoccerAction a = new SoccerAction();
        a.anim = fury ? "shoot_fury" : "shoot";
        a.target = SoccerAction.Target.GOAL;
        a.rotateTowardsTarget = true;
        a.speedRotationToTarget = 10f;
        a.impactBone = HumanBodyBones.RightFoot;
        a.impactMaxDistance = 1.5f;
        // Ground speed; the lift is solved toward the aim at the goal.
        a.impactBaseVel = new Vector3(0f, 0f, fury ? 32f : 26f);
        a.impactExtraVel = new Vector3(0f, game.EXTRA_FORCE_SHOOT.y, game.EXTRA_FORCE_SHOOT.x);
        // The shooter cannot be tackled during the shot.
        a.invincibleToTackle = true;
        // Up to 2 degrees of random yaw per shot.
        a.randomYRotation = 2f;
        a.powerLevel = fury ? Ball.PowerLevel.SHOOT_FURY : Ball.PowerLevel.SHOOT;
        a.imbueElement = fury;
        a.soundStart = fury ? SFX.FuryActivation : SFX.None;
        a.soundImpact = fury ? SFX.SuperShoot : SFX.Shoot;
        a.releaseBall = true;
        a.transitTo = PlayerState.MOVE;
        // A fury shot spends one meter level.
        a.powerBonus = fury ? -Game.METER_LEVEL : 20;
        return a;
    }

    private SoccerAction buildVolley(bool header)
    {
        SoccerAction a = buildShot(false);
        // A normal shot with its own clip and bone and a slightly longer reach; lookAtBall turns
        // the shooter to the ball first.
        a.anim = header ? "header" : "volley";
        a.impactBone = header ? HumanBodyBones.Head : HumanBodyBones.RightFoot;
        a.impactMaxDistance = 1.6f;
        a.lookAtBall = true;
        return a;
    }

    private SoccerAction buildTackle(bool slide)
    {
        SoccerAction a = new SoccerAction();
        a.anim = slide ? "slide_tackle" : "tackle";
        a.target = SoccerAction.Target.JOY_DIRECTION;
        a.savedJoyDirection = intent();
        a.rotateTowardsTarget = true;
        a.impactBone = HumanBodyBones.RightFoot;
        // impactBaseVel stays zero, which routes the impact to tackleImpact. Slides reach 2.2,
        // glide at 9 and cannot be tackled.
        a.impactMaxDistance = slide ? 2.2f : 1.6f;
        a.airGlide = slide;
        a.airGlideSpeed = 9f;
        a.invincibleToTackle = slide;
        a.soundStart = SFX.AttackStart;
        a.soundImpact = slide ? SFX.HitBig : SFX.HitMid;
        a.soundWhif = SFX.Whiff1;
        a.transitTo = PlayerState.MOVE;
        a.powerBonus = 25;
        return a;
    }

    /// <summary>
    /// A kick toward the given direction with no lift solving and no receiver; vel and extra come
    /// as (ground speed, lift).
    /// </summary>
    private SoccerAction buildSetPieceKick(string anim, Vector2 vel, Vector2 extra, Vector3 direction, PlayerState transitTo)
    {
        SoccerAction a = new SoccerAction();
        a.anim = anim;
        a.target = SoccerAction.Target.JOY_DIRECTION;
        a.savedJoyDirection = direction;
        a.impactBone = HumanBodyBones.RightFoot;
        // The dead ball is always within reach of its kicker.
        a.impactMaxDistance = 100f;
        // Without a GOAL or teammate target, kickVelocity keeps these speeds as given.
        a.impactBaseVel = new Vector3(0f, vel.y, vel.x);
        a.impactExtraVel = new Vector3(0f, extra.y, extra.x);
        a.soundImpact = anim == "throwin" ? SFX.Pass : SFX.Cross;
        a.powerLevel = Ball.PowerLevel.NORMAL;
        a.releaseBall = true;
        a.transitTo = transitTo;
        return a;
    }

    private SoccerAction buildKeeperClear(bool foot)
    {
        Game game = Game.Instance;
        SoccerAction a = buildSetPieceKick(foot ? "gk_punt" : "gk_throw", foot ? game.VEL_GOALKICK : game.VEL_PASS, Vector2.zero,
            intent(), PlayerState.GK_MOVE);
        // Only the hand throw may lock onto a teammate; the punt goes along the stick.
        if (!foot)
        {
            a.savedTargetPlayer = findPassTarget(a.savedJoyDirection);
            if (a.savedTargetPlayer != null) a.target = SoccerAction.Target.TEAMATE;
        }
        a.soundImpact = foot ? SFX.Shoot : SFX.Pass;
        return a;
    }

    /// <summary>
    /// Both immunity flags are set, so isInvincible holds for the whole charge.
    /// </summary>
    public SoccerAction buildSuperFuryChargeAction()
    {
        SoccerAction a = new SoccerAction();
        a.anim = "activation_fury";
        a.lookAtGoal = true;
        a.soundStart = SFX.SuperShootPrepare;
        a.invincibleToTackle = true;
        a.invincibleToPunch = true;
        // No impact: Game starts the super shot when the clip ends.
        a.impactMaxDistance = 0f;
        a.transitTo = PlayerState.MOVE;
        return a;
    }

    public SoccerAction buildSuperShotAction()
    {
        SoccerAction a = buildShot(false);
        a.anim = "super_shot";
        a.lookAtGoal = true;
        a.impactMaxDistance = 100f;
        // A fixed 40 ground speed with no spread and no power gain; the reach of 100 lets it meet
        // a loose ball anywhere near.
        a.impactBaseVel = new Vector3(0f, 0f, 40f);
        a.randomYRotation = 0f;
        a.powerLevel = Ball.PowerLevel.SHOOT_SUPER;
        a.imbueElement = true;
        a.invincibleToPunch = true;
        a.soundImpact = SFX.SuperShoot;
        a.powerBonus = 0;
        return a;
    }

    /// <summary>
    /// The teammate best placed in the given direction (within 60 degrees, nearer is better).
    /// </summary>
    private SoccerPlayer findPassTarget(Vector3 dir)
    {
        SoccerPlayer best = null;
        float bestScore = float.MaxValue;
        foreach (SoccerPlayer p in team.players)
        {
            if (p == this || p.m_isGoalKeeper) continue;
            Vector3 to = flat(p.m_position - m_position);
            float dist = to.magnitude;
            float angle = Mathf.Abs(Vector3.SignedAngle(dir, to, Vector3.up));
            // Teammates closer than 2 or beyond 60 degrees are skipped.
            if (dist < 2f || angle > 60f) continue;
            // Score is distance plus half the angle: 10 units away at 20 degrees scores 20 and
            // loses to 15 units straight ahead (15).
            float score = dist + angle * 0.5f;
            if (score < bestScore) { bestScore = score; best = p; }
        }
        // Null when nobody qualifies; the pass then goes along the stick.
        return best;
    }

    // ============================================================
    // --- Movement helpers ---

    private void move(Vector3 dir)
    {
        Game game = Game.Instance;
        float dt = Game.DT;
        // The stick's length, capped at 1, sets the share of PLAYER_SPEED.
        float amount = Mathf.Min(1f, dir.magnitude);
        m_moveDirection = dir;
        float targetSpeed = amount * game.PLAYER_SPEED * (dashTimer > 0f ? Game.DASH_SPEED_MULT : 1f);
        // Below 0.1 the player keeps its facing and slows down.
        if (amount > 0.1f)
        {
            Vector3 d = dir / dir.magnitude;
            // Turning back with the ball wrong-foots the dribbler: speed drops.
            if (hasBall() && Vector3.Dot(d, forward) < -0.5f && m_speed > game.PLAYER_SPEED * 0.5f)
            {
                m_speed *= game.CONTREPIED_SPEED_RATIO;
                m_directionAfterContrePied = d;
            }
            // The player always moves along its facing, which turns at the rotation speed, so a
            // sharp stick change curves round.
            turnTowards(d);
        }
        float previous = m_speed;
        float step = game.PLAYER_ACCEL * dt;
        // Speed steps toward the target by PLAYER_ACCEL × DT in either direction without
        // overshooting it.
        m_speed = m_speed < targetSpeed ? Mathf.Min(targetSpeed, m_speed + step) : Mathf.Max(targetSpeed, m_speed - step);
        m_accel = dt > 0f ? (m_speed - previous) / dt : 0f;
        // Speed is in units per second; the step is taken along forward.
        m_lastMove = forward * m_speed * dt;
        m_position += m_lastMove;
    }

    private void slowDown()
    {
        // Slows at PLAYER_ACCEL along the current facing, down to zero.
        m_speed = Mathf.Max(0f, m_speed - Game.Instance.PLAYER_ACCEL * Game.DT);
        m_position += forward * m_speed * Game.DT;
    }

    /// <summary>
    /// Moves straight toward a point at the given speed; false once there.
    /// </summary>
    private bool glideTo(Vector3 target, float speed)
    {
        Vector3 d = flat(target - m_position);
        float step = speed * Game.DT;
        // Snaps onto the point when a step would overshoot; facing and m_speed are untouched.
        m_position += d.magnitude <= step ? d : d.normalized * step;
        // True while more than 0.2 away, so callers show the idle clip slightly before exact
        // arrival.
        return d.magnitude > 0.2f;
    }

    private void turnTowards(Vector3 dir)
    {
        dir = flat(dir);
        if (dir.sqrMagnitude < 0.0001f) return;
        // PLAYER_ROTATION_SPEED is in degrees per second: 720 at a DT of 1/60 turns up to 12
        // degrees a tick.
        float maxRadians = Game.Instance.PLAYER_ROTATION_SPEED * Mathf.Deg2Rad * Game.DT;
        Vector3 f = Vector3.RotateTowards(forward, dir.normalized, maxRadians, 0f);
        if (f.sqrMagnitude > 0.0001f) m_rotation = Quaternion.LookRotation(flat(f));
    }

    /// <summary>
    /// Direction toward a point, shorter when close; zero within the given distance.
    /// </summary>
    private Vector3 towards(Vector3 target, float within)
    {
        Vector3 d = flat(target - m_position);
        float dist = d.magnitude;
        if (dist <= within) return Vector3.zero;
        // Full length beyond 3 units, scaled linearly inside: 1.5 units away gives a length of
        // 0.5, which move turns into half speed.
        return d / dist * Mathf.Min(1f, dist / 3f);
    }

    private Vector3 intent()
    {
        PlayerController pc = activeController();
        Vector3 stick = pc != null ? flat(pc.moveDirection) : Vector3.zero;
        // The stick if it is above the dead zone, otherwise facing.
        return stick.sqrMagnitude > 0.01f ? stick.normalized : forward;
    }

    private void clampToPitch()
    {
        // 3 units of margin beyond each touchline and goal line.
        float hx = Game.PITCH_SIZE.x / 2f + 3f, hz = Game.PITCH_SIZE.y / 2f + 3f;
        m_position = new Vector3(Mathf.Clamp(m_position.x, -hx, hx), 0f, Mathf.Clamp(m_position.z, -hz, hz));
    }

    private static Vector3 flat(Vector3 v)
    {
        return new Vector3(v.x, 0f, v.z);
    }

    // ============================================================
    // --- Ball ---

    public bool hasBall()
    {
        // False when no Game exists.
        return Game.Instance != null && Game.Instance.playerOwnsBall(this);
    }

    /// <summary>
    /// Keeps the owned ball at the feet, over the head for a throw-in, at the chest for a keeper.
    /// </summary>
    private void holdBall()
    {
        Game game = Game.Instance;
        Vector3 pos;
        // A throw-in clip wins even for a keeper; a keeper holds at chest height in every state
        // except GK_MOVE.
        if (m_currentAnimName.StartsWith("throwin")) pos = m_position + forward * 0.1f + Vector3.up * 2.1f;
        else if (m_isGoalKeeper && m_state != PlayerState.GK_MOVE) pos = m_position + forward * 0.4f + Vector3.up * 1.1f;
        else pos = m_position + forward * 0.7f + Vector3.up * Ball.GROUND_Y;
        game.forceBallPosition(this, pos);
        // The ball's velocity follows the holder's forward speed.
        game.getBall().m_velocity = forward * m_speed;
    }

    public void forceBallAtFeet()
    {
        Game.Instance.forceBallPosition(this, m_position + forward * 0.7f + Vector3.up * Ball.GROUND_Y);
    }

    private void loseBall()
    {
        if (hasBall()) Game.Instance.setBallOwner(null);
    }

    /// <summary>
    /// Ground pass in a direction; power 0..1 scales its speed (the kickoff's back pass).
    /// </summary>
    public void passBall(Vector3 direction, float power)
    {
        Game game = Game.Instance;
        Vector3 d = flat(direction).normalized;
        // Speed is VEL_PASS.x times (0.5 + power): power 0 gives half and power 1 one and a half
        // times the pass speed, with no lift.
        game.kickBall(this, d * game.VEL_PASS.x * (0.5f + power), Ball.PowerLevel.NORMAL);
        m_ballShot = true;
        m_ballDirection = d;
        setAnim("pass");
        SFSound.play(SFX.Pass);
    }

    /// <summary>
    /// During a throw-in, corner, goal kick or keeper clearance the ball is dead: only its kicker touches it.
    /// </summary>
    private static bool ballIsDead()
    {
        Game.GameState gs = Game.Instance.m_state;
        return gs == Game.GameState.THROW_IN || gs == Game.GameState.CORNER_KICK || gs == Game.GameState.GOAL_KICK
            || gs == Game.GameState.GOAL_CLEARANCE;
    }

    public bool canGrabBall()
    {
        // Only the free-moving states may take a loose ball; actions, set pieces, falls and keeper
        // defense states may not.
        return !ballIsDead() && m_ballGrabCooldown <= 0f
            && (m_state == PlayerState.MOVE || m_state == PlayerState.RUN || m_state == PlayerState.MOVE_TO_TARGET || m_state == PlayerState.GK_MOVE);
    }

    public bool canBeHitByBall()
    {
        // A dead ball hits nobody; the states below let a live ball pass through.
        if (ballIsDead()) return false;
        switch (m_state)
        {
            case PlayerState.FALL_BACKWARD:
            case PlayerState.FALL_FORWARD:
            case PlayerState.STANDUP_BACK:
            case PlayerState.STANDUP_STOMACH:
            case PlayerState.EJECTED:
            case PlayerState.DODGE:
                return false;
        }
        return true;
    }

    public bool canUseHands()
    {
        if (!m_isGoalKeeper || !canBeHitByBall()) return false;
        // Inside the own penalty area
        Vector3 goal = Game.Instance.getOwnGoalPosition(m_teamId);
        // The penalty area is taken as within 16.5 of the goal line in x and 20 of the centre line
        // in z.
        return Mathf.Abs(m_position.x - goal.x) < 16.5f && Mathf.Abs(m_position.z) < 20f;
    }

    public bool isPlayingCatchAnim()
    {
        return s_catchAnims.Contains(m_currentAnimName);
    }

    public bool IsPlayingAnyDefenseAnims()
    {
        return m_state == PlayerState.GK_GENERIC_DEFENSE;
    }

    public bool isInvincible()
    {
        switch (m_state)
        {
            case PlayerState.DODGE:
            case PlayerState.FALL_BACKWARD:
            case PlayerState.FALL_FORWARD:
            case PlayerState.STANDUP_BACK:
            case PlayerState.STANDUP_STOMACH:
            case PlayerState.EJECTED:
            case PlayerState.GK_IDLE_BALL:
            case PlayerState.GK_CLEAR_HAND:
            case PlayerState.GK_CLEAR_FOOT:
            case PlayerState.THROWIN_IDLE:
            case PlayerState.CORNERKICK_IDLE:
            case PlayerState.GOALKICK_IDLE:
                return true;
            case PlayerState.GENERIC_ACTION:
                // Actions protect only when flagged: shots and slides against tackles, the fury
                // charge and the super shot against both.
                return m_genericAction != null && (m_genericAction.invincibleToTackle || m_genericAction.invincibleToPunch);
        }
        return false;
    }

    public bool isOpponent(SoccerPlayer p)
    {
        return p != null && p.team != team;
    }

    /// <summary>
    /// Fills buf with the keeper's arm capsules at the current frame of the baked clip; returns how many.
    /// </summary>
    public int GetDiveCapsules(BodyCapsule[] buf)
    {
        int n = 0;
        int frame = animFrameIndex;
        // Stops at the buffer's length or the first missing bone, so at most four capsules.
        for (int i = 0; i + 1 < s_armSegments.Length && n < buf.Length; i += 2)
        {
            if (!BakedBoneData.TryGetBoneLocalPosition(m_currentAnimName, frame, s_armSegments[i], out Vector3 a)
                || !BakedBoneData.TryGetBoneLocalPosition(m_currentAnimName, frame, s_armSegments[i + 1], out Vector3 b))
                break;
            buf[n].a = m_position + m_rotation * a;
            buf[n].b = m_position + m_rotation * b;
            buf[n].r = 0.15f;
            n++;
        }
        return n;
    }

    /// <summary>
    /// Element impact (super or enemy element ball): a fall, or an ejection once the hit points run out.
    /// </summary>
    public void processElementImpact(ElementFXSO element)
    {
        m_currentElementName = element != null ? element.name : null;
        // From the default 2 hit points the first hit is a fall with HitBig, and the second ejects
        // with PlayerKilled.
        m_hp--;
        SFSound.play(m_hp <= 0 ? SFX.PlayerKilled : SFX.HitBig);
        initState(m_hp <= 0 ? PlayerState.EJECTED : PlayerState.FALL_BACKWARD);
    }

    // ============================================================
    // --- Controller ---

    private PlayerController getController()
    {
        if (team == null || team.inputsMap == null) return null;
        // A search of the team's controller-to-player map; null when no controller points at this
        // player.
        foreach (var kv in team.inputsMap)
            if (kv.Value == this) return kv.Key;
        return null;
    }

    /// <summary>
    /// The controller whose input this player follows now (none while controls are off).
    /// </summary>
    private PlayerController activeController()
    {
        return s_controlsActive ? getController() : null;
    }

    public bool hasController()
    {
        return getController() != null;
    }

    /// <summary>
    /// Gives this player the team controller whose player is nearest.
    /// </summary>
    public void assignController()
    {
        if (team == null || team.inputsMap == null || hasController()) return;
        PlayerController best = null;
        float bestDist = float.MaxValue;
        foreach (var kv in team.inputsMap)
        {
            // A controller with no player counts as distance 0 and is taken unless an earlier one
            // also scores 0.
            float d = kv.Value != null ? (kv.Value.m_position - m_position).magnitude : 0f;
            if (d < bestDist) { bestDist = d; best = kv.Key; }
        }
        if (best == null) return;
        // The controller leaves its previous player, who is then uncontrolled.
        team.inputsMap[best] = this;
        m_controllerAssignedDuringThisFrame = true;
    }

    /// <summary>
    /// The stick direction of the controlling player (the direction selector's input during set pieces).
    /// </summary>
    public Vector3 getPlayerMoveInput()
    {
        PlayerController pc = activeController();
        return pc != null ? flat(pc.moveDirection) : Vector3.zero;
    }

    // ============================================================
    // --- Positions ---

    /// <summary>
    /// Formation spot for the live ball. With useAttackDirection false the attacking side is that of the
    /// ball owner (else the last owner, else this player's team).
    /// </summary>
    public Vector3 getOptimizedPosition(bool useAttackDirection, float attackDirection)
    {
        Game game = Game.Instance;
        if (!useAttackDirection)
        {
            SoccerPlayer owner = game.getBallOwner() != null ? game.getBallOwner() : game.m_lastOwner;
            attackDirection = owner != null ? owner.team.forward.x : team.forward.x;
        }
        return formationPosition(game.getBallPosition(), attackDirection);
    }

    private Vector3 formationPosition(Vector3 ball, float attackDirection)
    {
        // Roles count down from 10: player index 0 is role 10, index 10 is role 0.
        var role = (FormationManager.PlayerRole)(10 - m_playerIndex);
        return FormationManager.Instance.GetOptimalPositionOnPitch(FormationManager.ACTIVE_FORMATION, ball, role,
            Game.PITCH_SIZE.x / 2f, Game.PITCH_SIZE.y / 2f, team.forward.x, attackDirection);
    }

    /// <summary>
    /// Kickoff spot: the defending shape around a centred ball, kept in the own half.
    /// </summary>
    private Vector3 getInitialPosition()
    {
        Vector3 p = formationPosition(Vector3.zero, -team.forward.x);
        // The spot stays at least 1 unit inside the own half: a team attacking +x keeps x at -1 or
        // less.
        p.x = team.forward.x > 0f ? Mathf.Min(p.x, -1f) : Mathf.Max(p.x, 1f);
        return p;
    }

    public void forceTo(Vector3 position)
    {
        position.y = 0f;
        m_position = position;
        m_targetPosition = position;
        m_speed = 0f;
        // The target is the spot itself, so the player stands there until moved; for a keeper this
        // is MOVE_TO_TARGET, not GK_MOVE.
        initState(PlayerState.MOVE_TO_TARGET);
        syncTransform();
    }

    public void forceToInitialPosition()
    {
        forceTo(getInitialPosition());
        lookAt(Vector3.zero);
    }

    public void moveToInitialPosition()
    {
        m_targetPosition = getInitialPosition();
        // Walks rather than jumps there; the controlled player can break off with the stick once
        // the ball is live.
        initState(PlayerState.MOVE_TO_TARGET);
    }

    public void lookAt(Vector3 target)
    {
        Vector3 d = flat(target - m_position);
        // Ignored when the target is on the player.
        if (d.sqrMagnitude < 0.0001f) return;
        m_rotation = Quaternion.LookRotation(d);
        syncTransform();
    }

    public void lookAtTheBall()
    {
        lookAt(Game.Instance.getBallPosition());
    }

    private void syncTransform()
    {
        transform.position = m_position;
        transform.rotation = m_rotation;
        // Read back from the transform so that Tick's Equals check compares like with like.
        m_lastTransformPosition = transform.position;
        m_lastTransformRotation = transform.rotation;
    }

    // ============================================================
    // --- Animation ---

    public void setAnim(string name, bool loop = false, float speed = 1f)
    {
        m_currentAnimName = name ?? "";
        // A clip the baked data marks as looping loops even when loop is false.
        m_animLooping = loop || BakedBoneData.IsLooping(m_currentAnimName);
        m_animSpeed = speed > 0f ? speed : 1f;
        m_animTime = 0f;
        m_animFrameCounter = 0;
        // Length in ticks depends on the speed: a 1 s clip at speed 2, with AnimMeta's speed at 1,
        // lasts 30 ticks.
        m_animTotalFrames = clipTicks(m_currentAnimName, m_animSpeed);
        m_markers.bestStrike = AnimMeta.GetFrameForTag(m_currentAnimName, AnimMeta.FrameTagType.BestStrike);
        // The pose is applied at once, so the first frame shows before the next Tick.
        applyPose();
    }

    private void playLoop(string name)
    {
        // Restarts only when the clip differs or is not looping, so calling it every tick keeps
        // one loop running.
        if (m_currentAnimName != name || !m_animLooping) setAnim(name, true);
    }

    /// <summary>
    /// Clip length in ticks at the given speed (half a second for a clip that is not baked).
    /// </summary>
    private static int clipTicks(string name, float speed)
    {
        float len = BakedBoneData.GetClipLength(name);
        // Falls back to AnimMeta's frame count at 30 fps, then to half a second: 45 meta frames
        // give 1.5 s, or 90 ticks at speed 1.
        if (len <= 0f && AnimMeta.TryGetClip(name, out var meta)) len = meta.frameCount / 30f;
        if (len <= 0f) len = 0.5f;
        return Mathf.Max(1, Mathf.RoundToInt(len * 60f / (speed * AnimMeta.GetSpeed(name))));
    }

    public bool animFinished(string name)
    {
        // False while another clip plays or the clip loops.
        return m_currentAnimName == name && !m_animLooping && m_animFrameCounter >= m_animTotalFrames;
    }

    /// <summary>
    /// The baked frame shown now (wrapped for a looping clip, held at the end otherwise).
    /// </summary>
    public int animFrameIndex
    {
        get
        {
            if (!BakedBoneData.TryGetClip(m_currentAnimName, out var clip) || clip.frameCount < 1) return 0;
            // Ticks to seconds, scaled by the playback speeds; then divided by clip.speed and
            // times sampleFps. Tick 30 with every speed at 1 and 30 fps gives frame 15.
            float t = m_animFrameCounter / 60f * m_animSpeed * AnimMeta.GetSpeed(m_currentAnimName);
            int f = (int)((clip.speed > 0f ? t / clip.speed : t) * clip.sampleFps);
            // A loop wraps over frameCount minus 1: with 31 frames, index 30 shows frame 0.
            if (m_animLooping && clip.frameCount > 1) return f % (clip.frameCount - 1);
            return Mathf.Min(f, clip.frameCount - 1);
        }
    }

    private void applyPose()
    {
        // Skipped without an AnimPlayer, with no clip, or when the AnimPlayer lacks the clip.
        if (m_animPlayer != null && m_currentAnimName != "" && m_animPlayer.HasClip(m_currentAnimName))
            m_animPlayer.setAnimFrame(m_currentAnimName, animFrameIndex);
        if (s_showAnimDebug && debugCanvas != null)
        {
            debugCanvas.gameObject.SetActive(true);
            debugText.text = $"{m_currentAnimName}-{animFrameIndex}";
        }
    }

    public Transform getBone(HumanBodyBones bone)
    {
        return m_animPlayer != null ? m_animPlayer.GetBone(bone) : null;
    }

    public Transform getArm()
    {
        return getBone(HumanBodyBones.LeftUpperArm);
    }

    public Transform getHead()
    {
        return getBone(HumanBodyBones.Head);
    }

    // ============================================================
    // --- Look: colours, skinning, auras ---

    private IEnumerable<Renderer> groupRenderers(string group)
    {
        Transform skinning = transform.Find("Skinning");
        Transform t = skinning != null ? skinning.Find(group) : null;
        // An empty array when the Skinning child or the group is missing, so callers loop over
        // nothing.
        return t != null ? t.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
    }

    /// <summary>
    /// Outfit colour from the team's palette (the away palette for a mirror match); null takes the
    /// player's own team.
    /// </summary>
    public void applyColorsFromTeamSO(TeamSO teamSO, bool mirror)
    {
        if (teamSO == null && team != null) teamSO = team.scriptableObject;
        if (teamSO == null) return;
        int idx = mirror ? 1 : 0;
        // Palette 1 for a mirror match, else 0; outfitColor when that palette is missing.
        Color c = teamSO.palettes != null && teamSO.palettes.Length > idx && teamSO.palettes[idx] != null
            ? teamSO.palettes[idx].color : teamSO.outfitColor;
        foreach (string group in new[] { "SGL_Tops", "SGL_Pants" })
            foreach (Renderer r in groupRenderers(group))
                r.material.color = c;
    }

    /// <summary>
    /// Loads and applies the cosmetic file player_{code}.dat; an empty code is this player's own file.
    /// </summary>
    public void applySkinning(string skinCode)
    {
        // Team index 1, player 4 gives "t1_p4".
        if (string.IsNullOrEmpty(skinCode) && team != null) skinCode = "t" + team.index + "_p" + m_playerIndex;
        PlayerSkinning skinning = new PlayerSkinning(this);
        skinning.setFileSuffix(skinCode);
        skinning.generate();
        skinning.load();
        skinning.applyToPlayer();
    }

    public void applyMaterial(string resourcesPath)
    {
        Material mat = Resources.Load<Material>(resourcesPath);
        if (mat == null)
        {
            Debug.LogWarning("Player material not found: " + resourcesPath);
            return;
        }
        foreach (Renderer r in groupRenderers("SGL_Tops"))
            r.material = mat;
    }

    /// <summary>
    /// Destroys the cosmetic items the skinning left hidden.
    /// </summary>
    public void removeUnusedElements()
    {
        Transform skinning = transform.Find("Skinning");
        if (skinning == null) return;
        foreach (Transform group in skinning)
            for (int i = group.childCount - 1; i >= 0; i--)
                if (!group.GetChild(i).gameObject.activeSelf) Destroy(group.GetChild(i).gameObject);
    }

    public void setFxMaterial(Material m) { m_fxMaterial = m; }
    public void setFxMaterial2(Material m) { m_fxMaterial2 = m; }
    public void setFxMaterial3(Material m) { m_fxMaterial3 = m; }

    public void setFxVisualEffect(VisualEffectAsset asset)
    {
        if (m_aura != null) m_aura.visualEffectAsset = asset;
    }

    /// <summary>
    /// The aura: the element's effect plays and its three materials layer over the body.
    /// </summary>
    public void setAuraActivation(bool active)
    {
        if (m_aura != null)
        {
            if (active) m_aura.Play();
            else m_aura.Stop();
        }
        // Null slots are skipped when adding.
        Material[] layers = { m_fxMaterial, m_fxMaterial2, m_fxMaterial3 };
        foreach (Renderer r in groupRenderers("SGL_Body"))
        {
            var mats = new List<Material>(r.sharedMaterials);
            // All three layers are removed first, so switching on twice does not stack them and
            // switching off leaves the other materials.
            mats.RemoveAll(m => m != null && System.Array.IndexOf(layers, m) >= 0);
            if (active)
                foreach (Material m in layers)
                    if (m != null) mats.Add(m);
            r.sharedMaterials = mats.ToArray();
        }
    }

    // ============================================================
    // --- Save states ---

    public SPState CaptureState()
    {
        // m_animTime and m_animSpeed are not stored, and the action's teammate becomes its index
        // in Team.allPlayers, -1 for none.
        SPState s = new SPState();
        s.teamId = m_teamId;
        s.playerIndex = m_playerIndex;
        s.isGoalKeeper = m_isGoalKeeper;
        s.position = m_position;
        s.rotation = m_rotation;
        s.state = m_state;
        s.stateTimer = m_stateTimer;
        s.posAtStateStart = m_posAtStateStart;
        s.rotAtStateStart = m_rotAtStateStart;
        s.skipStateUpdate = skipStateUpdate;
        s.currentAnimName = m_currentAnimName;
        s.animFrameCounter = m_animFrameCounter;
        s.animTotalFrames = m_animTotalFrames;
        s.animLooping = m_animLooping;
        s.speed = m_speed;
        s.accel = m_accel;
        s.lastMove = m_lastMove;
        s.moveDirection = m_moveDirection;
        s.lastIntent = m_lastIntent;
        s.targetPosition = m_targetPosition;
        s.hasToMoveToTarget = m_hasToMoveToTarget;
        s.directionAfterContrePied = m_directionAfterContrePied;
        s.diveRight = m_diveRight;
        s.autoGotoCross = m_autoGotoCross;
        s.ballGrabCooldown = m_ballGrabCooldown;
        s.ballHitCooldown = m_ballHitCooldown;
        s.ballDirection = m_ballDirection;
        s.ballShot = m_ballShot;
        s.ballExtraForceDuration = m_ballExtraForceDuration;
        s.ballExtraForceScripted = m_ballExtraForceScripted;
        s.hp = m_hp;
        s.dashTimer = dashTimer;
        s.startRotation = m_startRotation;
        s.savedRotation = m_savedRotation;
        s.savedPosition = m_savedPosition;
        s.crosshairShift = m_crosshairShift;
        s.rotY = m_rotY;
        s.controllerAssignedDuringThisFrame = m_controllerAssignedDuringThisFrame;
        s.throwinTop = m_throwinTop;
        s.cornerShot = m_cornerShot;
        s.goalkickShot = m_goalkickShot;
        s.projectileLaunched = m_projectileLaunched;
        s.aiRandomTimer = m_aiRandomTimer;
        s.gkGenericDefenseAnim = m_gkGenericDefenseAnim;
        s.currentElementName = m_currentElementName;
        s.punchVictimIndex = m_punchVictimIndex;
        // Tells ApplyState whether s.action holds an action.
        s.hasAction = m_genericAction != null;
        if (m_genericAction != null)
        {
            SoccerAction a = m_genericAction;
            // Enums are stored as ints; ApplyState casts them back.
            s.action = new ActionState
            {
                rotateTowardsTarget = a.rotateTowardsTarget,
                speedRotationToTarget = a.speedRotationToTarget,
                anim = a.anim,
                animMirrored = a.animMirrored,
                lookAtGoal = a.lookAtGoal,
                lookAtBall = a.lookAtBall,
                applyFlipZ = a.applyFlipZ,
                soundStart = (int)a.soundStart,
                soundImpact = (int)a.soundImpact,
                soundWhif = (int)a.soundWhif,
                impactBone = (int)a.impactBone,
                impactMaxDistance = a.impactMaxDistance,
                impactBaseVel = a.impactBaseVel,
                impactExtraVel = a.impactExtraVel,
                invincibleToTackle = a.invincibleToTackle,
                invincibleToPunch = a.invincibleToPunch,
                target = (int)a.target,
                applyCorridorToReceiver = a.applyCorridorToReceiver,
                transitTo = (int)a.transitTo,
                spinAngle = a.spinAngle,
                releaseBall = a.releaseBall,
                randomYRotation = a.randomYRotation,
                savedRotation = a.savedRotation,
                savedJoyDirection = a.savedJoyDirection,
                savedTargetPlayerIndex = a.savedTargetPlayer != null ? Team.allPlayers.IndexOf(a.savedTargetPlayer) : -1,
                powerLevel = (int)a.powerLevel,
                airGlide = a.airGlide,
                airGlideSpeed = a.airGlideSpeed,
                slowmotionUntilImpact = a.slowmotionUntilImpact,
                fxBoneName = (int)a.fxBoneName,
                fxBone = (int)a.fxBone,
                powerBonus = a.powerBonus,
                imbueElement = a.imbueElement,
                ignoreCrosshair = a.ignoreCrosshair,
            };
        }
        return s;
    }

    public void ApplyState(SPState s, List<SoccerPlayer> players)
    {
        m_teamId = s.teamId;
        m_playerIndex = s.playerIndex;
        m_isGoalKeeper = s.isGoalKeeper;
        m_position = s.position;
        m_rotation = s.rotation;
        m_state = s.state;
        m_stateTimer = s.stateTimer;
        m_posAtStateStart = s.posAtStateStart;
        m_rotAtStateStart = s.rotAtStateStart;
        skipStateUpdate = s.skipStateUpdate;
        m_currentAnimName = s.currentAnimName ?? "";
        m_animFrameCounter = s.animFrameCounter;
        m_animTotalFrames = s.animTotalFrames;
        m_animLooping = s.animLooping;
        // The clip clock restarts at the saved whole tick, dropping any fraction, and the playback
        // speed returns to 1.
        m_animTime = s.animFrameCounter;
        m_animSpeed = 1f;
        // The strike tag is looked up again from the clip name.
        m_markers.bestStrike = AnimMeta.GetFrameForTag(m_currentAnimName, AnimMeta.FrameTagType.BestStrike);
        m_speed = s.speed;
        m_accel = s.accel;
        m_lastMove = s.lastMove;
        m_moveDirection = s.moveDirection;
        m_lastIntent = s.lastIntent;
        m_targetPosition = s.targetPosition;
        m_hasToMoveToTarget = s.hasToMoveToTarget;
        m_directionAfterContrePied = s.directionAfterContrePied;
        m_diveRight = s.diveRight;
        m_autoGotoCross = s.autoGotoCross;
        m_ballGrabCooldown = s.ballGrabCooldown;
        m_ballHitCooldown = s.ballHitCooldown;
        m_ballDirection = s.ballDirection;
        m_ballShot = s.ballShot;
        m_ballExtraForceDuration = s.ballExtraForceDuration;
        m_ballExtraForceScripted = s.ballExtraForceScripted;
        m_hp = s.hp;
        dashTimer = s.dashTimer;
        m_startRotation = s.startRotation;
        m_savedRotation = s.savedRotation;
        m_savedPosition = s.savedPosition;
        m_crosshairShift = s.crosshairShift;
        m_rotY = s.rotY;
        m_controllerAssignedDuringThisFrame = s.controllerAssignedDuringThisFrame;
        m_throwinTop = s.throwinTop;
        m_cornerShot = s.cornerShot;
        m_goalkickShot = s.goalkickShot;
        m_projectileLaunched = s.projectileLaunched;
        m_aiRandomTimer = s.aiRandomTimer;
        m_gkGenericDefenseAnim = s.gkGenericDefenseAnim ?? "";
        m_currentElementName = s.currentElementName;
        m_punchVictimIndex = s.punchVictimIndex;
        // Cleared first so a state without an action leaves none running.
        m_genericAction = null;
        if (s.hasAction)
        {
            ActionState a = s.action;
            // The teammate index is resolved in the given players list, which CaptureState indexed
            // in Team.allPlayers order; an index out of range gives no receiver.
            m_genericAction = new SoccerAction
            {
                rotateTowardsTarget = a.rotateTowardsTarget,
                speedRotationToTarget = a.speedRotationToTarget,
                anim = a.anim ?? "",
                animMirrored = a.animMirrored ?? "",
                lookAtGoal = a.lookAtGoal,
                lookAtBall = a.lookAtBall,
                applyFlipZ = a.applyFlipZ,
                soundStart = (SFX)a.soundStart,
                soundImpact = (SFX)a.soundImpact,
                soundWhif = (SFX)a.soundWhif,
                impactBone = (HumanBodyBones)a.impactBone,
                impactMaxDistance = a.impactMaxDistance,
                impactBaseVel = a.impactBaseVel,
                impactExtraVel = a.impactExtraVel,
                invincibleToTackle = a.invincibleToTackle,
                invincibleToPunch = a.invincibleToPunch,
                target = (SoccerAction.Target)a.target,
                applyCorridorToReceiver = a.applyCorridorToReceiver,
                transitTo = (PlayerState)a.transitTo,
                spinAngle = a.spinAngle,
                releaseBall = a.releaseBall,
                randomYRotation = a.randomYRotation,
                savedRotation = a.savedRotation,
                savedJoyDirection = a.savedJoyDirection,
                savedTargetPlayer = a.savedTargetPlayerIndex >= 0 && a.savedTargetPlayerIndex < players.Count ? players[a.savedTargetPlayerIndex] : null,
                powerLevel = (Ball.PowerLevel)a.powerLevel,
                airGlide = a.airGlide,
                airGlideSpeed = a.airGlideSpeed,
                slowmotionUntilImpact = a.slowmotionUntilImpact,
                fxBoneName = (HumanBodyBones)a.fxBoneName,
                fxBone = (SKFX.SHURIKEN)a.fxBone,
                powerBonus = a.powerBonus,
                imbueElement = a.imbueElement,
                ignoreCrosshair = a.ignoreCrosshair,
            };
        }
        // The transform follows the restored position and rotation, so the next Tick sees no
        // outside move; the pose is applied on that Tick.
        syncTransform();
    }
}
