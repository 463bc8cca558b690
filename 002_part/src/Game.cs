using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.Serialization;

// The game mode
//  Does not include when the user is not playing, like the main menu or the level selector
//  The info about the camera is inside of the SoccerCamera class.

public partial class Game : MonoBehaviour 
{
    /// <summary>
    /// Singleton handle for the running match. Awake destroys any older instance's GameObject
    /// before taking over, so only the newest Game is reachable here.
    /// </summary>
    public static Game Instance { get; private set; }

    // --- Core systems ---
    public BallCollisionSystem m_ballCollisionSystem;
    public SoccerCamera m_camera;
    public DeadBall m_deadBall;
    public DynamicMenu ingamePauseMenu;
    /// <summary>
    /// Looked up lazily in Tick with FindAnyObjectByType and cached, because it may not exist yet
    /// when the match starts.
    /// </summary>
    private SFInput m_sfInput;

    // --- Match Seed (deterministic RNG) ---
    public int matchSeed = 0; // Optional seed for deterministic RNG; 0 = random (time-based)
    /// <summary>
    /// When non-zero this wins over matchSeed when seeding DeterministicRandom at INIT.
    /// ResetForTest sets it back to 0.
    /// </summary>
    public static int s_matchSeedOverride;

    // --- Demo game (attract loop) ---
    public static bool s_pendingDemoGame;
    public bool m_isDemoGame;
    /// <summary>
    /// Demo length in Tick calls. At 60 ticks per second this is 60 seconds of INGAME play.
    /// </summary>
    public const int ATTRACT_DEMO_FRAMES = 3600;
    public int m_attractTimer;

    // --- Phase durations ---
    public const float GOAL_DURATION_BEFORE_CURTAIN = 3.5f;
    /// <summary>
    /// Passed to the curtain fades on kickoff and after a goal. It is an int, unlike the float
    /// durations beside it.
    /// </summary>
    public const int OUT_OF_BOUNDS_DURATION = 36;
    public const float GOAL_CURTAIN_DURATION = 0.6f;

    // --- Save states ---
    public SaveStateUI m_saveStateUI;
    private float m_saveLoadCooldown;
    [HideInInspector]
    public bool m_snapshotAppliedThisFrame;

    // --- Ball ownership ---
    public SoccerPlayer m_ballOwner;
    public SoccerPlayer m_lastOwner;
    public SoccerPlayer m_lastToTouch;
    public Ball.PowerLevel m_ballPowerLevel;
    public ElementFXSO m_neutralElement;
    /// <summary>
    /// A non-null forcer means a pending forced ball position. Tick applies it once, then clears
    /// the forcer. While it is set, Tick skips the trajectory predictor for that frame.
    /// </summary>
    private SoccerPlayer m_ballForcer;
    private Vector3 m_ballForcePosition;
    private Quaternion m_ballForceRotation;
    private bool m_ballForceHasRotation;

    /// <summary>
    /// Flipped on every ticked frame, so it alternates true and false.
    /// </summary>
    public bool framerateToggle;

    // --- Cameras ---
    public UnityEngine.Camera m_mainCamera;
    public CinemachineVirtualCamera m_virtualCamera;
    public CinemachineVirtualCamera m_virtualZoomCamera;
    public GameObject cameraTracker;

    // --- Visual Constants ---
    public Vector3 FOOT_SCALE;

    // --- Goal Constants ---
    public float GOAL_WIDTH;
    public float GOAL_HEIGHT;

    // --- Scale Constants ---
    public static Vector2 PITCH_SIZE = new Vector2(100f, 60f); // slightly smaller than FIFA real spec (105x68)


    [HeaderAttribute("HUD")]
    public TextMeshProUGUI m_textScoreP1;
    [HeaderAttribute("HUD")]
    public TextMeshProUGUI m_textScoreP2;
    [HeaderAttribute("HUD")]
    public TextMeshProUGUI m_textTime;

    public RawImage m_radarImage;
    public Image blackScreen;

    // --- Ball ---
    [HeaderAttribute("Ball")]
    private Ball[] balls;
    public Ball m_gameBall;
    public TrajectoryPredictor m_trajectoryPredictor;

    // Store previous frame ball position for boundary checking
    [HideInInspector]
    public Vector3 m_lastBallPosition;

    // Event metadata (set by boundary detection, consumed by states)
    public string m_ballEventName;
    public Vector3 m_ballEventPosition;


    // --- Visuals ---
    public PlayField m_playField;
    public Shadow shadowPrefab;

    // --- HUD (driven via IHUD interface) ---
    public IHUD m_hud;
    public Canvas m_canvas;

    // --- Cursors (3D in-world indicators above players) ---
    public Vector3 CURSOR_SHIFT;

    // --- Ball Launcher ---
    public BallLauncher m_ballLauncher;

    // --- Teams ---
    public Team team1;
    public Team team2;
    public DirectionSelector directionSelector;

    // ============================================================
    // --- Game Settings ---
    [HeaderAttribute("Game Settings")]
    [InspectorNameAttribute("Game duration in seconds")]
    public int GAME_TIME;

    [Range(0f, 1f)]
    public float GENERIC_ACTION_DELAY;


    // --- Camera Settings---
    [HeaderAttribute("Camera Settings")]
    public float CAMERA_ANGLE; // in degrees
    public float CAMERA_DISTANCE; // in meters
    public float CAMERA_MAX_X; // max distance from field center in X or Z
    public float CAMERA_MAX_Z; // max distance from field center in X or Z
    public float CAMERA_MIN_Z;  // min distance from field center in X or Z

    [FormerlySerializedAs("CAM_MAX_DELTA_X")]
    public float offenseBias = 6f;

    /// <summary>
    /// Set once the match is over, either at END_GAME outside recorder seeking or when the demo
    /// timer runs out.
    /// </summary>
    public bool gameEnded = false;

    // --- Ball Action Power  ---
    // Z pass values and power levels
    // velocity for a pass
    [HeaderAttribute("Ball Action Power")]
    public Vector2 VEL_PASS;

    public Vector2 VEL_CROSS;

    // velocity for a goalkick
    public Vector2 VEL_GOALKICK;

    // velocity for a cornerkick
    public Vector2 VEL_CORNERKICK;
    public Vector2 VEL_CORNERKICK_EXTRA;

    public Vector2 EXTRA_FORCE_PASS;   // extra force applied if user keep to hit the ball

    public Vector2 EXTRA_FORCE_SHOOT;  // extra force applied if user keep to hit the ball

    // CROSS value when you launch it by a corner
    public Vector2 EXTRA_FORCE_CROSS;

    public Vector2 VEL_THROWIN_LIGHT;
    public Vector2 VEL_THROWIN_STRONG;
    public Vector2 BALL_DRIBBLE_VELOCITY;
    public Vector3 VEL_DRIBBLE;

    public Vector3 THROUGH_PASS_SHIFT;
    public float PLAYER_ACCEL;
    public float PLAYER_SPEED;
    public float PLAYER_ROTATION_SPEED;
    public float WOBBLE_DISTANCE;

    // --- Action timings ---
    public float PASS_RELEASE_BALL;
    public float SHOOT_STATE_DURATION;
    public float PASS_STATE_DURATION;
    public float SHOOT_FLOAT_START;
    public float SHOOT_FLOAT_END;

    public Vector3 VECTOR_GLOBAL;
    public float BEHIND_GOAL;
    public float BEHIND_GOAL_RADIUS;

    // --- Goal cages ---
    [HideInInspector]
    public GoalCage m_cage1;
    [HideInInspector]
    public GoalCage m_cage2;

    // --- Debug ---
    public bool DEBUG_FORMATION;
    [Range(0f, 1f)]
    public float m_animationSlider;
    [Range(-1f, 1f)]
    public float m_formationSliderX;
    [Range(-1f, 1f)]
    public float m_formationSliderY;
    private int materialIndex;
    public static bool editorNeeded;
    public static SwitchListDisplay s_switchListDisplay;
    public static bool s_disableGoals;
    public static bool s_shouldReloadSkinning;

    // --- State machine ---
    public float m_stateTimer;
    public float m_stateTimerUnscaled;
    /// <summary>
    /// Per-state one-shot flags. cleanupState clears them all on every state change except entering
    /// PAUSE. Start allocates 100 entries, so indices used by states must stay below that.
    /// </summary>
    public bool[] subStates;
    public GameState m_state;
    public DipSwitch dipSwitches;
    /// <summary>
    /// 1 or 2, passed to getTeamByInteger. INIT sets it to 1, and after a goal it is set to the
    /// conceding team.
    /// </summary>
    internal int m_kickoffTeamId;
    public GameState outOfBoundsState;
    internal SoccerPlayer m_superShotHero;
    /// <summary>
    /// Saved by startSuperFury and restored by endSuperFury without running initState, so the
    /// interrupted state resumes without re-entering.
    /// </summary>
    internal GameState m_stateBeforeSuperFury;
    internal DipSwitch m_flagsBeforeSuperFury;
    /// <summary>
    /// Saved when entering PAUSE. resumeFromPause restores it directly, so the paused state is
    /// neither cleaned up nor re-initialised.
    /// </summary>
    internal GameState m_stateBeforePause;
    internal DipSwitch m_flagsBeforePause;
    internal float m_stateTimerBeforePause;
    internal float m_stateTimerUnscaledBeforePause;

    // --- Match statics ---
    [HideInInspector]
    public static float s_remainingTime;
    /// <summary>
    /// Scales DT. It is set to 0 while paused, 0.05 during a freeze, and 1 otherwise.
    /// </summary>
    public static float s_timeScale = 1f;
    public static int s_goalsToWin = 3;
    public static Team s_ballOwnerTeam = null;
    public static int s_ballOwnerPlayerIndex = 0;

    // --- Stadium ---
    public static string[] STADIUM_NAMES;
    /// <summary>
    /// Static, so it survives a Game being destroyed and recreated. ReleaseStadium frees it through
    /// Addressables.
    /// </summary>
    private static GameObject m_stadiumInstance;
    private static AsyncOperationHandle<GameObject> m_stadiumHandle;
    /// <summary>
    /// A null override falls back to m_currentStadiumName. An empty string is not null, so it would
    /// be loaded here but ignored by loadStadium.
    /// </summary>
    public string m_stadiumOverride;
    private string m_loadedStadiumName;
    public string m_currentStadiumName = "Training Field";
    private static GameObject m_stadiumContainer;

    /// <summary>
    /// Keeps the previous match's balls across scene reloads so initBall can destroy them.
    /// </summary>
    private static Ball[] s_prevBalls;

    // --- Hero aura state ---
    private bool m_heroAura1;
    private bool m_heroAura2;

    /// <summary>
    /// Set on disable or destroy so GameUpdate stops ticking a dying instance.
    /// </summary>
    private bool m_destroying;

    public static int s_screenshotBurst = 0;
    public static int s_screenshotInterval = 60;
    private static int s_screenshotTimer = 0;
    public static int s_ballLogFrames = 0;
    public static int s_ballLogCount = 0;
    public static SoccerPlayer s_posLogPlayer = null;
    public static Vector3 s_posLogStartPos;
    public static int s_posLogFrames = 0;
    public static int s_posLogCount = 0;

