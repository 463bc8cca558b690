using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SF;

/// <summary>
/// Serializable so its fields can be set in the Inspector.
/// </summary>
[System.Serializable]
public class VSPlayerData
{
    public TextMeshProUGUI name;
    public Image portait;
    public Image flag;
}

public class SelectScreen : MonoBehaviour
{
    /// <summary>
    /// Grid slots, one per entry in SKMain.Instance.playableTeams; currentPos1 and currentPos2
    /// index both arrays.
    /// </summary>
    public Image[] positions = new Image[8];
    /// <summary>
    /// Static so the picks stay readable after this screen is gone through getSelectedTeam and
    /// getSelectedTeamIndex.
    /// </summary>
    public static int currentPos1 = 1;
    public static int currentPos2 = 1;

    public Image player1;
    public Image player2;
    public Image flag1;
    public Image flag2;
    public Image sdPlayer1;
    public Image sdPlayer2;

    public TextMeshProUGUI timer;
    public TextMeshProUGUI player1Name;
    public TextMeshProUGUI player2Name;
    public TextMeshProUGUI player1Team;
    public TextMeshProUGUI player2Team;

    public Image selector1;
    public Image selector2;

    private float timeLeft = 0;
    public Sprite[] spritesSelectScreen;

    public static bool player1Selected = false;
    public static bool player2Selected = false;
    internal static bool selectionDone = false;

    // Arcade per-player control mode panels. Each ModePanel is a CHILD of
    // the player's portrait, hidden by default and positioned at the
    // bottom edge of the portrait frame.
    // Flow per player: Hidden → press A over a character → Picking →
    // any direction toggles AUTO/PRO, A latches the chosen mode into SFInput → Done.
    private enum ModeStage { Hidden, Picking, Done }
    private ModeStage modeStage1 = ModeStage.Hidden;
    private ModeStage modeStage2 = ModeStage.Hidden;
    // modeAutoX = true → AUTO selected, false → PRO selected.
    private bool modeAuto1 = true;
    private bool modeAuto2 = true;
    // Guards against consuming the same frame's A-button as both the team
    // confirmation and the mode choice.
    private bool modeJustOpened1 = false;
    private bool modeJustOpened2 = false;

    private TextMeshProUGUI modeTitle1;
    private TextMeshProUGUI modeOptions1;
    private TextMeshProUGUI modeTitle2;
    private TextMeshProUGUI modeOptions2;

    // singleton instance
    public static SelectScreen Instance { get; private set; }

    void Awake()
    {
        // A second copy removes only this component and keeps the first Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;
    }

    public float TimeLeft { get { return timeLeft; } } 

    /// <summary>
    /// Clears the static selection state on SelectScreen, so back-to-back
    /// test cases don't inherit the previous case's team picks.
    /// </summary>
    public static void ResetForTest()
    {
        currentPos1 = 1;
        currentPos2 = 1;
        player1Selected = false;
        player2Selected = false;
        selectionDone = false;
    }

    public static TeamSO getSelectedTeam(Team.ID teamId)
    {
        if (teamId == Team.ID.T1)
        {
            // No bounds check: currentPos1 must be a valid index into playableTeams.
            return SKMain.Instance.playableTeams[currentPos1];
        }
        else if (teamId == Team.ID.T2)
        {
            return SKMain.Instance.playableTeams[currentPos2];
        }
        // Any other team id gives null, and getSelectedTeamIndex gives -1.
        return null;
    }

    public static int getSelectedTeamIndex(Team.ID teamId)
    {
        if (teamId == Team.ID.T1) return currentPos1;
        if (teamId == Team.ID.T2) return currentPos2;
        return -1;
    }

    void hackInfiniteTime() { timeLeft = 100f; }

    //CHECK IF BOTH PICK THE SAME TEAM (OR ONE IS CPU)
    public static bool mirrorSelect()
    {
        // Reference equality on the TeamSO, so it is true only when both players have the same
        // team asset.
        return getSelectedTeam(Team.ID.T1) == getSelectedTeam(Team.ID.T2);
    }

