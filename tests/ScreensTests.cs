/*
 * Walks the screens around a match from the splash, tapping keys or pad controls through SKMain's
 * states. Press taps and steps two frames. ToTitleMenu reaches the main menu on fresh data, or on
 * the data already written so settings can be checked across starts. Choose counts Down presses
 * from the top item and confirms with A. After each step the tests check SKMain's state,
 * SelectScreen's static positions and flags, the menu page, or the screen text.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs 3-8: the screens around the match, driven by keys and pads through SKMain from the splash.
public class ScreensTests
{
    static void Press(string control)
    {
        Keys.Tap(control);
        Boot.Step(2);
    }

    // Splash, Start, title logo, Start: the main menu.
    static void ToTitleMenu(bool freshData = true)
    {
        // With freshData false, Boot.Start runs again on the existing GameRun.DataDir, keeping
        // what the previous start saved, such as the SFX volume.
        if (freshData) GameRun.Start();
        else Boot.Start(typeof(GameBootstrap).Assembly, GameRun.DataDir);
        GameRun.Reach(SKMain.State.Intro);
        // One Return leaves the splash for the title, and a second shows the menu over it.
        Press("Return");
        GameRun.Reach(SKMain.State.TitleScreen);
        Press("Return");
        Assert.True(TitleScreen.Instance.isMenuShown());
    }

    static void Choose(int item)
    {
        // Items as the tests use them: 0 is 1P VS CPU, 1 and 3 reach team select outside and
        // inside the cup, 4 is How to Play and 5 is Options.
        for (int i = 0; i < item; i++) Press("DownArrow");
        Press("A");
    }

    [Fact]
    public void OnePlayerVsCpuGoesFromTheSplashToTheMatchWithThePickedTeamsAndStage()
    {
        ToTitleMenu();
        Choose(0);
        GameRun.Reach(SKMain.State.SelectScreen);
        // One Right from slot 0 picks team 1 for player 1; the CPU's team, read after A, must
        // differ.
        Press("RightArrow");
        Press("A");
        int cpu = SelectScreen.currentPos2;
        Assert.Equal(1, SelectScreen.currentPos1);
        Assert.NotEqual(1, cpu);

        GameRun.Reach(SKMain.State.StageSelect);
        // One Right on the stage grid picks the stage named Stadium, checked once the match is
        // live.
        Press("RightArrow");
        Press("A");
        GameRun.Reach(SKMain.State.VsScreen);
        Assert.Equal("BLUE", VsScript.Instance.player1.name.text);

        GameRun.Reach(SKMain.State.Ingame);
        Assert.Equal("Stadium", Game.Instance.m_currentStadiumName);
        // playableTeams is indexed by the select positions, so team1 is entry 1 and team2 the
        // CPU's pick.
        Assert.Same(SKMain.Instance.playableTeams[1], Game.Instance.team1.scriptableObject);
        Assert.Same(SKMain.Instance.playableTeams[cpu], Game.Instance.team2.scriptableObject);
        Assert.Equal(SKMain.MatchMode.PvCPU, SKMain.s_matchMode);
    }

    [Fact]
    public void OptionsPageSavesItsSettingAndBBacksOutOfEachPage()
    {
        ToTitleMenu();
        SFMenu menu = Object.FindAnyObjectByType<SFMenu>();
        Choose(5);
        Assert.Equal("Options", menu.pages[menu.currentPageIndex].name);
        // Three Downs reach the fourth element, the SFX volume, and Left sets it to 9, saved to
        // PlayerPrefs at once as a string.
        for (int i = 0; i < 3; i++) Press("DownArrow");
        Press("LeftArrow");
        Assert.Equal("9", PlayerPrefs.GetString("SFX Volume"));
        // S backs out: the first press goes from Options to Main, the second hides the menu.
        Press("S");
        Assert.Equal("Main", menu.pages[menu.currentPageIndex].name);
        Press("S");
        Assert.False(TitleScreen.Instance.isMenuShown());
        // Return shows the menu again on Main without entering the item under the cursor.
        Press("Return");                        // the menu again, its item not entered
        Boot.Step(10);
        Assert.Equal("Main", menu.pages[menu.currentPageIndex].name);

        // Still set on the next start.
        ToTitleMenu(freshData: false);
        Choose(5);
        menu = Object.FindAnyObjectByType<SFMenu>();
        // After a restart on the same data, the Options line reads 9 again through elements[3].
        Assert.Equal("SFX Volume   < 9 >", menu.pages[menu.currentPageIndex].elements[3].text.text);
    }

    [Fact]
    public void HowToPlayLightsTheStickAndButtonsFromTheKeys()
    {
        ToTitleMenu();
        Choose(4);
        GameRun.Reach(SKMain.State.HowToPlay);
        HowToPlay howTo = Object.FindAnyObjectByType<HowToPlay>();
        // Keys are held, not tapped, so the lamps stay lit while checked; joystick is indexed by
        // keypad direction minus one, so up-left 7 is index 6.
        Keys.Press("UpArrow");
        Keys.Press("LeftArrow");
        Keys.Press("A");
        Boot.Step(2);
        Assert.True(howTo.joystick[6].gameObject.activeSelf);   // 7: up-left
        Assert.False(howTo.joystick[4].gameObject.activeSelf);  // 5: neutral
        Assert.True(howTo.buttons[1].gameObject.activeSelf);    // A pressed
        Assert.False(howTo.buttons[0].gameObject.activeSelf);
        Assert.False(howTo.buttons[3].gameObject.activeSelf);   // B pressed
        // Held keys are released before Return leaves to the title, where the menu must be shown.
        Keys.ReleaseAll();
        Press("Return");
        GameRun.Reach(SKMain.State.TitleScreen);
        Assert.True(TitleScreen.Instance.isMenuShown());
    }

    // Outside the cup the select timer stays at 99.
    [Fact]
    public void TeamSelectGridWrapsTwoSlotsARowAndItsTimerStaysOutsideTheCup()
    {
        ToTitleMenu();
        Choose(1);
        GameRun.Reach(SKMain.State.SelectScreen);
        // With slots 0 to 7 two to a row, Left from 0 wraps to 7, Down from 7 wraps past the
        // bottom row to 1 in the same column, and Up returns to 7.
        Press("LeftArrow");
        Assert.Equal(7, SelectScreen.currentPos1);
        Press("DownArrow");
        Assert.Equal(1, SelectScreen.currentPos1);
        Press("UpArrow");
        Assert.Equal(7, SelectScreen.currentPos1);
        // After 31 × 60 frames, the timer still reads 99 and the screen has not moved on.
        Boot.Step(31 * 60);
        Assert.Contains("Timer: \"99\"", Boot.Screen());
        Assert.Equal(SKMain.State.SelectScreen, SKMain.Instance.m_state);
    }

    // The arcade BIOS from boot (as -arcade) and a credit put in by the test: Start takes it, a pad picks
    // and cancels at team select (the controls popup holds the screen), and in the match Start toggles
    // the team's controls mode.
    [Fact]
    public void OnTheArcadeACreditStartsAndAPadPicksCancelsAndTogglesTheControlsMode()
    {
        GameRun.Start();
        // The BIOS is switched to Arcade after the start call and before the splash is reached.
        SKMain.s_bios = SKMain.BIOS.Arcade;
        GameRun.Reach(SKMain.State.Intro);
        // Without a credit, Start leaves the requested state at Intro; with one credit it goes
        // through and uses it up.
        Press("pad0.start");
        Assert.Equal(SKMain.State.Intro, SKMain.Instance.requestedState);
        SKMain.s_credits = 1;
        Press("pad0.start");
        GameRun.Reach(SKMain.State.TitleScreen);
        Assert.Equal(0, SKMain.s_credits);
        Press("pad0.start");
        Press("pad0.buttonSouth");
        GameRun.Reach(SKMain.State.SelectScreen);
        // One South press here marks both players selected, and East then cancels player 1's pick.
        Press("pad0.buttonSouth");
        Assert.True(SelectScreen.player1Selected && SelectScreen.player2Selected);
        Press("pad0.buttonEast");
        Assert.False(SelectScreen.player1Selected);
        // Right and two South presses pick again and lead on to stage select.
        Press("pad0.dpad.right");
        Press("pad0.buttonSouth");
        Press("pad0.buttonSouth");
        GameRun.Reach(SKMain.State.StageSelect);
        Press("pad0.buttonSouth");
        // The match may take up to 1200 frames to become live after the stage is picked.
        Assert.True(GameRun.StepUntil(() => Game.Instance != null && Game.Instance.m_state == Game.GameState.INGAME, 1200));

        // Team 1's first controller starts automatic, and each pad Start toggles it to Controller
        // and back while the match stays INGAME.
        PlayerController pc = SFInput.getFirstPCForTeam(Team.ID.T1);
        Assert.True(pc.isAuto);
        Press("pad0.start");
        Assert.Equal(PlayerController.ControlsMode.Controller, pc.controlsMode);
        Press("pad0.start");
        Assert.True(pc.isAuto);
        Assert.Equal(Game.GameState.INGAME, Game.Instance.m_state);
    }

    [Fact]
    public void CupSelectTimerRunsOutIntoThePlayersPick()
    {
        ToTitleMenu();
        Choose(3);
        GameRun.Reach(SKMain.State.SelectScreen);
        // With no input, the cup select timer runs out within 35 × 60 frames and confirms player
        // 1's current slot.
        Assert.True(GameRun.StepUntil(() => SKMain.Instance.m_state == SKMain.State.VsScreen, 35 * 60));
        Assert.True(SelectScreen.player1Selected);
        // The opponent is drawn from the player's pick.
        Assert.Equal(SelectScreen.currentPos1, SKMain.s_cupPlayerTeamIndex);
        Assert.Equal(SelectScreen.currentPos2, SKMain.s_cupCurrentOpponent);
        Assert.NotEqual(SelectScreen.currentPos1, SelectScreen.currentPos2);
        GameRun.Reach(SKMain.State.VsScreen);
        // In the cup, the vs screen shows the round where the stage name would go.
        Assert.Equal("ROUND\n1", VsScript.Instance.stageName.text);
    }
}