    public static void StartScreenshotBurst(int interval = 60) {
        s_screenshotInterval = interval;
        // The timer counts Tick calls. Starting it at the interval makes the first capture happen
        // on the next Tick.
        s_screenshotTimer = interval; // trigger first shot in 1 game frame (not render frame)
        // Four captures are numbered 0 to 3 as the burst counter goes from 4 down to 1.
        s_screenshotBurst = 4;
    }

    /// <summary>Reset all static state between deterministic test iterations.</summary>
    public static void ResetForTest() {
        s_screenshotBurst = 0;
        s_screenshotInterval = 60;
        s_screenshotTimer = 0;
        s_ballLogFrames = 0;
        s_ballLogCount = 0;
        s_posLogPlayer = null;
        s_posLogStartPos = default;
        s_posLogFrames = 0;
        s_posLogCount = 0;
        s_matchSeedOverride = 0;
        s_pendingDemoGame = false;
        s_goalsToWin = 3;
        s_meterCheat1 = MeterCheat.Off;
        s_meterCheat2 = MeterCheat.Off;
        s_shouldReloadSkinning = false;
        s_remainingTime = 0f;
        s_timeScale = 1f;
        s_ballOwnerTeam = null;
        s_ballOwnerPlayerIndex = 0;
        editorNeeded = false;
    }

    /// <summary>
    /// Deferred. The position is applied in Tick after the players tick, overriding whatever the
    /// ball physics did this frame.
    /// </summary>
    public void forceBallPosition(SoccerPlayer forcer, Vector3 position){
        m_ballForcer = forcer;
        m_ballForcePosition = position;
        m_ballForceHasRotation = false;
    }

    public void forceBallPosition(SoccerPlayer forcer, Vector3 position, Quaternion rotation){
        m_ballForcer = forcer;
        m_ballForcePosition = position;
        m_ballForceRotation = rotation;
        m_ballForceHasRotation = true;
    }

    // Set the ball's new velocity (if caught by a player, no velocity is set)
    public void kickBall(SoccerPlayer kicker, Vector3 newVelocity, Ball.PowerLevel power = Ball.PowerLevel.NORMAL, float spin = 0, bool imbueElement = false){
        // Stops the kicker from grabbing or hitting the ball again straight after releasing it.
        kicker.m_ballGrabCooldown = 1f;
        kicker.m_ballHitCooldown = 1f;

        m_lastToTouch = kicker;
        m_ballPowerLevel = power;

        // Imbue the ball with the kicker's team element
        if (imbueElement) {
            ElementFXSO element = kicker.team.scriptableObject.elementSO;
            m_gameBall.onElementChange(element, kicker.team);
            m_gameBall.onBallShot();
        }

        // A new kick makes the practice GOAL or NO GOAL label from the previous shot stale.
        m_practiceEventLabel = null; // clear stale result on new shot/kick
        
        m_gameBall.applyNewVelocity(newVelocity, power, spin);
        // Ownership is cleared after the velocity is set. Passing null keeps m_lastOwner and
        // m_lastToTouch unchanged, so the kicker stays the last toucher.
        setBallOwner(null);
        GKShotLog.OnKick(getBallPosition(), newVelocity, power);

        // Start trajectory prediction
        if (m_trajectoryPredictor != null){
            // Spin uses BALL_SPIN_DURATION for its curve. A straight kick passes a duration of 0.
            float duration = spin != 0 ? BALL_SPIN_DURATION : 0f;
            m_trajectoryPredictor.Predict(m_gameBall.m_position, newVelocity, spin, duration);
        }
    }

    public Ball.PowerLevel getBallPowerLevel()
    {
        return m_ballPowerLevel;
    }

    public ElementFXSO getBallElement()
    {
        ElementFXSO ball_element = m_gameBall.elementState;
        // Neutral element counts as no element
        if (ball_element == null || ball_element == m_gameBall.neutralElement) {
            return null;
        }
        return ball_element;
    }

    /// <summary>
    /// Resolve an element name to its ElementFXSO reference at runtime.
    /// Checks neutral element and both teams' element SOs.
    /// </summary>
    public ElementFXSO ResolveElement(string name) {
        // Matches by asset name against the neutral element and then each team's element. An
        // unknown name returns null.
        if (string.IsNullOrEmpty(name)) return null;
        if (m_neutralElement != null && m_neutralElement.name == name) return m_neutralElement;
        if (team1.scriptableObject.elementSO != null && team1.scriptableObject.elementSO.name == name) return team1.scriptableObject.elementSO;
        if (team2.scriptableObject.elementSO != null && team2.scriptableObject.elementSO.name == name) return team2.scriptableObject.elementSO;
        return null;
    }

    // Sets the ball owner which handles the player's functions
    public void setBallOwner(SoccerPlayer newOwner, bool autoAssignController = true)
    {
        // Only a real owner updates the last-owner and last-touch history. Clearing ownership
        // keeps both.
        if (newOwner != null){
            m_lastOwner = newOwner;
            m_lastToTouch = newOwner;
            
            // Clear trajectory when someone touches the ball
            if (m_trajectoryPredictor != null) {
                m_trajectoryPredictor.Clear();
            }
        }

        // Assign the new ball owner
        m_ballOwner = newOwner;
        if (m_ballOwner != null && autoAssignController)
        {
            m_ballOwner.assignController();
        }
    }

    // Returns the current ball owner
    public SoccerPlayer getBallOwner()
    {
        return m_ballOwner;
    }

    // Returns ETA to ground (0 if ball is already on ground)
    public float getBallTimeToGround()
    {
        return 0;
    }

    public bool playerOwnsBall(SoccerPlayer p)
    {
        // A null player never owns the ball, even when nobody owns it.
        return p != null && m_ballOwner != null && m_ballOwner == p;
    }

    //set the ball on a specific position
    public void setBallPosition(Vector3 newBallPosition)
    {
        // Clear stale trajectory predictions so no phantom goal
        // intersections remain from the old trajectory
        if (m_trajectoryPredictor != null && m_trajectoryPredictor.isPlayingTrajectory) {
            m_trajectoryPredictor.Clear();
        }
        m_gameBall.setNewPosition(newBallPosition);
    }

    // Returns the ball position at current time or predicted time (for AI)
    public Vector3 getBallPosition(float delay = 0)
    {
        // The prediction is only used for a positive delay while a trajectory is playing.
        // Otherwise the live position is returned.
        if (delay > 0 && m_trajectoryPredictor != null && m_trajectoryPredictor.isPlayingTrajectory)
        {
            // Add current frame + delay for absolute time
            float currentTime = m_trajectoryPredictor.playbackFrame * (1f / 60f);
            Vector3 predictedPos = m_trajectoryPredictor.GetPositionAtTime(currentTime + delay);
            
            // A zero vector is treated as "no prediction" and falls back to the live position. A
            // real prediction at exactly the origin is therefore also ignored.
            if (predictedPos != Vector3.zero) {
                return predictedPos;
            }
        }
        
        return m_gameBall.m_position;
    }

    public Ball getBall()
    {
        return m_gameBall;
    }

    // team id to array index
    int teamIdx(Team.ID id)
    {
        // T1 maps to 0. Every other id maps to 1.
        return (id == Team.ID.T1) ? 0 : 1;
    }

    public bool ballTrajectoryIntersectKeeper(Team.ID teamID)
    {
        if (m_trajectoryPredictor == null) return false;
        return m_trajectoryPredictor.intersectsKeeper[teamIdx (teamID)];
    }

    public bool ballTrajectoryIntersectGoal(Team.ID teamID)
    {
        if (m_trajectoryPredictor == null) return false;
        return m_trajectoryPredictor.intersectsGoal[teamIdx(teamID)];
    }

    public Vector3 ballAndKeeperIntersection(Team.ID teamID)
    {
        if (m_trajectoryPredictor == null) return Vector3.zero;
        return m_trajectoryPredictor.keeperIntersectionPos[teamIdx(teamID)];
    }

    public Vector3 getBallAndGoalIntersection(Team.ID teamID)
    {
        if (m_trajectoryPredictor == null) return Vector3.zero;
        return m_trajectoryPredictor.goalIntersectionPos[teamIdx(teamID)];
    }

    public float ballTimeToGoal(Team team) {
        int idx = teamIdx(team.teamID);
        // 99 is the sentinel for "will not reach". Callers compare times against it instead of
        // checking a flag.
        if (m_trajectoryPredictor == null || !m_trajectoryPredictor.intersectsGoal[idx]) return 99;
        return m_trajectoryPredictor.goalIntersectionTime[idx];
    }

    public float ballTimeToKeeper(Team team) {
        int idx = teamIdx(team.teamID);
        if (m_trajectoryPredictor == null || !m_trajectoryPredictor.intersectsKeeper[idx]) return 99;
        return m_trajectoryPredictor.keeperIntersectionTime[idx];
    }

    public Vector3 getBallVelocity()
    {
        return m_gameBall.getVelocity();
    }

    public bool canBallBeKicked()
    {
        // If the ball owner is a goalkeeper using catch animation, prevent kicking
        SoccerPlayer owner = getBallOwner();
        if (owner != null && owner.m_isGoalKeeper && owner.isPlayingCatchAnim())
        {
            return false;
        }
        return true;
    }

    public Vector3 getBallGroundPosition()
    {
        Vector3 result = getBallPosition();
        result.y = 0.0f;
        return result;
    }

    private void Awake()
    {
        // A newer Game replaces an older one by destroying the old GameObject.
        if (Instance != null && Instance != this) {
            Destroy(Instance.gameObject);
        }
        Instance = this;
        
        m_ballCollisionSystem = new BallCollisionSystem();
        m_deadBall = new DeadBall();

        // The list loads asynchronously, so STADIUM_NAMES can still be null during the first
        // initStadium. In that case it falls back to "Training Field".
        if (STADIUM_NAMES == null) {
            LoadStadiumList();
        }
    }
    private void LoadStadiumList() {
        var handle = Addressables.LoadResourceLocationsAsync("stadium");
        handle.Completed += result => {
            var names = new System.Collections.Generic.List<string>();
            foreach (var loc in result.Result) {
                names.Add(loc.PrimaryKey);
            }
            // Add "Practice" as a virtual stadium (PlayField handles it, no prefab)
            names.Add("Practice");
            STADIUM_NAMES = names.ToArray();
        };
    }

    /// <summary>
    /// Fixed 60 Hz simulation step scaled by s_timeScale. For example, 1/60 × 0.05 ≈ 0.00083 s
    /// during a freeze.
    /// </summary>
    public static float DT => (1f / 60f) * s_timeScale;

    public string getFPS(){
        return Mathf.Ceil(1 / UnityEngine.Time.deltaTime).ToString();
    }
    