    // Is this a single-player (CPU) match? SKMain holds the static
    // cupActive flag the cup flow sets; the game type enum also flags it.
    static bool isCpuMode()
    {
        // The cup always counts as a CPU match, whatever the game type.
        if (SKMain.s_cupActive) return true;
        return SKMain.Instance != null && SKMain.Instance.GetGameType() == SKMain.GameType.ARCADE_1P_VS_CPU;
    }

    static bool isCupMode()
    {
        return SKMain.s_cupActive;
    }

    // Per-player AUTO/PRO stage UI is gated to the arcade BIOS only.
    // Console keeps its original team select with no extra panel or state.
    static bool ModeStageEnabled()
    {
        return SKMain.s_bios == SKMain.BIOS.Arcade;
    }

    static int pickRandomTeamExcept(int avoidIndex)
    {
        var teams = SKMain.Instance.playableTeams;
        // With fewer than two teams no other index exists, so avoidIndex is returned and the loop
        // below cannot spin forever.
        if (teams == null || teams.Length < 2) return avoidIndex;
        int r;
        // Draws again until the result differs from avoidIndex; needs at least two teams to end.
        do { r = Random.Range(0, teams.Length); } while (r == avoidIndex);
        return r;
    }

    void updatePalettes()
    {
        // Runs every frame so T2 switches to the alternate palette the moment both players pick
        // the same team.
        player1.material = getSelectedTeamPalette(Team.ID.T1);
        player2.material = getSelectedTeamPalette(Team.ID.T2);
    }

    // ------------------------------------------------------------------
    // Per-player control mode UI (arcade BIOS only).
    //
    private void CreateModeUI()
    {
        (modeTitle1,  modeOptions1)  = MakeModePanel(player1.rectTransform, "ModePanel_P1");
        (modeTitle2,  modeOptions2)  = MakeModePanel(player2.rectTransform, "ModePanel_P2");

        // Both panels stay hidden until a player confirms a team.
        SetModeUIVisible(1, false);
        SetModeUIVisible(2, false);
    }

    // Builds a child panel anchored to the bottom edge of the given
    // portrait RectTransform. Centered horizontally; 170px tall with the
    // title above the options row. Returns the two
    // TextMeshProUGUI components (title, options) the caller drives.
    private static (TextMeshProUGUI title, TextMeshProUGUI options) MakeModePanel(
        RectTransform portrait, string name)
    {
        // The panel is a child of the portrait, so it moves and hides together with it.
        var panelGO = new GameObject(name, typeof(RectTransform));
        panelGO.transform.SetParent(portrait, false);

        var rt = (RectTransform)panelGO.transform;
        rt.anchorMin = new Vector2(0.5f, 0f);
        rt.anchorMax = new Vector2(0.5f, 0f);
        // Anchored to the portrait's bottom centre and pushed 40px below it; the options row sits
        // 70px under the title.
        rt.anchoredPosition = new Vector2(0f, -40f);
        rt.sizeDelta = new Vector2(520f, 170f);

        TextMeshProUGUI Make(string n, float y, float size)
        {
            var go = new GameObject(n, typeof(RectTransform));
            go.transform.SetParent(panelGO.transform, false);
            var t  = go.AddComponent<TextMeshProUGUI>();
            t.alignment = TextAlignmentOptions.Center;
            t.fontSize  = size;
            // Not a raycast target, so the labels never block clicks on the grid.
            t.raycastTarget = false;
            var trt = (RectTransform)go.transform;
            trt.anchorMin = new Vector2(0.5f, 1f);
            trt.anchorMax = new Vector2(0.5f, 1f);
            trt.anchoredPosition = new Vector2(0f, y);
            trt.sizeDelta = new Vector2(520f, 70f);
            return t;
        }

        // The "CONTROLS" header is a constant static reminder so the
        // two AUTO/PRO words read as an obvious choice when the popup
        // is up; they flip via rich-text colour as the player toggles.
        var title = Make("Title", 0f, 34f);
        title.text  = "CONTROLS";
        title.color = Color.white;

        var options = Make("Options", -70f, 44f);
        return (title, options);
    }

