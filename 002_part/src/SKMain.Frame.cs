using UnityEngine;

/// <summary>
/// SKMain's frame: input or the match, then what each screen's state waits for.
/// </summary>
public partial class SKMain
{
    private SFInput m_sfInput;

    void Update()
    {
        if (m_sfInput == null) m_sfInput = FindAnyObjectByType<SFInput>();
        ReplayUploader.Tick(this);

        // Game ticks input itself; everything else reads what is processed here.
        Game game = Game.Instance;
        bool matchRunning = m_state == State.Ingame && !loadingInProgress && game != null && !game.gameEnded;
        if (matchRunning)
            game.GameUpdate();
        else if (m_sfInput != null)
            m_sfInput.ProcessAllInputs();

        if (loadingInProgress) return;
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
                // The arcade credit check: with INSERT COIN showing, Start does nothing.
                bool insertCoin = s_bios == BIOS.Arcade && !s_freeplay && !(s_credits > 0);
                if (!insertCoin && SFInput.arcadeAny(PlayerController.Mask.Start))
                {
                    if (s_bios == BIOS.Arcade && !s_freeplay) s_credits--;
                    SplashScript.gameStarted = true;
                    SFSound.play(SFX.GameStart);
                    requestedState = State.TitleScreen;
                }
                break;

            case State.TitleScreen:
                if (!TitleScreen.Instance.isMenuShown()
                    && (SFInput.arcade1P(PlayerController.Mask.Start) || SFInput.arcade1P(PlayerController.Mask.A)))
                {
                    SFSound.play(SFX.CursorValidate);
                    TitleScreen.Instance.ShowMenu();
                }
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
        }
    }
}