    // Any cleanup needed on state exit goes here
    public void cleanupState(GameState p_cleanupState){
        switch (p_cleanupState){
            
            case GameState.PAUSE:
            ingamePauseMenu.gameObject.SetActive(false);
            Time.timeScale = 1.0f;
            s_timeScale = 1.0f;
            break;

            case GameState.KICKOFF:
            m_hud.setBigLabel("");
            // Draws from the seeded DeterministicRandom even when no track ends up playing, so
            // replays consume the same random value.
            int bgmId = DeterministicRandom.Range(0,3);
            BGM[] bgms = new BGM[] {BGM.Tsubasa, BGM.ThemeAlex, BGM.Theme4};
            
            // Only play if no BGM is currently playing
            if (!SFSound.bgmPlaying()) {
                SFSound.play(bgms[bgmId],true);
            }
            SFSound.restoreBGMVolume();
            break;

            case GameState.CORNER_KICK:
            m_deadBall.CleanupCornerKick();
            break;
            
            case GameState.GOAL:
            // Restore time scale in case we exit GOAL state early
            Time.timeScale = 1f;
            s_timeScale = 1f;
            SFSound.restoreBGMVolume();
            break;

            case GameState.SUPER_FURY:
            SFSound.restoreBGMVolume();
            m_camera.superFury.Deactivate();
            m_renderExemptPlayers.Clear();
            if (m_superShotHero != null) m_superShotHero.setAuraActivation(false);
            m_superShotHero = null;
            break;

            case GameState.RESULTS:
            m_hud.setBigLabel("");
            break;

            case GameState.THROW_IN:
            m_deadBall.CleanupThrowIn();
            break;

            default:
            break;
        }

        // Clear the substates
        for (int i=0; i<subStates.Length; i++){
            subStates[i] = false;
        }
    }

    /// <summary>
    /// p_delta shrinks the accepted area inward on all four sides. For example, p_delta 1 limits x
    /// to ±49.
    /// </summary>
    public bool ballInBounds(float p_delta=0){
        Vector3 p_ball = getBallPosition();
        return p_ball.x < (PITCH_SIZE.x / 2f) - p_delta
            && p_ball.x > -(PITCH_SIZE.x / 2f) + p_delta
            && p_ball.z < (PITCH_SIZE.y / 2f) - p_delta
            && p_ball.z > -(PITCH_SIZE.y / 2f) + p_delta;
    }

    // Calculate the position of the goalkick
    public Vector3 getGoalKickPosition(Team team){
        // Six metres in from the goal line on the side opposite team.forward, with a fixed z of
        // -2.
        return new Vector3((PITCH_SIZE.x / 2f - 6f) * -team.forward.x, 0, -2);
    }

    // Get position of goal
    public Vector3 getOwnGoalPosition(int m_teamId){
        // Team 1 defends the -x goal. Any other id defends +x.
        return new Vector3((m_teamId==1 ? -1 : 1)*PITCH_SIZE.x/2f,0,0);
    }

    /// <summary>
    /// Team 2 attacks -x. Any other id attacks +x.
    /// </summary>
    public Vector3 getTargetGoalPosition(int m_teamId){
        return new Vector3((m_teamId==2 ? -1 : 1)*PITCH_SIZE.x/2f,0,0);
    }

    

    /// <summary>
    /// State and flags are saved before initState, because initState overwrites dipSwitches.
    /// </summary>
    public void startSuperFury(SoccerPlayer hero)
    {
        m_superShotHero = hero;
        m_stateBeforeSuperFury = m_state;
        m_flagsBeforeSuperFury = dipSwitches;
        initState(GameState.SUPER_FURY);
    }

    private void endSuperFury()
    {
        // cleanupState runs for SUPER_FURY, but the restored state is not re-initialised.
        cleanupState(m_state);
        m_state = m_stateBeforeSuperFury;
        dipSwitches = m_flagsBeforeSuperFury;
    }

    // --- Render Dip Switch Management ---
    // Controls HUD canvas and player renderers based on RenderHUD/RenderPlayers flags.
    private readonly System.Collections.Generic.HashSet<SoccerPlayer> m_renderExemptPlayers
        = new System.Collections.Generic.HashSet<SoccerPlayer>();
    private readonly System.Collections.Generic.List<Renderer> m_hiddenPlayerRenderers
        = new System.Collections.Generic.List<Renderer>();
    /// <summary>
    /// Starts at an impossible mask so the first applyRenderFlags call always applies.
    /// </summary>
    private DipSwitch m_appliedRenderFlags = (DipSwitch)(-1);

    private void applyRenderFlags()
    {
        var flags = dipSwitches & (DipSwitch.RenderHUD | DipSwitch.RenderPlayers);
        // Only acts when the render bits change, so renderers are not scanned every frame.
        if (flags == m_appliedRenderFlags) return;
        m_appliedRenderFlags = flags;

        // HUD visibility
        var hudMono = m_hud as MonoBehaviour;
        if (hudMono != null)
            hudMono.gameObject.SetActive(flags.HasFlag(DipSwitch.RenderHUD));

        // Player visibility — hide all non-exempt players when RenderPlayers is off
        if (flags.HasFlag(DipSwitch.RenderPlayers))
        {
            // Only renderers this code disabled are re-enabled. Renderers that were already off
            // stay off.
            foreach (var r in m_hiddenPlayerRenderers)
                if (r != null) r.enabled = true;
            m_hiddenPlayerRenderers.Clear();
        }
        else
        {
            foreach (var player in Team.allPlayers)
            {
                if (player == null) continue;
                // Exempt players are the super-fury hero and the opposing keeper. They stay
                // visible while other players are hidden.
                if (m_renderExemptPlayers.Contains(player)) continue;
                foreach (var r in player.GetComponentsInChildren<Renderer>())
                {
                    if (r.enabled)
                    {
                        r.enabled = false;
                        m_hiddenPlayerRenderers.Add(r);
                    }
                }
            }
        }
    }


    public void resumeFromPause()
    {
        ingamePauseMenu.gameObject.SetActive(false);
        Time.timeScale = 1.0f;
        s_timeScale = 1.0f;
        // Returns without calling initState, so the saved state's timers and subStates continue
        // from where they were.
        m_state = m_stateBeforePause;
        dipSwitches = m_flagsBeforePause;
        m_stateTimer = m_stateTimerBeforePause;
        m_stateTimerUnscaled = m_stateTimerUnscaledBeforePause;
    }