    // Sets the visibility of the playerIdx-th portrait's mode UI
    // (title bar + options row, both parented to the portrait). playerIdx
    // is 1 or 2 to match T1/T2.
    private void SetModeUIVisible(int playerIdx, bool visible)
    {
        var title   = playerIdx == 1 ? modeTitle1   : modeTitle2;
        var options = playerIdx == 1 ? modeOptions1 : modeOptions2;
        // The parent is the panel object built by MakeModePanel; null until CreateModeUI runs,
        // which happens only on the arcade BIOS.
        if (title != null) title.transform.parent.gameObject.SetActive(visible);
        if (visible)
        {
            var auto = playerIdx == 1 ? modeAuto1 : modeAuto2;
            // Highlight the currently selected option with a bright gold
            if (auto)
                options.text = "<color=#FFD935>▶ AUTO</color>   <color=#FFFFFF59>PRO</color>";
            else
                options.text = "<color=#FFFFFF59>AUTO</color>   <color=#FFD935>▶ PRO</color>";
        }
    }

    // Commits the current modeAutoX choice to SFInput. Called from
    // Update()'s A-button handler and on timeout.
    private void ApplyModeChoice(int playerIdx)
    {
        // AUTO maps to ControlsMode.Basic and PRO to ControlsMode.Advanced.
        var auto = playerIdx == 1 ? modeAuto1 : modeAuto2;
        var team = playerIdx == 1 ? Team.ID.T1 : Team.ID.T2;
        SFInput.SetTeamControlsMode(team, auto ? PlayerController.ControlsMode.Basic : PlayerController.ControlsMode.Advanced);
    }

    public static Material getSelectedTeamPalette(Team.ID teamId)
    {
        var team = getSelectedTeam(teamId);
        // Palette 0 is the team's own colours; only T2 takes palette 1 when both picked the same
        // team.
        var palette = team.palettes[0];
        if (teamId == Team.ID.T2 && mirrorSelect())
            palette = team.palettes[1];
        return palette;
    }

    void Start()
    {
        // set template character sprites to their portraits
        var counter = 0;
        // positions must have at least as many slots as playableTeams, or this goes out of range.
        foreach (var team in SKMain.Instance.playableTeams)
        {
            positions[counter].sprite = team.heroCharSelect;
            counter++;
        }

        // set template character sprites to "idle" state
        // makes portraits appear colored in team selection
        for (int i = 0; i < positions.Length; i++)
        {
            if (positions[i] == null)
                continue;
            positions[i].color = Color.white;

            foreach (var childImage in positions[i].GetComponentsInChildren<Image>(true))
                childImage.color = Color.white;
        }

        spritesSelectScreen = Resources.LoadAll<Sprite>("selectscreenhud");

        // Spawn the per-player AUTO/PRO selector UI up-front. It is hidden
        // by default and only becomes visible when the relevant player
        // presses A to confirm a team.
        if (ModeStageEnabled())
        {
            CreateModeUI();
        }

        // Overrides the static defaults so each visit starts with P1 on slot 0 and P2 on slot 1.
        currentPos1 = 0;
        currentPos2 = 1;
        if (isCpuMode())
        {
            currentPos2 = pickRandomTeamExcept(currentPos1);
        }
        if (isCupMode())
        {
            if (SKMain.s_cupPlayerTeamIndex >= 0)
                currentPos1 = SKMain.s_cupPlayerTeamIndex;

            bool continueReturning = SKMain.s_cupContinueReturning;
            // Read once and cleared, so only the first load after a continue resumes the
            // counter-pick.
            SKMain.s_cupContinueReturning = false;

            if (continueReturning)
            {
                // After a continue the opponent stays locked and only P1 picks again.
                cupPhase = CupPhase.CounterPick;
                if (SKMain.s_cupCurrentOpponent >= 0)
                    currentPos2 = SKMain.s_cupCurrentOpponent;
                player1Selected = false;
                player2Selected = true;
            }
            else if (SKMain.s_cupPlayerTeamIndex < 0)
            {
                cupPhase = CupPhase.PlayerPhase;
                player1Selected = false;
                player2Selected = false;
            }
            else
            {
                cupPhase = CupPhase.CpuCycle;
                cupCycleTimer = 0f;
                cupCycleNextFlip = 0f;
                player1Selected = true;
                player2Selected = false;
                // -1 marks the opponent as not yet revealed; the CpuCycle reveal step tests for
                // this.
                SKMain.s_cupCurrentOpponent = -1;
                currentPos2 = PickRandomNonDefeatedOpponent();
            }
        }

        // The cup's select timer is shorter on the arcade than on the console.
        if (isCupMode())
        {
            timeLeft = (SKMain.s_bios == SKMain.BIOS.Arcade) ? 10f : 30f;
        }
        else
        {
            timeLeft = 22f;
            // Preloading runs only outside the cup; ComputeUpcomingStadium still handles the cup
            // case.
            PreloadSkSceneAssets();
        }
        // Cup runs keep the selected flags set above; other modes always start with both players
        // unlocked.
        if (!isCupMode())
        {
            player1Selected = false;
            player2Selected = false;
        }
        selectionDone = false;

        SFSound.play(BGM.SelectScreen, true);
    }

