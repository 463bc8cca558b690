/*
 * Runs the versus screen as a singleton. Start fills both player cards from the teams and palettes
 * selected in SelectScreen, relabels the stage while a cup is active, and plays "vsScreenIn" on
 * the child "Panel". Update polls a small state machine. FadingIn becomes FadedIn, and FadingOut
 * becomes FadedOut, once the matching clip stops playing. Nothing in this class enters FadingOut;
 * other code does that through initState.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VsScript : MonoBehaviour
{

    private Animation panelAnimation;

    public static VsScript Instance { get; private set; }

    /// <summary>
    /// Clears Instance when the subsystems register, so a reference from an earlier play session
    /// does not survive when domain reload is disabled.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatic()
    {
        Instance = null;
    }

    private void Awake()
    {
        // When several instances exist, the last one to wake becomes Instance.
        VsScript.Instance = this;
    }

    public enum PlayerSide
    {
        /// <summary>
        /// TWO takes the value 2.
        /// </summary>
        ONE = 1,
        TWO,
    }

    public VSPlayerData player1;
    public VSPlayerData player2;
    public TextMeshProUGUI stageName;
    public Image stageImage;
    public enum State : int
    {
        FadingIn = 0,
        FadedIn = 1,
        FadingOut = 2,
        FadedOut = 3,
    }
    public State state;

    void Start()
    {
        state = State.FadedOut;

        // Needs a child named "Panel" that has an Animation component. Without it, Find or
        // GetComponent yields null and Start throws.
        panelAnimation = transform.Find("Panel").GetComponent<Animation>();

        TeamSO p1CurrentTeam = SelectScreen.getSelectedTeam(Team.ID.T1);
        TeamSO p2CurrentTeam = SelectScreen.getSelectedTeam(Team.ID.T2);
        Material T1NewPalette = SelectScreen.getSelectedTeamPalette(Team.ID.T1);
        Material T2NewPalette = SelectScreen.getSelectedTeamPalette(Team.ID.T2);

        setPlayerCard(PlayerSide.ONE, p1CurrentTeam, T1NewPalette);
        setPlayerCard(PlayerSide.TWO, p2CurrentTeam, T2NewPalette);

        if (SKMain.s_cupActive && stageName != null)
        {
            // The index is clamped to the label table. Example: with four labels and five defeated
            // teams, index 3 is used. Each "/" then becomes a line break.
            int cupStage = Mathf.Clamp(SKMain.s_cupDefeatedTeams.Count, 0, SKMain.CUP_STAGE_LABELS.Length - 1);
            stageName.text = SKMain.CUP_STAGE_LABELS[cupStage].Replace("/", "\n");
        }

        initState(State.FadingIn);
    }
    public void setPlayerCard(PlayerSide side, TeamSO teamCard, Material palette)
    {
        // Any side other than ONE fills player2.
        VSPlayerData playerData = side == PlayerSide.ONE ? player1 : player2;

        playerData.flag.sprite = teamCard.flag;
        playerData.portait.sprite = teamCard.heroPortrait;
        playerData.name.text = teamCard.teamName;
        playerData.portait.material = palette;
    }

    public void initState(State newState)
    {
        switch (newState)
        {
            case State.FadingIn:
                panelAnimation.Play("vsScreenIn");
                break;
            case State.FadingOut:
                panelAnimation.Play("vsScreenOut");
                break;
            case State.FadedOut:
                break;
        }
        // The state is stored after the clip starts. FadedIn and FadedOut play nothing, and
        // FadedOut appears in the switch only to show that no clip is needed.
        state = newState;
    }
    public void updateState()
    {
        switch (state)
        {
            case State.FadingIn:
                // This checks only the clip itself, so it also moves on if the clip was never
                // started.
                if (!panelAnimation.IsPlaying("vsScreenIn"))
                    initState(State.FadedIn);
                break;
            case State.FadingOut:
                if (!panelAnimation.IsPlaying("vsScreenOut"))
                    initState(State.FadedOut);
                break;
            case State.FadedIn:
                break;
            case State.FadedOut:
                break;
        }
    }
    void Update()
    {
        updateState();
    }
}