    /// <summary>
    /// Order matters: clean up the old state, set dip switches, run the enter logic, then reset the
    /// timers. Entering PAUSE skips cleanup so it can be resumed.
    /// </summary>
    public void initState(GameState p_newState){

        // Capture dip switch state before pause so we can restore on resume
        if (p_newState == GameState.PAUSE)
        {
            m_stateBeforePause = m_state;
            m_flagsBeforePause = dipSwitches;
            m_stateTimerBeforePause = m_stateTimer;
            m_stateTimerUnscaledBeforePause = m_stateTimerUnscaled;
        }
        else
        {
            cleanupState(m_state);
        }

        // --- Set Dip Switches per state ---
        dipSwitches = p_newState switch
        {
            GameState.INGAME          => DipSwitch.Gameplay,
            GameState.PRACTICE_SHOOT  => DipSwitch.Gameplay,
            GameState.THROW_IN        => DipSwitch.Gameplay,
            GameState.GOAL_KICK       => DipSwitch.Gameplay,
            GameState.CORNER_KICK     => DipSwitch.Gameplay,
            GameState.GOAL_CLEARANCE  => DipSwitch.Gameplay,
            GameState.GOAL            => DipSwitch.Players | DipSwitch.Physics | DipSwitch.Camera | DipSwitch.HUD
                                        | DipSwitch.CheckPause | DipSwitch.MasterTick | DipSwitch.Cursors
                                        | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
            GameState.OUT_OF_BOUNDS   => DipSwitch.Players | DipSwitch.Physics | DipSwitch.Camera | DipSwitch.HUD
                                        | DipSwitch.CheckPause | DipSwitch.MasterTick | DipSwitch.Cursors
                                        | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
            GameState.READY           => DipSwitch.MasterTick | DipSwitch.Cursors
                                        | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
            GameState.KICKOFF         => DipSwitch.Players | DipSwitch.Physics | DipSwitch.Camera | DipSwitch.HUD
                                        | DipSwitch.MasterTick | DipSwitch.Cursors | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
            GameState.FINAL_WHISTLE   => DipSwitch.Players | DipSwitch.Physics | DipSwitch.Camera | DipSwitch.HUD
                                        | DipSwitch.MasterTick | DipSwitch.Cursors | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
            GameState.RESULTS         => DipSwitch.Cinematic,
            GameState.SUPER_FURY      => DipSwitch.Camera | DipSwitch.HUD | DipSwitch.MasterTick,
            _                        => DipSwitch.MasterTick | DipSwitch.Cursors | DipSwitch.RenderHUD | DipSwitch.RenderPlayers,
        };

        // Dip switches are already set for the new state at this point, but m_state still holds
        // the previous state until the end.
        switch (p_newState){   
            case GameState.PAUSE:
            ingamePauseMenu.gameObject.SetActive(true);
            Time.timeScale = 0.0f;
            s_timeScale = 0.0f;
            break;
            case GameState.OUT_OF_BOUNDS:
            m_deadBall.InitOutOfBounds();
            break;
            case GameState.INIT:
            s_timeScale = 1f; // reset before recorder log
            GameRecorder.OnInitState(this, GameState.INIT);
            // Destroy trajectory predictor so initTrajectoryPredictor() recreates it fresh
            if (m_trajectoryPredictor != null)
            {
                Destroy(m_trajectoryPredictor.gameObject);
                m_trajectoryPredictor = null;
            }
            initTrajectoryPredictor();
            team1.score = 0;
            team2.score = 0;
            team1.power = 0;
            team2.power = 0;
            s_remainingTime = GAME_TIME;
            m_hud.setBigLabel("");
            m_kickoffTeamId = 1;
            ApplyMatchMode();

            // Demo game detection (attract loop)
            if (s_pendingDemoGame)
            {
                m_isDemoGame = true;
                m_attractTimer = ATTRACT_DEMO_FRAMES;
                s_pendingDemoGame = false;
                SKMain.s_sessionMode = SKMain.SessionMode.AttractDemo;
                SFSound.duckBGMVolume(0.0f);
            }
            else
            {
                m_isDemoGame = false;
                m_attractTimer = 0;
                SKMain.s_sessionMode = SKMain.SessionMode.RealGame;
                SFSound.restoreBGMVolume();
            }

            // Seed priority is the static override, then matchSeed, then tick count. Only the last
            // is not reproducible.
            DeterministicRandom.Seed(s_matchSeedOverride != 0 ? s_matchSeedOverride : (matchSeed != 0 ? matchSeed : System.Environment.TickCount));
            // Per-player AI delays are drawn right after seeding so they are deterministic for a
            // given seed.
            if (Team.allPlayers != null) {
                foreach (var player in Team.allPlayers) {
                    if (player != null) player.m_aiRandomTimer = DeterministicRandom.Range(0.2f, 0.8f);
                }
            }
            break;

            case GameState.READY:
            GameRecorder.OnInitState(this, GameState.READY);
            break;

            case GameState.KICKOFF:
            // Set camera blend
            m_camera.SetBlendStyle(CinemachineBlendDefinition.Style.Cut);
            m_camera.DeactivateZoom();

            // Reset positions to formation
            foreach (SoccerPlayer p in Team.allPlayers)
            {
                p.forceToInitialPosition();
                p.initState(SoccerPlayer.PlayerState.WAITING);
                // Player hp is reset to 2 at every kickoff.
                p.m_hp = 2;
            }

            SoccerPlayer kickingPlayer = this.getTeamByInteger(m_kickoffTeamId).getKickoffPlayer();
            kickingPlayer.m_position = Vector3.zero;
            kickingPlayer.transform.position = Vector3.zero;

            // Point the kicking player towards a teammate
            SoccerPlayer teammate = (this.getTeamByInteger(m_kickoffTeamId).players)[1];
            kickingPlayer.lookAt(teammate.m_position);

            setBallOwner(kickingPlayer);
            foreach (var p in Team.allPlayers) {
                // Gives the kicker 2.5 s to take the kickoff before anyone else can grab the ball.
                if (p != kickingPlayer) p.m_ballGrabCooldown = 2.5f;
            }
            // Ball sits 0.8 m ahead of the kicker and 0.2 m up. KICKOFF updates reuse the same
            // offset.
            setBallPosition(kickingPlayer.m_position + kickingPlayer.forward*0.8f + Vector3.up*0.2f);

            m_lastBallPosition = getBallPosition();
            foreach (SoccerPlayer p in Team.allPlayers)
            {
                p.lookAtTheBall();
            }

            m_camera.DisableTracking();
            m_camera.ForceToOrigin();

            // Curtains and the whistle are skipped only for a straight-to-game start at 0–0. Later
            // kickoffs after goals still fade.
            bool skipCurtains = SKMain.s_straightToGame && team1.score == 0 && team2.score == 0;
            if (skipCurtains) {
                Curtain.Instance.instantHide();
            } else {
                Curtain.Instance.fadeOut(OUT_OF_BOUNDS_DURATION);
            }

            // Duck BGM while ref whistle plays
            SFSound.duckBGMVolume(0.3f);

            m_hud.setBigLabel("");
            if (!skipCurtains)
                SFSound.play(SFX.KickOff);
            break;

            case GameState.INGAME:
            m_camera.SetBlendStyle(CinemachineBlendDefinition.Style.EaseOut);
            m_hud.setBigLabel("");
            SFSound.restoreBGMVolume();
            activatePlayers();
            m_camera.EnableTracking();

            // Check for pending snapshot load
            string pendingSlot = PlayerPrefs.GetString("SaveState_PendingLoad", "");
            if (!string.IsNullOrEmpty(pendingSlot))
            {
                PlayerPrefs.DeleteKey("SaveState_PendingLoad");
                var snapshot = SaveStateManager.Load(pendingSlot);
                if (snapshot != null)
                {
                    // The snapshot's state and timers stand.
                    if (GameSnapshot.Apply(this, snapshot)) return;
                }
            }

            break;
            
            case GameState.GOAL_CLEARANCE:
            m_deadBall.InitGoalClearance();
            break;
            
            case GameState.THROW_IN:
            m_deadBall.InitThrowIn();
            break;

            case GameState.CORNER_KICK:
            m_deadBall.InitCornerKick();
            break;

            case GameState.GOAL_KICK:
            m_deadBall.InitGoalKick();
            break;

            case GameState.GOAL:
            // Duck BGM for goal ref whistle
            SFSound.duckBGMVolume(0.01f);

            // "Goal2" means the ball entered team 2's goal, so team 1 scores.
            if (m_ballEventName == "Goal2")
            {
                team1.score++;
                m_kickoffTeamId = 2; // Conceding team kicks off
            }
            else if (m_ballEventName == "Goal1")
            {
                team2.score++;
                m_kickoffTeamId = 1; // Conceding team kicks off
            }

            // GOOOAAAALLLL SOUND
            SFSound.play(SFX.GoalImpactSound);

            m_camera.ActivateZoom();
            m_camera.TriggerImpulse();
            break;

            case GameState.SUPER_FURY:
            SFSound.duckBGMVolume(0.5f);
            SFSound.play(SFX.DragonMorph);
            m_superShotHero.setAuraActivation(true);
            m_superShotHero.m_genericAction = m_superShotHero.buildSuperFuryChargeAction();
            m_superShotHero.initState(SoccerPlayer.PlayerState.GENERIC_ACTION);
            m_camera.superFury.Activate(m_superShotHero.transform);
            // Both hero and keeper are visible above the dip switch-driven hide.
            m_renderExemptPlayers.Clear();
            m_renderExemptPlayers.Add(m_superShotHero);
            // The opposing keeper stays visible during the cinematic alongside the hero.
            m_renderExemptPlayers.Add(m_superShotHero.team.opposite.getGoalKeeper());
            break;

            case GameState.END_GAME:
            // Skipped while the recorder is seeking, so scrubbing past the end does not finish the
            // match.
            if (!GameRecorder.IsSeeking)
            {
                GameRecorder.OnMatchEnd(this);
                gameEnded = true;
                Time.timeScale = 1f;
                s_timeScale = 1f;
            }
            break;

            case GameState.PRACTICE_SHOOT:
            // Reset slow motion
            disableSlowMotion();

            // Position the shooters in a spread line on the right side
            // P1 far, center; P2-P3 behind at diagonal -18/+18, P4-P5 middle lane -8/+8
            float goalX = PITCH_SIZE.x / 2f;
            Vector3[] spawnPositions = new Vector3[]
            {
                new Vector3(goalX - 20f, 0, 0),     // P1 far, center
                new Vector3(goalX - 15f, 0, -18f),  // P2 behind, diagonal left
                new Vector3(goalX - 15f, 0, 18f),   // P3 behind, diagonal right
                new Vector3(goalX - 8f, 0, -8f),    // P4 middle lane, left
                new Vector3(goalX - 8f, 0, 8f),     // P5 middle lane, right
            };
            int spawnIdx = 0;

            // Collect shootable players and move them to spawn positions
            List<SoccerPlayer> shootPlayers = new List<SoccerPlayer>();
            foreach (SoccerPlayer p in team1.players)
            {
                if (!p.m_isGoalKeeper)
                {
                    if (spawnIdx < spawnPositions.Length)
                    {
                        // Only the first five outfield players get a spawn spot. The rest are
                        // parked at x = -30.
                        p.m_position = spawnPositions[spawnIdx];
                        p.transform.position = p.m_position;
                        p.lookAt(new Vector3(goalX, 0, 0));
                        p.initState(SoccerPlayer.PlayerState.MOVE);
                        shootPlayers.Add(p);
                        spawnIdx++;
                    }
                    else
                    {
                        // Extra players go off-screen
                        p.m_position = new Vector3(-30f, 0f, p.m_position.z);
                        p.transform.position = p.m_position;
                        p.initState(SoccerPlayer.PlayerState.WAITING);
                    }
                }
            }
            // Move opponent outfield players off-screen (goalkeeper stays)
            foreach (SoccerPlayer p in team2.players)
            {
                if (!p.m_isGoalKeeper)
                {
                    p.m_position = new Vector3(-30f, 0f, p.m_position.z);
                    p.transform.position = p.m_position;
                    p.initState(SoccerPlayer.PlayerState.WAITING);
                }
            }

            // Read held up/down directions of player 1
            PlayerController practiceController = SFInput.getPlayerControllerByIndex(0);
            bool upHeld = practiceController.hasInputHeld(PlayerController.Mask.Up);
            bool downHeld = practiceController.hasInputHeld(PlayerController.Mask.Down);
            
            // Pick start player based on held up/down
            shootPlayers.Sort((a, b) => a.m_position.z.CompareTo(b.m_position.z));
            SoccerPlayer startPlayer;
            if (downHeld && !upHeld)
                startPlayer = shootPlayers[0];                      // down = bottom
            else if (upHeld && !downHeld)
                startPlayer = shootPlayers[shootPlayers.Count - 1]; // up = top
            else
            {
                // No up/down: default to the player closest to the center line
                startPlayer = shootPlayers[0];
                float closestToZero = Mathf.Abs(startPlayer.m_position.z);
                foreach (SoccerPlayer p in shootPlayers)
                {
                    float absZ = Mathf.Abs(p.m_position.z);
                    if (absZ < closestToZero)
                    {
                        closestToZero = absZ;
                        startPlayer = p;
                    }
                }
            }
            
            setBallOwner(startPlayer);
            setBallPosition(startPlayer.m_position);
            m_lastBallPosition = startPlayer.m_position;
            break;

            // No specific enter state for these yet. No methods needed when entering this state
            case GameState.LOADING:
            break;

            case GameState.FINAL_WHISTLE:
            break;

            case GameState.RESULTS:
            break;

            case GameState.TEST_PALETTE:
            break;
        }
        // Assigned last, so nested initState calls made above are overwritten by this state.
        m_state = p_newState;
        m_stateTimer = 0;
        m_stateTimerUnscaled = 0;
    }

    // True if all players in the game are in the waiting state
    public bool playersAreAllWaiting(){
        // Scans every player without stopping early. One non-waiting player makes the result
        // false.
        bool ret = true;
        foreach (var p in Team.allPlayers)
        {
            if (p.m_state != SoccerPlayer.PlayerState.WAITING)
            {
                ret = false;
            }
        }
        return ret;
    }