    static void PreloadSkSceneAssets()
    {
        string upcomingStadium = ComputeUpcomingStadium();

        // An empty name or Practice loads every asset labelled stadium instead of one scene.
        if (!string.IsNullOrEmpty(upcomingStadium) && upcomingStadium != "Practice")
            Assets.PreloadAsync(upcomingStadium);
        else
            Assets.PreloadLabelAsync("stadium");

        Assets.PreloadAsync("Goal Net Material");
        Assets.PreloadSkinningMaterials();
    }

    static string ComputeUpcomingStadium()
    {
        if (!SKMain.s_cupActive)
            return "Training Field";

        string[] names = Game.STADIUM_NAMES;
        if (names == null || names.Length == 0) return null;

        int pool = names.Length;
        // A trailing Practice entry is left out of the rotation pool.
        if (pool > 0 && names[pool - 1] == "Practice") pool--;
        if (pool <= 0) return null;

        // Stadiums rotate with the number of defeats; for example 2 defeats and 3 stadiums give
        // index 2, and 3 defeats wrap to index 0.
        int idx = SKMain.s_cupDefeatedTeams.Count % pool;
        return names[idx];
    }

    static int PickRandomNonDefeatedOpponent()
    {
        var teams = SKMain.Instance.playableTeams;
        if (teams == null || teams.Length == 0) return 0;

        var candidates = new System.Collections.Generic.List<int>();
        for (int i = 0; i < teams.Length; i++)
        {
            // Leaves out the player's own team and every defeated one.
            if (i == SKMain.s_cupPlayerTeamIndex) continue;
            if (SKMain.s_cupDefeatedTeams.Contains(i)) continue;
            candidates.Add(i);
        }
        // Index 0 is the fallback when no opponent remains.
        if (candidates.Count == 0) return 0;
        return candidates[Random.Range(0, candidates.Count)];
    }

    // Cup phase: PlayerPhase -> CpuCycle -> CounterPick.
    public enum CupPhase
    {
        PlayerPhase,
        CpuCycle,
        CounterPick,
    }
    public static CupPhase cupPhase = CupPhase.PlayerPhase;
    private float cupCycleTimer = 0f;
    private float cupCycleNextFlip = 0f;
    /// <summary>
    /// Timeline in seconds: random flips every 0.1 for 2.0, reveal at 2.0, P2 locks at 3.5.
    /// </summary>
    private const float CUP_CPU_CYCLE_DURATION = 2.0f;
    private const float CUP_CPU_CYCLE_REVEAL = 1.5f;
    private const float CUP_CPU_CYCLE_FLIP_RATE = 0.1f;

