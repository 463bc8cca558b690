using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main flow, in scene "MainMenu": each state has a scene, loaded additively on entering the state
/// and unloaded on leaving it. Drives the frame: SFInput outside the match, Game.GameUpdate in it.
/// </summary>
public partial class SKMain : MonoBehaviour
{
    public enum State
    {
        Intro,
        TitleScreen,
        HowToPlay,
        SelectScreen,
        StageSelect,
        VsScreen,
        Ingame,
        ContinuePopup,
        Congratulations,
    }

    // Stored as a byte in replay files: add values only at the end.
    public enum GameType
    {
        None,
        ARCADE_1P_VS_CPU,
        ARCADE_1P_VS_2P,
        PRACTICE_MODE,
    }

    public enum MatchMode { PvCPU, PvP, CPUvCPU }
    public enum SessionMode { Idle, AttractDemo, RealGame }
    public enum BIOS { Arcade, Console }

    public static SKMain Instance;

    // Arcade: coin prompt, controls popup on team select, Start toggles controls. Console: Start pauses.
    public static BIOS s_bios = BIOS.Console;
    public static bool s_freeplay = false;
    public static int s_credits = 0;
    public static MatchMode s_matchMode = MatchMode.PvCPU;
    public static SessionMode s_sessionMode = SessionMode.Idle;
    public static bool s_straightToGame = false;
    public static bool s_replayPending = false;
    // Stadium of the next match (stage select's pick); null leaves Game's own choice.
    public static string s_stadiumName = null;

    // --- Cup ---
    public static bool s_cupActive = false;
    public static List<int> s_cupDefeatedTeams = new List<int>();
    public static int s_cupPlayerTeamIndex = -1;
    public static int s_cupCurrentOpponent = -1;
    public static bool s_cupContinueReturning = false;
    // One label per match, indexed by the number of teams beaten; "/" breaks the line.
    public static readonly string[] CUP_STAGE_LABELS = {
        "ROUND/1", "ROUND/2", "ROUND/3", "ROUND/4", "QUARTER/FINAL", "SEMI/FINAL", "FINAL",
    };

    const string MATCH_SCENE = "SKScene";
    const int CURTAIN_FRAMES = 18;
    // Seconds the VS screen stays up before it fades out.
    const float VS_SCREEN_TIME = 2f;
    // Seconds with no input on the splash or the title before the attract demo.
    const float ATTRACT_IDLE_TIME = 20f;
    // Seconds the cup's continue offer counts down, and the cup's congratulations stay up.
    const int CONTINUE_TIME = 10;
    const float CONGRATULATIONS_TIME = 5f;

    public TeamSO[] playableTeams;

    public State m_state;
    public State requestedState;
    private GameType m_gameType = GameType.None;
    private float m_stateTimer;

    private bool loadingInProgress;
    private string loadingScene;
    private bool useCurtain;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatic()
    {
        Instance = null;
        // The game argument -arcade starts the arcade BIOS.
        s_bios = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-arcade") >= 0 ? BIOS.Arcade : BIOS.Console;
        s_freeplay = false;
        s_credits = 0;
        s_matchMode = MatchMode.PvCPU;
        s_sessionMode = SessionMode.Idle;
        s_straightToGame = false;
        s_replayPending = false;
        s_stadiumName = null;
        s_cupActive = false;
        s_cupDefeatedTeams = new List<int>();
        s_cupPlayerTeamIndex = -1;
        s_cupCurrentOpponent = -1;
        s_cupContinueReturning = false;
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void Start()
    {
        // Saved display settings (options page) apply from the start.
        DisplaySettings.Apply();

        m_state = s_straightToGame ? State.Ingame : State.Intro;
        requestedState = m_state;
        StartCoroutine(swapScene(null, sceneFor(m_state)));
    }

    public GameType GetGameType()
    {
        return m_gameType;
    }

    /// <summary>Sets the state at once, with no scene change (the caller has the scene it needs).</summary>
    public void ForceState(State state)
    {
        m_state = state;
        requestedState = state;
        m_stateTimer = 0;
    }

    /// <summary>Main menu: starts a mode at team select (practice goes straight to its drill).</summary>
    public void startMode(GameType type, MatchMode matchMode, bool cup)
    {
        m_gameType = type;
        s_matchMode = matchMode;
        s_cupActive = cup;
        s_cupDefeatedTeams.Clear();
        s_cupPlayerTeamIndex = -1;
        s_cupCurrentOpponent = -1;
        s_cupContinueReturning = false;
        s_stadiumName = type == GameType.PRACTICE_MODE ? "Practice" : null;
        requestedState = type == GameType.PRACTICE_MODE ? State.Ingame : State.SelectScreen;
    }

    /// <summary>B on the title's first menu page: back to the logo.</summary>
    public void OnTitleMenuBackOut()
    {
        TitleScreen.Instance.HideMenu();
    }

    static string sceneFor(State state)
    {
        switch (state)
        {
            case State.Intro: return "splashscreenarcade";
            case State.TitleScreen: return "titlescreen";
            case State.HowToPlay: return "howtoplay";
            case State.SelectScreen: return "selectscreen";
            case State.StageSelect: return "stageselect";
            case State.VsScreen: return "vsscreen";
            default: return MATCH_SCENE;
        }
    }

    void changeState(State newState)
    {
        string from = sceneFor(m_state);
        string to = sceneFor(newState);
        ForceState(newState);
        if (from != to)
            StartCoroutine(swapScene(from, to));
    }

    IEnumerator swapScene(string from, string to)
    {
        loadingInProgress = true;
        loadingScene = to;
        // The match is covered while it loads and when it ends; its kickoff opens the curtain.
        useCurtain = from == MATCH_SCENE || to == MATCH_SCENE;
        if (useCurtain && from != null)
        {
            Curtain.Instance.fadeIn(CURTAIN_FRAMES);
            while (Curtain.Instance.state != Curtain.State.Visible)
                yield return null;
        }
        if (from != null)
            yield return SceneManager.UnloadSceneAsync(from);
        if (to == MATCH_SCENE)
            Assets.Preload();
        yield return SceneManager.LoadSceneAsync(to, LoadSceneMode.Additive);
        // One frame for the new scene's Start before its state is polled.
        yield return null;
        if (useCurtain && to != MATCH_SCENE)
            Curtain.Instance.fadeOut(CURTAIN_FRAMES);
        // Back on the title from another screen: the menu, not the logo.
        if (m_state == State.TitleScreen && from != sceneFor(State.Intro))
            TitleScreen.Instance.ShowMenu();
        m_stateTimer = 0;
        loadingInProgress = false;
    }
}