    // The actions that happen on every frame
    public void handleUpdates(){

        switch (m_state)
        {
            case GameState.PAUSE:
            // Nothing to do
            Time.timeScale = 0.0f;
            s_timeScale = 0.0f;
            break;

            case GameState.KICKOFF:
            
            // Update label
            if (m_stateTimer > 1.2f){
                m_hud.setBigLabel("KICK OFF");
            }
            
            // Keep ball on ball owner for first bit of the phase
            if (m_ballOwner != null)
            {
                // Keeps the ball pinned in front of the owner until the kick.
                forceBallPosition(m_ballOwner, m_ballOwner.m_position + m_ballOwner.forward*0.8f + Vector3.up*0.2f);
            }
            break;

            case GameState.INGAME:
            // --- Cross-team body-body wobble (see BallCollisionSystem) ---
            m_ballCollisionSystem.UpdateWobbleAndSeparation();
            updateFreeze();
            break;
            
            case GameState.PRACTICE_SHOOT:
            updateFreeze();

            if (SFInput.getPlayerControllerByIndex(0).hasInput(PlayerController.Mask.Select))
            {
                // Select restarts the practice layout and skips the rest of this frame.
                initState(GameState.PRACTICE_SHOOT);
                break;
            }

            m_ballCollisionSystem.UpdateWobbleAndSeparation();

            // Dead-ball result (goal / out) of the practice shot
            if (m_deadBall.lastEvent != DeadBall.BoundaryEvent.None)
            {
                bool isGoal = m_deadBall.lastEvent == DeadBall.BoundaryEvent.Goal;
                m_practiceEventLabel = isGoal ? "GOAL" : "NO GOAL";
                m_practiceEventScored = isGoal;

                if (GoalDetectionTest.IsRunning())
                {
                    // Auto-test mode - reset the ball and report the event
                    setBallPosition(Vector3.zero);
                    m_lastBallPosition = Vector3.zero;
                    setBallOwner(null);

                    GoalDetectionTest.OnEventDetected(m_deadBall.lastEvent);
                }
            }
            break;

            case GameState.THROW_IN:
            m_deadBall.UpdateThrowIn();
            break;

            case GameState.GOAL_KICK:
            m_deadBall.UpdateGoalKick();
            break;

            case GameState.CORNER_KICK:
            m_deadBall.UpdateCornerKick();
            break;

            case GameState.SUPER_FURY:
            // At 2/3 of the activation anim: start next camera shot
            if (!subStates[1] && !subStates[0] && m_superShotHero.m_animTotalFrames > 1
                && m_superShotHero.m_animFrameCounter >= (m_superShotHero.m_animTotalFrames * 2 / 3))
            {
                subStates[1] = true;
                m_camera.superFury.NextShot();
            }

            // Advance to super shot when activation_fury anim finishes
            if (!subStates[0] && m_superShotHero.animFinished("activation_fury"))
            {
                subStates[0] = true;
                m_superShotHero.m_genericAction = m_superShotHero.buildSuperShotAction();
                m_superShotHero.initState(SoccerPlayer.PlayerState.GENERIC_ACTION);
            }

            // Keep ball at feet until the shot
            if (!m_superShotHero.m_ballShot)
            {
                m_superShotHero.forceBallAtFeet();
            }

            // Manual tick of the hero
            m_superShotHero.Tick();
            break;

            case GameState.GOAL:
            // Sequence:
            // 0s: Goal scored. Ball enters net. Sound played.
            // 0-1s: Slow motion (0.25x).
            // 1s: Text "GOAL" appears for 1.5 seconds, scorer runs.
            // 3.5s: (GOAL_DURATION_BEFORE_CURTAIN) Curtain starts falling.
            {
                float slowMoDuration = 1.0f;
                float textDuration = 1.5f;
                float curtainStartTime = GOAL_DURATION_BEFORE_CURTAIN;
                
                // Get the goal scorer
                SoccerPlayer goalScorer = Instance.m_lastOwner;
                
                // Phase 1: 0-1s - Slow Motion
                if (m_stateTimerUnscaled >= 0 && m_stateTimerUnscaled < slowMoDuration)
                {
                    enableSlowMotion(0.25f);
                }

                // Phase 2: 1s - Show "GOAL"
                if (!subStates[0] && m_stateTimerUnscaled > slowMoDuration)
                {
                    subStates[0] = true;
                    disableSlowMotion();
                    SFSound.play(SFX.Goal);
                    m_hud.setBigLabel("GOAL");

                    // Send the scorer towards the bottom side line center
                    if (goalScorer != null)
                    {
                        goalScorer.m_targetPosition = new Vector3(0, 0, -(Game.PITCH_SIZE.y / 2f));
                        goalScorer.initState(SoccerPlayer.PlayerState.MOVE_TO_TARGET);
                    }
                }

                // Phase 3: 2.5s - Hide "GOAL" text
                if (!subStates[1] && m_stateTimerUnscaled > (slowMoDuration + textDuration))
                {
                    subStates[1] = true;
                    m_hud.setBigLabel("");
                }

                // Phase 4: 3.5s - Curtain falls
                bool timeToCurtain = m_stateTimerUnscaled >= curtainStartTime;
                if (!subStates[2] && timeToCurtain)
                {
                    subStates[2] = true;
                    int targetScore = Game.s_goalsToWin;
                    // Uses equality rather than >=, so a score that passes s_goalsToWin would not
                    // end the match here.
                    if (team1.score == targetScore || team2.score == targetScore)
                    {
                        initState(GameState.RESULTS);
                        // The break leaves the GOAL block, so camera tracking is skipped on that
                        // frame.
                        break;
                    }
                    else
                    {
                        Curtain.Instance.fadeIn(OUT_OF_BOUNDS_DURATION);
                    }
                }
                
                // Camera tracks the scorer after the slow motion
                if (m_stateTimerUnscaled >= slowMoDuration && goalScorer != null)
                {
                    m_camera.SetTrackerPosition(goalScorer.transform.position);
                }
            }
            break;

            case GameState.FINAL_WHISTLE:
            {
                // Text "GAME SET" appears after 0.5 seconds.
                if (m_stateTimer > 0.5f)
                {
                    m_hud.setBigLabel("GAME SET");
                }
                else
                {
                    m_hud.setBigLabel("");
                }
            }
            break;

            case GameState.RESULTS:
            {
                // Updated every frame after 0.5 s. The label is rebuilt each time.
                if (m_stateTimer > 0.5f)
                {
                    // Update HUD
                    string resultLabel = buildResultsLabel();
                    m_hud.setBigLabel(resultLabel);
                }
            }
            break;

            case GameState.TEST_PALETTE:
            {
                // Show every playable team's home and away palettes side by side
                UnityEngine.Vector3 spawn = UnityEngine.Vector3.zero;
                int idx = 0;
                int pairIdx = 0;
                // Two players are consumed per playable team, so Team.allPlayers must hold at
                // least twice that count.
                foreach (var ts in SKMain.Instance.playableTeams) {
                    SoccerPlayer h = Team.allPlayers[idx++];
                    SoccerPlayer a = Team.allPlayers[idx++];
                    h.m_position = spawn;
                    h.transform.position = spawn;
                    a.m_position = spawn + new UnityEngine.Vector3(0f, 0f, -8f);
                    a.transform.position = a.m_position;
                    h.applyColorsFromTeamSO(ts, false);
                    a.applyColorsFromTeamSO(ts, true);
                    string skinCode = "t" + pairIdx.ToString() + "_p0";
                    h.applySkinning(skinCode);
                    a.applySkinning(skinCode);
                    spawn += new UnityEngine.Vector3(1.8f, 0f, 0f);
                    SoccerPlayer.PlayerState gkIdle = SoccerPlayer.PlayerState.GK_IDLE_BALL;
                    if (h.m_state != gkIdle) h.initState(gkIdle);
                    if (a.m_state != gkIdle) a.initState(gkIdle);
                    h.lookAt(new UnityEngine.Vector3(0f, 0f, -100f));
                    a.lookAt(new UnityEngine.Vector3(0f, 0f, -100f));
                    pairIdx++;
                }
                break;
            }
        }
    }

    public void handleTransitions(){

        switch (m_state){

            case GameState.PAUSE:
            // The 0.2 s delay stops the same Start press that paused the game from resuming it.
            if (m_stateTimerUnscaled > 0.2f &&
                (SFInput.arcade1P(PlayerController.Mask.Start) || SFInput.arcade2P(PlayerController.Mask.Start)))
            {
                resumeFromPause();
                // The frame that paused skipped the state's transitions; the recording plays it and
                // this frame as one, so they run here.
                handleTransitions();
            }
            break;

            case GameState.INIT:
            // Leaves INIT after the first tick, once the timer passes 0.01 s.
            if (m_stateTimer > 0.01f)
            {
                initState(GameState.READY);
            }
            break;

            case GameState.READY:
            
            // If straight to game, skip KICKOFF so no second KickOff sound
            if (SKMain.s_straightToGame) {
                // Runs the KICKOFF setup but immediately moves to INGAME in the same frame.
                initState(GameState.KICKOFF);
                initState(GameState.INGAME);
                SoccerDebug.Run();
            } else {
                initState(GameState.KICKOFF);
            }
            break;

            case GameState.KICKOFF:
            // Wait for a moment and start playing
            SKMain.GameType mode = SKMain.Instance.GetGameType();

            // Practice mode skips match ball, go straight to shooting
            if (mode == SKMain.GameType.PRACTICE_MODE)
            {
                initState(GameState.INGAME);
            }
            else if (m_stateTimer > 1.8f)
            {
                // Take kickoff
                SoccerPlayer firstPlayer = this.getTeamByInteger(m_kickoffTeamId).getKickoffPlayer();
                // The kickoff passes backwards, opposite to team.forward.
                firstPlayer.passBall(-firstPlayer.team.forward, 0.3f);
                initState(GameState.INGAME);
            }

            break;

            case GameState.INGAME:
            SKMain.GameType mode2 = SKMain.Instance.GetGameType();

            // Practice mode transitions to practice shooting
            if (mode2 == SKMain.GameType.PRACTICE_MODE)
            {
                initState(GameState.PRACTICE_SHOOT);
            }
            else
            {
                // React to the last boundary event
                if (m_deadBall.lastEvent == DeadBall.BoundaryEvent.Goal)
                {
                    if (s_disableGoals)
                    {
                        // With goals disabled the ball is reset to the centre and given to team
                        // 1's nearest player instead.
                        setBallPosition(Vector3.up * 0.1f);
                        getBall().m_velocity = Vector3.zero;
                        m_deadBall.lastEvent = DeadBall.BoundaryEvent.None;
                        SoccerPlayer closest = team1.getClosestPlayerFrom(Vector3.zero);
                        if (closest != null) setBallOwner(closest);
                    }
                    else
                    {
                        initState(GameState.GOAL);
                    }
                    break;
                }
                else if (m_deadBall.lastEvent == DeadBall.BoundaryEvent.ThrowIn)
                {
                    outOfBoundsState = GameState.THROW_IN;
                    initState(GameState.OUT_OF_BOUNDS);
                    break;
                }
                else if (m_deadBall.lastEvent == DeadBall.BoundaryEvent.GoalKick)
                {
                    // The ternary binds to the whole && condition. A null m_lastToTouch reaches
                    // the else branch and dereferences it.
                    bool isT1Team = m_lastToTouch != null && m_ballEventName.Contains("1")
                        ? m_lastToTouch.m_teamId == 1
                        : m_lastToTouch.m_teamId == 2;

                    // A true value gives a corner, otherwise a goal kick.
                    outOfBoundsState = isT1Team ? GameState.CORNER_KICK : GameState.GOAL_KICK;
                    initState(GameState.OUT_OF_BOUNDS);
                    break;
                }
                else
                {
                    // Check if the ball owner is a goalkeeper playing a catch
                    SoccerPlayer currentBallOwner = getBallOwner();
                    if (currentBallOwner!=null && currentBallOwner.m_isGoalKeeper && currentBallOwner.isPlayingCatchAnim())
                    {
                        initState(GameState.GOAL_CLEARANCE);
                        break;
                    }
                    // --- Countdown timer ---
                    s_remainingTime -= DT;
                    if (s_remainingTime <= 0)
                    {
                        s_remainingTime = 0;
                        initState(GameState.FINAL_WHISTLE);
                    }
                }
            }
            break;

            case GameState.THROW_IN:
            m_deadBall.TransitionThrowIn();
            break;
            
             case GameState.GOAL_KICK:
            m_deadBall.TransitionGoalKick();
            break;

            case GameState.CORNER_KICK:
            m_deadBall.TransitionCornerKick();
            break;

            case GameState.SUPER_FURY:
            if (m_superShotHero.m_ballShot)
            {
                // A short freeze marks the moment the super shot leaves the foot.
                enableFreeze(0.15f);
                endSuperFury();
            }
            break;

            case GameState.GOAL:
            // Leaves 0.6 s after the curtain starts at 3.5 s, matching GOAL_CURTAIN_DURATION. This
            // timing is not enforced in code.
            if (m_stateTimerUnscaled > 4.1f){
                m_camera.DeactivateZoom();
                this.initState(GameState.KICKOFF);
            }
            break;

            case GameState.FINAL_WHISTLE:
            // Wait for a moment and start results
            if (m_stateTimer > 2.0f)
            {
                initState(GameState.RESULTS);
            }
            break;

            case GameState.RESULTS:
            {
                // Wait for a moment and end game
                if (m_stateTimer > 3.0f)
                {
                    // Cup mode: check win/loss for post-match flow
                    if (SKMain.s_cupActive) {
                        // A draw counts as a loss in the cup.
                        if (team1.score > team2.score) {
                            // Player won — track cup progress
                            int cupOpIdx = SKMain.s_cupCurrentOpponent;
                            // Each opponent is counted only once.
                            if (cupOpIdx >= 0 && !SKMain.s_cupDefeatedTeams.Contains(cupOpIdx)) {
                                SKMain.s_cupDefeatedTeams.Add(cupOpIdx);
                            }
                            // Every playable team except the player's own is an opponent.
                            int totalOpponents = SKMain.Instance.playableTeams.Length - 1;
                            if (SKMain.s_cupDefeatedTeams.Count >= totalOpponents) {
                                SKMain.Instance.requestedState = SKMain.State.Congratulations;
                            } else {
                                SKMain.Instance.requestedState = SKMain.State.SelectScreen;
                            }
                        } else {
                            // Player lost or draw — show ContinuePopup
                            SKMain.Instance.requestedState = SKMain.State.ContinuePopup;
                        }
                    } else {
                        SKMain.Instance.requestedState = SKMain.State.Intro;
                    }
                    initState(GameState.END_GAME);
                }
            }
            break;

            case GameState.GOAL_CLEARANCE:
            m_deadBall.TransitionGoalClearance();
            break;
            
            case GameState.OUT_OF_BOUNDS:
            m_deadBall.TransitionOutOfBounds();
            break;
        }
    }

