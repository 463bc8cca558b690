using UnityEngine;

/// <summary>
/// SKMain's frame: input or the match, then what each screen's state waits for.
/// </summary>
public partial class SKMain
{
    private SFInput m_sfInput;
    private bool m_pausedAfterTick;

    void Update()
    {
        if (m_sfInput == null) m_sfInput = FindAnyObjectByType<SFInput>();
        ReplayUploader.Tick(this);

        // Game ticks input itself; everything else reads what is processed here.
        Game game = Game.Instance;
        bool matchRunning = m_state == State.Ingame && !loadingInProgress && game != null && !game.gameEnded;
        if (matchRunning)
        {
            // While the recorder drives the match its viewer reads the players' buttons, which a
            // paused game's tick does not poll.
            if (GameRecorder.IsActive && m_sfInput != null) m_sfInput.ProcessAllInputs(true);
            // The frame a pause took was counted, and the AI stepped in it, but it was not played: a
            // Start resume plays it on its tick (Game). The pause menu resumes between two ticks, so
            // the next one plays it, uncounted and with the AI held, as the replay plays it.
            bool menuResumed = m_pausedAfterTick && game.m_state != Game.GameState.PAUSE;
            if (menuResumed) GameRecorder.s_frameCount--;
            CPUAI.s_holdStep = menuResumed;
            game.GameUpdate();
            CPUAI.s_holdStep = false;
            m_pausedAfterTick = game.m_state == Game.GameState.PAUSE;
        }
        else if (m_sfInput != null)
            m_sfInput.ProcessAllInputs();

        if (loadingInProgress) return;
        updatePlayerEditor();
        m_stateTimer += Time.unscaledDeltaTime;
        updateState();

        if (requestedState != m_state)
            changeState(requestedState);
    }

    void updateState()
    {
        switch (m_state)
        {
            case State.Intro:
                if (SFInput.arcadeAny(PlayerController.Mask.Start) && takeCredit())
                {
                    SplashScript.gameStarted = true;
                    SFSound.play(SFX.GameStart);
                    requestedState = State.TitleScreen;
                }
                updateAttract();
                break;

            case State.TitleScreen:
                if (!TitleScreen.Instance.isMenuShown()
                    && (SFInput.arcade1P(PlayerController.Mask.Start) || SFInput.arcade1P(PlayerController.Mask.A)))
                {
                    SFSound.play(SFX.CursorValidate);
                    TitleScreen.Instance.ShowMenu();
                }
                updateAttract();
                break;

            case State.HowToPlay:
                if (SFInput.arcade1P(PlayerController.Mask.Start))
                {
                    SFSound.play(SFX.CursorPrevious);
                    requestedState = State.TitleScreen;
                }
                break;

            case State.SelectScreen:
                // The cup's stadium rotates with its progress, so it has no stage select.
                if (SelectScreen.selectionDone)
                    requestedState = s_cupActive ? State.VsScreen : State.StageSelect;
                break;

            case State.StageSelect:
                if (SFInput.arcade1P(PlayerController.Mask.A) || SFInput.arcade1P(PlayerController.Mask.Start))
                {
                    // Each stage button is named after the stadium it stands for.
                    StageSelect stageSelect = FindAnyObjectByType<StageSelect>();
                    s_stadiumName = stageSelect.stages[stageSelect.selectedIndex].name;
                    SFSound.play(SFX.CursorValidate);
                    requestedState = State.VsScreen;
                }
                break;

            case State.VsScreen:
                VsScript vs = VsScript.Instance;
                if (m_stateTimer < VS_SCREEN_TIME) break;
                if (vs.state == VsScript.State.FadedIn)
                    vs.initState(VsScript.State.FadingOut);
                else if (vs.state == VsScript.State.FadedOut)
                    requestedState = State.Ingame;
                break;

            case State.ContinuePopup:
                // Over the lost cup match: continue against the same opponent, or back to the intro.
                int left = CONTINUE_TIME - (int)m_stateTimer;
                Game.Instance.m_hud.setBigLabel("CONTINUE? " + left);
                if ((SFInput.arcadeAny(PlayerController.Mask.Start) || SFInput.arcade1P(PlayerController.Mask.A)) && takeCredit())
                {
                    SFSound.play(SFX.CursorValidate);
                    s_cupContinueReturning = true;
                    requestedState = State.SelectScreen;
                }
                else if (left <= 0 || SFInput.arcade1P(PlayerController.Mask.B))
                    requestedState = State.Intro;
                break;

            case State.Congratulations:
                Game.Instance.m_hud.setBigLabel("CONGRATULATIONS");
                if (m_stateTimer > CONGRATULATIONS_TIME)
                    requestedState = State.Intro;
                break;
        }
    }

    /// <summary>The arcade credit check: false while INSERT COIN shows, else a credit is used (none on freeplay or console).</summary>
    bool takeCredit()
    {
        if (s_bios != BIOS.Arcade || s_freeplay) return true;
        if (!(s_credits > 0)) return false;
        s_credits--;
        return true;
    }

    /// <summary>Idle on the splash or the title: a CPU vs CPU demo of two random teams, which Game ends back on the intro.</summary>
    void updateAttract()
    {
        if (SFInput.arcadeAny((PlayerController.Mask)~0, true)) m_stateTimer = 0;
        if (m_stateTimer < ATTRACT_IDLE_TIME) return;
        m_gameType = GameType.ARCADE_1P_VS_CPU;
        s_matchMode = MatchMode.CPUvCPU;
        s_cupActive = false;
        s_stadiumName = null;
        SelectScreen.currentPos1 = Random.Range(0, playableTeams.Length);
        SelectScreen.currentPos2 = (SelectScreen.currentPos1 + Random.Range(1, playableTeams.Length)) % playableTeams.Length;
        Game.s_pendingDemoGame = true;
        requestedState = State.Ingame;
    }
}