    private bool blink = false;
    void Update()
    {
        if (!isCupMode())
            hackInfiniteTime();
        updatePalettes();

        // Toggles each frame, so an unlocked selector flickers at half the frame rate.
        blink = !blink;
        bool isPlayerPhase = isCupMode() && cupPhase == CupPhase.PlayerPhase;
        selector1.gameObject.SetActive(player1Selected || blink);
        if (isPlayerPhase)
            selector2.gameObject.SetActive(false);
        else
            selector2.gameObject.SetActive(player2Selected || blink);

        // During the cup player phase every P2 element is hidden because no opponent is chosen
        // yet.
        if (player2 != null) player2.enabled = !isPlayerPhase;
        if (flag2 != null) flag2.enabled = !isPlayerPhase;
        if (player2Name != null) player2Name.enabled = !isPlayerPhase;
        if (player2Team != null) player2Team.enabled = !isPlayerPhase;
        if (sdPlayer2 != null) sdPlayer2.enabled = !isPlayerPhase;

        if (isCupMode())
        {
            // Index i stands for both the grid slot and the team index stored in
            // s_cupDefeatedTeams.
            for (int i = 0; i < positions.Length; i++)
            {
                bool defeated = SKMain.s_cupDefeatedTeams.Contains(i);
                positions[i].color = defeated
                    ? new Color(0.35f, 0.35f, 0.35f, 1f)
                    : Color.white;
            }
        }
        else
        {
            for (int i = 0; i < positions.Length; i++)
                positions[i].color = Color.white;
        }

        timeLeft -= Time.deltaTime;
        // Clamped so the displayed countdown never goes negative.
        if (timeLeft <= 0)
            timeLeft = 0;

        int moveP1 = 0;
        int moveP2 = 0;

        if (player1Selected)
        {
            // B on the team-selected player cancels back to idle so the player
            // can re-pick.
            if (SFInput.teamHasInput(Team.ID.T1, PlayerController.Mask.B))
            {
                player1Selected = false;
                modeStage1 = ModeStage.Hidden;
            }
            else if (modeStage1 == ModeStage.Picking)
            {
                // The options row shows AUTO/PRO; any direction toggles the
                // choice and A latches it. The A press that opened the popup
                // is skipped on the frame Picking was entered.
                if (modeJustOpened1)
                {
                    modeJustOpened1 = false;
                }
                else
                {
                    // Every direction flips AUTO/PRO; with only two options, up and down act the
                    // same as left and right.
                    bool arcadeLR =
                        SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Left,  false) ||
                        SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Right, false) ||
                        SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Up,    false) ||
                        SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Down,  false);
                    if (arcadeLR)
                    {
                        modeAuto1 = !modeAuto1;
                        SFSound.play(SFX.CursorMove);
                    }
                    if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.A, false))
                    {
                        ApplyModeChoice(1);
                        modeStage1 = ModeStage.Done;
                        SFSound.play(SFX.CursorValidate);
                    }
                }
            }
        }
        else
        {
            // Later checks win: vertical beats horizontal, and ±2 moves one row in a grid two
            // slots wide.
            if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Left, false)) moveP1 = -1;
            if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Right, false)) moveP1 = 1;
            if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Up, false)) moveP1 = -2;
            if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.Down, false)) moveP1 = 2;
            if (SFInput.groupHasInput(SFInput.Group.Arcade1P, PlayerController.Mask.A, false))
            {
                player1Selected = true;
                SFSound.play(SFX.CursorValidate);
                if (ModeStageEnabled())
                {
                    // Pops the popup; modeJustOpened1 suppresses
                    // immediate-same-frame dispatch of the A press
                    modeStage1 = ModeStage.Picking;
                    modeJustOpened1 = true;
                }
            }
        }

        // In CPU mode P2 input is ignored; P2 is chosen by the code further down.
        if (!isCpuMode())
        {
            if (player2Selected)
            {
                if (SFInput.teamHasInput(Team.ID.T2, PlayerController.Mask.B))
                {
                    player2Selected = false;
                    modeStage2 = ModeStage.Hidden;
                }
                else if (modeStage2 == ModeStage.Picking)
                {
                    if (modeJustOpened2)
                    {
                        modeJustOpened2 = false;
                    }
                    else
                    {
                        bool arcadeLR =
                            SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Left,  false) ||
                            SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Right, false) ||
                            SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Up,    false) ||
                            SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Down,  false);
                        if (arcadeLR)
                        {
                            modeAuto2 = !modeAuto2;
                            SFSound.play(SFX.CursorMove);
                        }
                        if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.A, false))
                        {
                            ApplyModeChoice(2);
                            modeStage2 = ModeStage.Done;
                            SFSound.play(SFX.CursorValidate);
                        }
                    }
                }
            }
            else
            {
                if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Left, false)) moveP2 = -1;
                if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Right, false)) moveP2 = 1;
                if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Up, false)) moveP2 = -2;
                if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.Down, false)) moveP2 = 2;
                if (SFInput.groupHasInput(SFInput.Group.Arcade2P, PlayerController.Mask.A, false))
                {
                    player2Selected = true;
                    SFSound.play(SFX.CursorValidate);
                    if (ModeStageEnabled())
                    {
                        modeStage2 = ModeStage.Picking;
                        modeJustOpened2 = true;
                    }
                }
            }
        }

        // Tick the click sound only for an actual grid move this frame
        // (skip when the corresponding cursor is already locked).
        if ((!player1Selected && moveP1 != 0) || (!player2Selected && moveP2 != 0))
            SFSound.play(SFX.CursorMove);

        if (!player1Selected)
        {
            currentPos1 += moveP1;
            // Wraps around, so slot 0 minus 1 goes to the last slot.
            if (currentPos1 < 0) currentPos1 += positions.Length;
            if (currentPos1 >= positions.Length) currentPos1 -= positions.Length;
        }

        // P2 wraps only when it moves, which leaves positions set by the cup draw untouched.
        if (!player2Selected && moveP2 != 0)
        {
            currentPos2 += moveP2;
            if (currentPos2 < 0) currentPos2 += positions.Length;
            if (currentPos2 >= positions.Length) currentPos2 -= positions.Length;
        }

        // Both selectors are repositioned every frame, so the CPU draw moves selector2 too.
        selector1.transform.position = positions[currentPos1].transform.position;
        selector2.transform.position = positions[currentPos2].transform.position;

        player1.sprite = SKMain.Instance.playableTeams[currentPos1].heroPortrait;
        player2.sprite = SKMain.Instance.playableTeams[currentPos2].heroPortrait;

        sdPlayer1.sprite = SKMain.Instance.playableTeams[currentPos1].heroSD;
        sdPlayer2.sprite = SKMain.Instance.playableTeams[currentPos2].heroSD;

        flag1.sprite = SKMain.Instance.playableTeams[currentPos1].flag;
        flag2.sprite = SKMain.Instance.playableTeams[currentPos2].flag;

        timer.text = Mathf.FloorToInt(timeLeft).ToString();

        player1Name.text = SKMain.Instance.playableTeams[currentPos1].aceName;
        player2Name.text = SKMain.Instance.playableTeams[currentPos2].aceName;

        player1Team.text = SKMain.Instance.playableTeams[currentPos1].teamName;
        player2Team.text = SKMain.Instance.playableTeams[currentPos2].teamName;

        // timer out — auto-confirm anyone who hasn't picked, force-done
        // any per-team mode UI so the next scene loads cleanly. In the cup
        // the CPU's opponent is drawn below from the player's pick, and a
        // draw already running finishes on its own.
        if (timeLeft <= 0 && !selectionDone && !(isCupMode() && cupPhase == CupPhase.CpuCycle))
        {
            SFSound.play(SFX.CursorValidate);
            player1Selected = true;
            if (!isCupMode()) player2Selected = true;
            if (ModeStageEnabled())
            {
                if (modeStage1 != ModeStage.Done) { ApplyModeChoice(1); modeStage1 = ModeStage.Done; }
                // In CPU mode P2 has no mode popup, so it is never applied.
                if (!isCpuMode() && modeStage2 != ModeStage.Done) { ApplyModeChoice(2); modeStage2 = ModeStage.Done; }
            }
        }

        // Refresh the popup visibility every frame the per-team-mode stage
        // is enabled - popup follows the team selection (Picking shows,
        // Hidden/Done hides) so flipping through the team grid never
        // dangles a stale popup.
        if (ModeStageEnabled())
        {
            SetModeUIVisible(1, modeStage1 == ModeStage.Picking);
            SetModeUIVisible(2, modeStage2 == ModeStage.Picking);
        }

        // When the player (T1) has confirmed and we're in CPU mode, auto-pick
        // a CPU team. In cup mode, run through the CpuCycle animation first.
        if (isCpuMode() && player1Selected && !player2Selected)
        {
            if (isCupMode())
            {
                // Saves P1's pick so a later reload of this screen can restore it.
                SKMain.s_cupPlayerTeamIndex = currentPos1;
                if (cupPhase == CupPhase.PlayerPhase)
                {
                    cupPhase = CupPhase.CpuCycle;
                    cupCycleTimer = 0f;
                    cupCycleNextFlip = 0f;
                    SKMain.s_cupCurrentOpponent = -1;
                    currentPos2 = PickRandomNonDefeatedOpponent();
                    SFSound.play(SFX.CursorValidate);
                }
            }
            else
            {
                // Keep mirror teams out. If the highlighted slot happens to be
                // the player's pick, shift to a different one.
                if (currentPos2 == currentPos1)
                {
                    currentPos2 = pickRandomTeamExcept(currentPos1);
                }
                player2Selected = true;
                SFSound.play(SFX.CursorValidate);
            }
        }

        // Cup CpuCycle: spin through random opponents, then reveal the result.
        if (isCupMode() && cupPhase == CupPhase.CpuCycle && player1Selected)
        {
            cupCycleTimer += Time.deltaTime;
            if (cupCycleTimer < CUP_CPU_CYCLE_DURATION)
            {
                cupCycleNextFlip -= Time.deltaTime;
                if (cupCycleNextFlip <= 0f)
                {
                    cupCycleNextFlip = CUP_CPU_CYCLE_FLIP_RATE;
                    int prev = currentPos2;
                    currentPos2 = PickRandomNonDefeatedOpponent();
                    if (currentPos2 != prev)
                        SFSound.play(SFX.CursorMove);
                }
            }
            else if (SKMain.s_cupCurrentOpponent < 0)
            {
                // The reveal fixes the opponent once; the -1 check makes it run a single time.
                SKMain.s_cupCurrentOpponent = currentPos2;
                SFSound.play(SFX.CursorValidate);
            }
            else if (cupCycleTimer >= CUP_CPU_CYCLE_DURATION + CUP_CPU_CYCLE_REVEAL && !player2Selected)
            {
                player2Selected = true;
            }
        }

        // Cup CounterPick: remember the player's re-picked team.
        if (isCupMode() && cupPhase == CupPhase.CounterPick && player1Selected)
        {
            SKMain.s_cupPlayerTeamIndex = currentPos1;
        }

        // Selection is done only once every player has confirmed and no
        // per-team mode popup is still at Picking.
        if (player1Selected && player2Selected && !selectionDone
            && modeStage1 != ModeStage.Picking && modeStage2 != ModeStage.Picking)
        {
            selectionDone = true;
        }
    }
}