    // Update the state
    public void updateState(){

        // Handle transition between states
        handleTransitions();

        // Handle step updates for the current state
        handleUpdates();

        // Remember ball position
        m_lastBallPosition = getBallPosition();

        // Update timers
        m_stateTimer += DT;
        // Unscaled timer advances a fixed 1/60 per tick regardless of the time scale
        m_stateTimerUnscaled += (1f / 60f);
    }

    // Check for pause menu
    private void checkForPauseMenu()
    {
        // Inputs are ignored while the recorder drives the game.
        if (GameRecorder.IsActive) return;

        // Arcade: per-player start button toggles between controller and CPU
        if (SKMain.s_bios == SKMain.BIOS.Arcade && !m_isDemoGame)
        {
            // On arcade, Start toggles auto control rather than pausing.
            if (SFInput.arcade1P(PlayerController.Mask.Start))
                toggleTeamControlsMode(Team.ID.T1);
            if (SFInput.arcade2P(PlayerController.Mask.Start))
                toggleTeamControlsMode(Team.ID.T2);
        }

        // Console: start=pause
        if (SKMain.s_bios != SKMain.BIOS.Console) return;
        if (m_isDemoGame) return;

        if (SFInput.arcade1P(PlayerController.Mask.Start) || SFInput.arcade2P(PlayerController.Mask.Start)) {
            initState(GameState.PAUSE);
            return;
        }
    }

    /// <summary>Toggle a team's controls mode between Controller and Manual.
    /// If the team has no active controller (CPU or none), do nothing.</summary>
    private static void toggleTeamControlsMode(Team.ID team)
    {
        var pc = SFInput.getFirstPCForTeam(team);
        // CPU teams and teams without a controller are left alone.
        if (pc == null || pc.driver == PlayerController.Driver.CPU || pc.driver == PlayerController.Driver.None) return;

        var targetMode = pc.isAuto ? PlayerController.ControlsMode.Controller : PlayerController.ControlsMode.Manual;
        SFInput.SetTeamControlsMode(team, targetMode);
        SFSound.play(SFX.CursorValidate);
    }

    // Use this for initialization
    void Start()
    {
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("SKScene"));
        // Fixed size of 100. Any state's subState indices must stay below this.
        subStates = new bool[100];
        // Initialisation order matters: the HUD needs the ball and teams, and the teams need the
        // play field.
        initCamera();
        m_playField = PlayField.Create();
        initStadium();
        initDirectionSelector();
        initBall();
        initTeams();
        initHud();
        ingamePauseMenu.Init();
        // Save state key is handled in Tick() MasterTick path (dip switch gated)

        // Create save state UI (singleton destroy/recreate on scene reload)
        if (s_saveStateCanvas != null) Destroy(s_saveStateCanvas);
        var canvasGo = new GameObject("SaveStateCanvas");
        s_saveStateCanvas = canvasGo;
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 999;
        canvasGo.AddComponent<CanvasScaler>();
        canvasGo.AddComponent<GraphicRaycaster>();
        m_saveStateUI = canvasGo.AddComponent<SaveStateUI>();

        // Init the game state
        m_state = GameState.Unset;
        initState(GameState.INIT);

        // Stop stadium music if it's playing
        SFSound.stopBGM();
    }

    public void initCamera(){
        m_camera = new SoccerCamera(this, m_mainCamera, m_virtualCamera, m_virtualZoomCamera, cameraTracker);
        m_camera.Init();
    }

    // Setup HUD Status
    private static GameObject s_hudInstance = null;
    private static GameObject s_saveStateCanvas = null;

    /// <summary>
    /// The HUD is a static singleton that is destroyed and rebuilt every Start.
    /// </summary>
    public void initHud(){
        // Destroy previous HUD instance (singleton)
        if (s_hudInstance != null) Destroy(s_hudInstance);

        // Instantiate the HUD prefab
        GameObject hudObj = Instantiate(Assets.GetPrefab("HUD"));
        s_hudInstance = hudObj;

        TeamSO teamSO1 = team1.scriptableObject;
        TeamSO teamSO2 = team2.scriptableObject;

        Material teamPalette1 = SelectScreen.getSelectedTeamPalette(Team.ID.T1);
        Material teamPalette2 = SelectScreen.getSelectedTeamPalette(Team.ID.T2);

        // Get IHUD interface and configure cards
        m_hud = hudObj.GetComponent<IHUD>();

        // HUD prefab renders as a screen space overlay
        var hudCanvas = hudObj.GetComponent<Canvas>();
        hudCanvas.renderMode = RenderMode.ScreenSpaceOverlay;

        m_hud.setCard(IHUD.Player.ONE, teamSO1, teamPalette1);
        m_hud.setCard(IHUD.Player.TWO, teamSO2, teamPalette2);

        // Configure radar
        m_hud.setPlayersForRadar(Team.allPlayers, PITCH_SIZE.x, PITCH_SIZE.y);
        m_hud.setBallForRadar(m_gameBall.gameObject);
    }

    public void initStadium()
    {
        // Cup: stadium rotates based on defeated teams (last entry is Practice, skip it)
        string stadiumName = SKMain.s_stadiumName ?? "Training Field"; // fallback
        if (SKMain.s_cupActive && STADIUM_NAMES != null && STADIUM_NAMES.Length > 1) {
            int playableCount = STADIUM_NAMES.Length;
            // Skip "Practice" at end
            if (STADIUM_NAMES[playableCount - 1] == "Practice") playableCount--;
            if (playableCount > 0) {
                // The stadium rotates with the number of cup wins. For example, 5 wins across 3
                // stadiums gives index 2.
                int stadiumIdx = SKMain.s_cupDefeatedTeams.Count % playableCount;
                stadiumName = STADIUM_NAMES[stadiumIdx];
            }
        }

        // Store actual stadium for refresh (Practice → PlayField handles it)
        m_currentStadiumName = stadiumName;

        // The inspector leaves an empty string in an unset override.
        string toLoad = string.IsNullOrEmpty(m_stadiumOverride) ? m_currentStadiumName : m_stadiumOverride;
        loadStadium(toLoad);
    }

    /// <summary>
    /// Apply the DEBUG → Stadium override. Pass null or "Off" to revert to the current stadium.
    /// </summary>
    public void applyStadiumOverride(string value)
    {
        m_stadiumOverride = string.IsNullOrEmpty(value) || value == "Off" ? null : value;
        string target = m_stadiumOverride ?? m_currentStadiumName;
        // Avoids reloading the stadium that is already showing.
        if (target == m_loadedStadiumName) return; // no change
        loadStadium(target);
    }

    /// <summary>
    /// Load a stadium by name. Pass "Practice" to revert to PlayField.
    /// </summary>
    public void loadStadium(string stadiumName)
    {
        if (string.IsNullOrEmpty(stadiumName)) return;

        // Release previous instance
        ReleaseStadium();
        m_loadedStadiumName = stadiumName;

        bool isPractice = stadiumName == "Practice";

        // Practice: revert to PlayField
        m_playField.SetPracticeMode(isPractice);

        if (isPractice) return;

        // Load addressable
        LoadStadiumAddressable(stadiumName);
    }

    public void setGoalkeepersActive(bool active)
    {
        // Parks keepers at z = -100, well off the pitch, while inactive.
        Vector3 waitPos = new Vector3(0, 0, -100);
        SoccerPlayer gk1 = team1.getGoalKeeper();
        SoccerPlayer gk2 = team2.getGoalKeeper();
        if (active)
        {
            gk1.moveToInitialPosition();
            gk2.moveToInitialPosition();
            gk1.initState(SoccerPlayer.PlayerState.GK_MOVE);
            gk2.initState(SoccerPlayer.PlayerState.GK_MOVE);
        }
        else
        {
            gk1.m_position = waitPos;
            gk1.transform.position = waitPos;
            gk2.m_position = waitPos;
            gk2.transform.position = waitPos;
            gk1.initState(SoccerPlayer.PlayerState.WAITING);
            gk2.initState(SoccerPlayer.PlayerState.WAITING);
        }
    }

    // ================================================================
    // ADDRESSABLE LOADING
    // ================================================================

    private void LoadStadiumAddressable(string address)
    {
        if (m_stadiumContainer == null)
        {
            m_stadiumContainer = new GameObject("Stadium");
        }

        // The handle is static and is overwritten on each load.
        m_stadiumHandle = Addressables.InstantiateAsync(address, m_stadiumContainer.transform, false, true);
        m_stadiumHandle.Completed += (handle) => {
            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                // A load that a later load or ReleaseStadium overtook in flight is released here.
                if (!handle.Equals(m_stadiumHandle)) Addressables.ReleaseInstance(handle.Result);
                else m_stadiumInstance = handle.Result;
            }
            else
            {
                Debug.LogWarning($"Failed to load stadium: {address}");
            }
        };
    }

    private void ReleaseStadium()
    {
        if (m_stadiumInstance != null)
        {
            Addressables.ReleaseInstance(m_stadiumInstance);
            m_stadiumInstance = null;
        }
        m_stadiumHandle = default;
    }

    // The ball object
    public void initBall(){

        // Destroy previous ball instances before re-creating
        if (s_prevBalls != null) {
            foreach (var prev in s_prevBalls) {
                if (prev != null) Destroy(prev.gameObject);
            }
        }
        balls = new Ball[1];
        s_prevBalls = balls;

        Ball ball_prefab = Assets.Get<Ball>("Ball");

        // Create the balls
        for (int i = 0; i < balls.Length; i++)
        {
            // Each ball is stacked 1.1 m above the previous one. With a single ball this is the
            // origin.
            balls[i] = Instantiate(ball_prefab, new Vector3(0, 1.1f * i, 0), Quaternion.identity);
            balls[i].m_game = this;
            balls[i].Init();

            Shadow aShadow = Shadow.AddShadow(shadowPrefab, balls[i].transform, new Vector3(0, 0, 0), new Vector3(1, 1, 0));
            balls[i].m_shadow = aShadow;
        }

        // By default the first ball is the match ball
        m_gameBall = balls[0];
    }

    // Trajectory Prediction
    public void initTrajectoryPredictor(){
        GameObject predictorGO = new GameObject("TrajectoryPredictor");
        m_trajectoryPredictor = predictorGO.AddComponent<TrajectoryPredictor>();
        m_trajectoryPredictor.Init(m_gameBall);
    }

    public void initDirectionSelector() {
        DirectionSelector ds_prefab = Assets.Get<DirectionSelector>("Direction Selector");
        // Spawned far off-pitch at x = 1000 until it is used.
        directionSelector = Instantiate(ds_prefab, new Vector3(1000, 0, 0), Quaternion.identity);
    }

    //Initial teams (store 3D model instances)
    public void initTeams(){
        if (Team.allPlayers != null) {
            foreach (SoccerPlayer p in Team.allPlayers) {
                if (p != null) Destroy(p.gameObject);
            }
        }

        // Destroy players container children (old 3D models in scene)
        var playersContainer = UnityEngine.GameObject.Find("Players")?.transform;
        if (playersContainer != null) {
            foreach (Transform child in playersContainer) {
                // Iterates backwards over the children being destroyed.
                for (int c = child.childCount - 1; c >= 0; c--)
                    Destroy(child.GetChild(c).gameObject);
            }
        }

        // Unload assets released by the destroyed players. Deferred one frame
        // so the destroyed objects have actually gone.
        StartCoroutine(UnloadStaleAssetsNextFrame());

        Team.allPlayers = new List<SoccerPlayer>();

        team1 = new Team(SelectScreen.getSelectedTeamIndex(Team.ID.T1), UnityEngine.Vector3.right, this, Team.ID.T1);
        team2 = new Team(SelectScreen.getSelectedTeamIndex(Team.ID.T2), UnityEngine.Vector3.left, this, Team.ID.T2);
        team1.opposite = team2;
        team2.opposite = team1;

        // Apply skinning to all players
        applySkinningToPlayers();

        // Apply team colors from TeamSO
        applyColorsToPlayers();

        applyFuryFX();

    }

    private System.Collections.IEnumerator UnloadStaleAssetsNextFrame() {
        yield return null;
        Resources.UnloadUnusedAssets();
    }

    public void removeUnusedPlayersElements()
    {
        foreach (var p in Team.allPlayers)
        {
            p.removeUnusedElements();
        }
    }

    public void applyFuryFX()
    {
        foreach (var p in Team.allPlayers)
        {
            p.setFxMaterial(p.team.scriptableObject.elementSO.playerAuraMaterialLayer1);
            p.setFxMaterial2(p.team.scriptableObject.elementSO.playerAuraMaterialLayer2);
            p.setFxMaterial3(p.team.scriptableObject.elementSO.playerAuraMaterialLayer3);
            p.setFxVisualEffect(p.team.scriptableObject.elementSO.playerAuraVFXAsset);
            p.setAuraActivation(false);
        }
    }

    public void applySkinningToPlayers()
    {
        // Apply the selected skinning to all players in the match
        foreach (var p in Team.allPlayers)
        {
            p.applySkinning("");
        }
    }

    public void applyColorsToPlayers()
    {
        // Apply team colors from TeamSO to all players
        int playerIndex = 0;
        foreach (var p in Team.allPlayers)
        {
            bool isTeam2 = (p.team.teamID == Team.ID.T2);
            // Same-team matches render team 2 with mirror colours.
            bool isMirror = isTeam2 && (team1.scriptableObject.teamName == team2.scriptableObject.teamName);
            p.applyColorsFromTeamSO(null, isMirror);
            playerIndex++;
        }
    }

    // --- META BASE ---
    public static int MAX_POWER = 300;
    public static int METER_LEVEL = 100;
    public static int DASH_COST = 50;
    public static float DASH_DURATION = 3.5f;
    public static float DASH_SPEED_MULT = 1.3f;
    public static float SUPER_SHOT_RANGE = 30f;
    public static float AUTO_SHOOT_RANGE = 25f;
    public static float AUTO_SHOOT_FACING = 60f;
    public static float GK_MAX_OFFCENTER = 1.3f;
    public const int SUPER_FURY_LEVELS = 3;
    /// <summary>
    /// 3 levels of 100 gives a cost of 300, equal to MAX_POWER.
    /// </summary>
    public static int SUPER_FURY_COST => SUPER_FURY_LEVELS * METER_LEVEL;

    /// <summary>Parse admin value string to fury power level (1-3) or MAX_POWER for infinite.</summary>
    public static int parseFuryLevel(string val) {
        if (val == "Infinite" || val == "Refill") return MAX_POWER;
        if (val == "Refill 5" || val == "Refill 10" || val == "Refill 20") return 0;
        int lvl;
        if (int.TryParse(val, out lvl)) return lvl * METER_LEVEL;
        return 0;
    }

    public enum MeterCheat { Off, Pin, Refill, Refill5, Refill10, Refill20 }
    public static MeterCheat s_meterCheat1 = MeterCheat.Off;
    public static MeterCheat s_meterCheat2 = MeterCheat.Off;
    private float m_refillTimer1 = 0;
    private float m_refillTimer2 = 0;
    public static float METER_REFILL_DELAY = 3f;
    private int m_lastPower1 = -1;
    private int m_lastPower2 = -1;

    private void updateMeterCheats()
    {
        bool gameplay = m_state == GameState.INGAME || m_state == GameState.PRACTICE_SHOOT;

        updateMeterCheat(team1, s_meterCheat1, ref m_refillTimer1, ref m_lastPower1, gameplay);
        updateMeterCheat(team2, s_meterCheat2, ref m_refillTimer2, ref m_lastPower2, gameplay);
    }

    private void updateMeterCheat(Team team, MeterCheat mode, ref float timer, ref int lastPower, bool gameplay)
    {
        // Turning a cheat off resets lastPower so the delayed refill does not fire later.
        if (team == null || mode == MeterCheat.Off) { lastPower = -1; return; }

        if (mode == MeterCheat.Pin)
        {
            team.power = MAX_POWER;
            lastPower = MAX_POWER;
            return;
        }

        // Refill modes: constant drip at fixed units/sec, only during gameplay
        if (mode == MeterCheat.Refill5 || mode == MeterCheat.Refill10 || mode == MeterCheat.Refill20)
        {
            if (team.power < MAX_POWER && gameplay)
            {
                float unitsPerSec = mode switch { MeterCheat.Refill20 => 20f, MeterCheat.Refill10 => 10f, _ => 5f };
                // Fractional units accumulate across frames. For example, 5/s at 1/60 adds one
                // unit about every 12 frames.
                timer += unitsPerSec * DT;
                if (timer >= 1f)
                {
                    int add = (int)timer;
                    timer -= add;
                    team.power = Mathf.Min(team.power + add, MAX_POWER);
                }
            }
            lastPower = team.power;
            return;
        }

        // Refill after delay (only during INGAME/PRACTICE)
        if (lastPower >= 0 && team.power < lastPower)
            timer = METER_REFILL_DELAY;

        if (team.power < MAX_POWER && gameplay)
        {
            timer -= DT;
            if (timer <= 0)
                team.power = MAX_POWER;
        }

        lastPower = team.power;
    }

    // Camera shortcuts
    // Manually toggle / forced camera priority
    public void shortcutToggleVCamPriorities()
    {
        m_camera.ToggleZoom();
    }

    // Test camera impulse for goals on shortcut key
    public void shortcutTestCameraImpulse(){
        m_camera.TriggerImpulse();
    }

    // Main update
    public void GameUpdate()
    {
        // Skip when being destroyed or when the scene is unloaded
        if (m_destroying) return;
        if (!gameObject.scene.isLoaded) return;

        // Each hook can take over the frame by returning true.
        if (GameRecorder.OnUpdateStart(this)) return;
        if (DeterminismTest.Step(this)) return;
        if (ReplayDeterminismTest.Step(this)) return;

        HeadlessReplay.Tick(this);

        SoccerDebug.BoneLogTick();
        Tick();
    }

    public void Tick(bool force = false)
    {
        // force ticks even when MasterTick is off.
        if (!force && !dipSwitches.HasFlag(DipSwitch.MasterTick)) return;
        GameRecorder.OnFrameTick(m_state);
        framerateToggle = !framerateToggle;
        if (m_sfInput == null) m_sfInput = FindAnyObjectByType<SFInput>();
        if (m_sfInput != null) m_sfInput.ProcessAllInputs(false);

        // High-speed burst: capture consecutive frames for motion verification
        if (s_screenshotBurst > 0) {
            s_screenshotTimer++;
            if (s_screenshotTimer >= s_screenshotInterval) {
                s_screenshotTimer = 0;
                int shotNum = 4 - s_screenshotBurst; // 0,1,2,3
                string path = $"Temp/burst_{shotNum}.png";
                UnityEngine.ScreenCapture.CaptureScreenshot(path);
                Debug.Log($"[Burst] Shot {shotNum} at F{GameRecorder.s_frameCount} → {path}");
                s_screenshotBurst--;
            }
        }

        // Ball position logging
        if (s_ballLogFrames > 0 && s_ballLogCount < s_ballLogFrames)
        {
            var bp = getBallPosition();
            var bv = getBallVelocity();
            int step = s_ballLogCount < 20 ? 1 : 5;
            if (s_ballLogCount % step == 0)
            {
                Debug.Log($"[BallLog] F{s_ballLogCount} pos=({bp.x:F3},{bp.y:F3},{bp.z:F3}) vel=({bv.x:F1},{bv.y:F1},{bv.z:F1}) speed={bv.magnitude:F1}");
            }
            s_ballLogCount++;
            if (s_ballLogCount >= s_ballLogFrames) Debug.Log("[BallLog] Done.");
        }
        if (s_posLogFrames > 0 && s_posLogPlayer != null && s_posLogCount < s_posLogFrames) {
            var p = s_posLogPlayer;
            Vector3 disp = p.transform.position - s_posLogStartPos;
            if (s_posLogCount % 3 == 0 || s_posLogCount == s_posLogFrames - 1) {
                Debug.Log($"[PosLog] F{s_posLogCount} disp=({disp.x:F4},{disp.z:F4}) st={p.m_state} anim={p.m_currentAnimName}");
            }
            s_posLogCount++;
            if (s_posLogCount >= s_posLogFrames) {
                Debug.Log($"[PosLog] DONE finalDisp=({disp.x:F4},{disp.z:F4})");
                System.IO.File.WriteAllText("Temp/pass_log.txt", $"In-game final displacement: ({disp.x:F4},{disp.z:F4})");
                s_posLogFrames = 0;
            }
        }

        // Check for skinning reload
        if (s_shouldReloadSkinning)
        {
            applySkinningToPlayers();
            applyColorsToPlayers();
            s_shouldReloadSkinning = false;
        }

        // Save/Load state shortcut
        if (m_saveStateUI != null && !m_saveStateUI.IsOpen && Input.GetKeyDown(KeyCode.F1))
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                var snapshot = GameSnapshot.Capture(this);
                Time.timeScale = 0f;
                s_timeScale = 0f;
                m_saveStateUI.Open(snapshot, () =>
                {
                    // Only restores time if the save UI was not opened during pause.
                    if (m_state != GameState.PAUSE) { Time.timeScale = 1f; s_timeScale = 1f; }
                });
            }
            else if (m_state != GameState.PAUSE)
            {
                // Plain F1 during gameplay → open pause menu on Load State page
                initState(GameState.PAUSE);
                ingamePauseMenu.switchActivePageTo("Load State");
            }
        }

        // Handle pause with start button (dip switch gated)
        if (dipSwitches.HasFlag(DipSwitch.CheckPause))
        {
            checkForPauseMenu();
        }

        // Demo attract timer
        if (m_isDemoGame && m_state == GameState.INGAME && m_attractTimer > 0)
        {
            m_attractTimer--;
            if (m_attractTimer == 0)
            {
                gameEnded = true;
                SKMain.Instance.requestedState = SKMain.State.Intro;
                SKMain.s_sessionMode = SKMain.SessionMode.Idle;
                SFSound.restoreBGMVolume();
            }
        }

        updateState();

        // Meter cheats (after updateState so power changes stick)
        updateMeterCheats();

        // Update hero aura FX
        if (m_state == GameState.INGAME || m_state == GameState.PRACTICE_SHOOT)
        {
            updateHeroAura(team1);
            updateHeroAura(team2);
        }

        GKShotLog.Tick();

        applyRenderFlags();

        // Re-distribute controllers if a team's connection mode was toggled
        if (SFInput.configChanged())
        {
            team1.reassignAllControllers();
            team2.reassignAllControllers();
            SFInput.clearConfigChanged();
        }

        // --- Gameplay systems (dip switch gated) ---
        DipSwitch ds = dipSwitches;
        SoccerPlayer.s_controlsActive = ds.HasFlag(DipSwitch.Controls);
        if (ds.HasFlag(DipSwitch.Players))
        {
            team1.Update();
            team2.Update();
            foreach (var player in Team.allPlayers)
            {
                if (player == null) continue;
                player.Tick();
            }
        }

        // Skips prediction on frames where the ball position is forced.
        if (ds.HasFlag(DipSwitch.Physics) && m_trajectoryPredictor != null && m_ballForcer == null)
        {
            m_trajectoryPredictor.Tick();
        }

        // Apply forced position if requested
        if (m_ballForcer != null)
        {
            m_gameBall.setNewPosition(m_ballForcePosition);
            if (m_ballForceHasRotation)
            {
                m_gameBall.transform.rotation = m_ballForceRotation;
            }
            m_ballForcer = null;
        }

        if (ds.HasFlag(DipSwitch.Physics))
        {
            // Reset ball element to neutral when it touches ground
            bool isAirborneNow = m_gameBall.m_position.y > 0.135f;
            if (m_gameBall.m_wasAirborne && !isAirborneNow)
            {
                m_gameBall.onElementChange(m_gameBall.neutralElement, null);
            }

            // Downgrade Super Shot to Normal once the ball is slow on the ground
            if (!isAirborneNow && m_ballPowerLevel == Ball.PowerLevel.SHOOT_SUPER &&
                m_gameBall.m_velocity.magnitude < CATCH_UNTIL)
            {
                m_ballPowerLevel = Ball.PowerLevel.NORMAL;
                m_gameBall.powerLevel = Ball.PowerLevel.NORMAL;
            }

            m_gameBall.m_wasAirborne = isAirborneNow;
        }

        // The ball ticks regardless of Physics.
        m_gameBall.Tick();
        if (ds.HasFlag(DipSwitch.Physics))
        {
            Haoh.TickAll();
        }

        if (directionSelector != null)
        {
            directionSelector.Tick();
        }

        if (ds.HasFlag(DipSwitch.Collisions))
        {
            m_ballCollisionSystem.DetectAndProcessCollisions();
        }

        if (ds.HasFlag(DipSwitch.Boundaries))
        {
            m_deadBall.Detect();
        }

        if (ds.HasFlag(DipSwitch.Camera))
        {
            // Cursors are hidden each frame, then redrawn only when Cursors is set.
            Team.hideCursors();
            if (ds.HasFlag(DipSwitch.Cursors))
            {
                team1.LateUpdate();
                team2.LateUpdate();
            }
            m_camera.Update();
        }

        if (ds.HasFlag(DipSwitch.HUD))
        {
            updateHUD();
        }

        GameRecorder.OnUpdateEnd(this);
    }

    // Configure team/controller modes based on Match Type setting
    public void ApplyMatchMode()
    {
        var controllers = SFInput.getPlayerControllers();
        PlayerController t1 = null, t2 = null;
        foreach (var pc in controllers)
        {
            // Only the first controller found for each team is reconfigured.
            if (pc.teamID == Team.ID.T1 && t1 == null) t1 = pc;
            if (pc.teamID == Team.ID.T2 && t2 == null) t2 = pc;
        }

        switch (SKMain.s_matchMode)
        {
            case SKMain.MatchMode.PvCPU:
                if (t1 != null) t1.driver = PlayerController.Driver.Keyboard;
                if (t2 != null) t2.driver = PlayerController.Driver.CPU;
                break;
            case SKMain.MatchMode.PvP:
                if (t1 != null) t1.driver = PlayerController.Driver.Keyboard;
                if (t2 != null) t2.driver = PlayerController.Driver.Keyboard;
                break;
            case SKMain.MatchMode.CPUvCPU:
                if (t1 != null) t1.driver = PlayerController.Driver.CPU;
                if (t2 != null) t2.driver = PlayerController.Driver.CPU;
                break;
        }

        team1.reassignAllControllers();
        team2.reassignAllControllers();
    }

    string buildResultsLabel()
    {
        int score1 = team1.score;
        int score2 = team2.score;

        // Check for draw
        if (score1 == score2) {
            return "DRAW GAME";
        }

        // Determine winner
        Team winningTeam = score1 > score2 ? team1 : team2;

        // Check match type
        var matchMode = SKMain.s_matchMode;
        switch (matchMode)
        {
            case SKMain.MatchMode.PvCPU:
            {
                // Player is the one controlling team1
                bool playerWon = (winningTeam == team1);
                return playerWon ? "YOU WIN" : "YOU LOSE";
            }
        }

        // Other modes: team name + winner (uppercase)
        string teamName = winningTeam.scriptableObject.teamName.ToUpper();
        return teamName + " WINS";
    }

    public void updateHUD()
    {
        // --- Update Timer ---
        int timerPercent = (int)((s_remainingTime * 100) / GAME_TIME);
        m_hud.setTimer(timerPercent);

        // --- Update Center Power Bars ---
        m_hud.setPower(IHUD.Player.ONE, team1.power);
        m_hud.setPower(IHUD.Player.TWO, team2.power);

        // --- Update Life Bars ---
        // Life ratio shrinks with each goal conceded (1.0 = full, 0.0 = empty)
        int targetScore = s_goalsToWin;
        // Life for team 1 goes down as team 2 scores. For example, 1 goal of 3 gives 0.667.
        float lifeLoss1 = (float) (targetScore - team2.score) / (float) targetScore; // Team 1 loses when team 2 scores
        float lifeLoss2 = (float) (targetScore - team1.score) / (float) targetScore; // Team 2 loses when team 1 scores

        m_hud.setLifeRatio(IHUD.Player.ONE, lifeLoss1);
        m_hud.setLifeRatio(IHUD.Player.TWO, lifeLoss2);

    }

    // SLOWMOTION and timescale

    public void enableSlowMotion(float slowMotionTimeScale = 0.25f)
    {
    }

    public void disableSlowMotion()
    {
    }

    internal bool m_slowMotionEnabled = false;

    // freeze frames
    public void enableFreeze(float duration)
    {
        m_freezeDuration = duration;
    }
    public bool freezeEnabled()
    {
        return (m_freezeDuration > 0f);
    }
    public void updateFreeze()
    {
        if (m_slowMotionEnabled == true) return; // don't touch timers while slow motion is active

        // Real time drains the freeze. Timescale 0.05 slows play twentyfold and fixedDeltaTime
        // scales with it.
        m_freezeDuration -= Time.fixedUnscaledDeltaTime;
        if (m_freezeDuration > 0)
        {
            Time.timeScale = 0.05f;
            s_timeScale = 0.05f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }
        else
        {
            m_freezeDuration = 0;
            Time.timeScale = 1f;
            s_timeScale = 1f;
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
        }
    }

    public float m_freezeDuration = 0f;
    /// <summary>Result label of the last practice shot, shown at the bottom right.</summary>
    private string m_practiceEventLabel = null;
    private bool m_practiceEventScored = false;

    void OnGUI()
    {
        if (m_state == GameState.PRACTICE_SHOOT && !string.IsNullOrEmpty(m_practiceEventLabel))
        {
            var style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 28,
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.LowerRight
            };
            style.normal.textColor = m_practiceEventScored ? Color.green : Color.red;
            float y = Screen.height - 130f;
            GUI.Label(new Rect(Screen.width - 260f, y, 250f, 40f), m_practiceEventLabel, style);
        }
    }

    //=================

    public Vector2[] FORMATION = new Vector2[22];

    // Opposite penalty position from own goal position
    public Vector3 getOpponentPenaltyPosition(int m_teamId){
        // Nine metres in front of the opponent's goal, towards the pitch centre.
        return getOwnGoalPosition(m_teamId == 1 ? 2 : 1) + new Vector3(9 * (m_teamId == 1 ? -1 : 1), 0, 0);
    }

    public static void activatePlayers(){
        foreach (SoccerPlayer p in Team.allPlayers)
        {
            // Players in other states keep their current action.
            if (p.m_state == SoccerPlayer.PlayerState.WAITING || p.m_state == SoccerPlayer.PlayerState.MOVE_TO_TARGET){
                p.initState(SoccerPlayer.PlayerState.MOVE);
            }
        }
    }

      // Returns team from team id which was set up when the scene is instantiated
      public Team getTeamByInteger(int teamId){
          // Any id other than 1 returns team2.
          if(teamId == 1){
              return team1;
          }
          return team2;
      }

    void OnDisable() { m_destroying = true; }

    public void OnDestroy()
    {
        m_destroying = true;

        GameRecorder.OnGameDestroy(this, m_isDemoGame);

        Debug.Log("Killing Game");

        // Release addressable stadium instance
        ReleaseStadium();

        // Only clear statics if this is the active instance (not a stale one)
        if (Instance == this)
        {
            team1 = null;
            team2 = null;
            Team.allPlayers = null;

            if (Team.cursors != null)
            {
                foreach (Cursor p in Team.cursors) {
                    if (p != null) Destroy(p.gameObject);
                }
            }
            Team.cursors = null;
        }

        // Clean up trajectory predictor
        if (m_trajectoryPredictor != null)
        {
            Destroy(m_trajectoryPredictor.gameObject);
            m_trajectoryPredictor = null;
        }
    }
}
