/*
 * Plays game modes from the intro through SKMain's entry points with the match seed set to 3:
 * pausing on the console, the practice shooting drill, the demo the splash starts when left idle,
 * and a cup run through the select screen, the continue offer and the congratulations screen.
 * Local helpers wrap taps with a few frames of stepping, wait for Game to reach a state, and name
 * the pause menu's open page, so each test reads as a sequence of keys and expected states.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs 14-15: pause (the arcade Start toggle is in ScreensTests), the practice drill, the attract demo and the cup, through SKMain.
public class ModesTests
{
    /// <summary>
    /// Each tap is followed by three frames, so an assert after Press sees the state the key led
    /// to.
    /// </summary>
    static void Press(string key, int times = 1)
    {
        for (int i = 0; i < times; i++) { Keys.Tap(key); Boot.Step(3); }
    }

    /// <summary>
    /// Game.Instance is checked for null first, because no Game exists until SKMain loads a match.
    /// </summary>
    static Game Reach(Game.GameState state, int max = 1800)
    {
        Assert.True(GameRun.StepUntil(() => Game.Instance != null && Game.Instance.m_state == state, max));
        return Game.Instance;
    }

    /// <summary>
    /// The seed is set before the intro is reached, so matches started afterwards use seed 3.
    /// </summary>
    static void Boot0()
    {
        GameRun.Start();
        Game.s_matchSeedOverride = 3;
        GameRun.Reach(SKMain.State.Intro);
    }

    static string Page(Game game) => game.ingamePauseMenu.pages[game.ingamePauseMenu.currentPageIndex].name;

    [Fact]
    public void StartPausesAndResumesOnTheConsole()
    {
        Boot0();
        SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, false);
        SKMain.Instance.requestedState = SKMain.State.Ingame;
        Game game = Reach(Game.GameState.INGAME);
        // The clock read before pausing must be unchanged after 30 paused frames.
        float clock = Game.s_remainingTime;

        Press("Return");
        Assert.Equal(Game.GameState.PAUSE, game.m_state);
        Assert.Contains("PauseMenu/Pause/RESUME: \"RESUME\"", Boot.Screen());
        Assert.Equal(new[] { "Pause", "Options", "Load State", "DEBUG" }, game.ingamePauseMenu.pages.Select(p => p.name));
        Boot.Step(30);
        Assert.Equal(clock, Game.s_remainingTime);
        Press("Return");                        // Start enters RESUME
        Assert.Equal(Game.GameState.INGAME, game.m_state);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(game.ingamePauseMenu.gameObject.activeSelf);

        Press("F1");                            // straight to the Load State page; B resumes
        Assert.Equal("Load State", Page(game));
        Press("S");
        Assert.Equal(Game.GameState.INGAME, game.m_state);
        Press("Return");                        // each pause opens on the pause page, and stays
        Assert.Equal("Pause", Page(game));
        Assert.Equal(Game.GameState.PAUSE, game.m_state);
    }

    [Fact]
    public void PracticePicksItsShooterWithUpOrDownResetsOnSelectAndShowsTheShotsResult()
    {
        Boot0();
        SKMain.Instance.startMode(SKMain.GameType.PRACTICE_MODE, SKMain.MatchMode.PvCPU, false);
        Game game = Reach(Game.GameState.PRACTICE_SHOOT);
        // The drill places five outfield players of team 1 at x ≥ 30, and the ball carrier starts
        // at z = 0, checked to one decimal place.
        Assert.Equal(5, game.team1.players.Count(p => !p.m_isGoalKeeper && p.m_position.x >= 30f));
        Assert.Equal(0f, game.getBallOwner().m_position.z, 1);

        // Holding dpad up and pressing select moves the shooter to z = 18; down moves it to z =
        // -18. Keys are released in between so the two directions do not mix.
        Keys.Press("pad0.dpad.up");                     // pad 1 drives the drill
        Press("pad0.select");
        Assert.Equal(18f, game.getBallOwner().m_position.z, 0);
        Keys.ReleaseAll();
        Keys.Press("pad0.dpad.down");
        Press("pad0.select");
        Assert.Equal(-18f, game.getBallOwner().m_position.z, 0);
        Keys.ReleaseAll();

        SoccerDebug.Execute("Shoot At Goal");
        Assert.True(GameRun.StepUntil(() => Boot.Screen().Contains("label \"GOAL\""), 300));   // Game's OnGUI
        Assert.Equal(Game.GameState.PRACTICE_SHOOT, game.m_state);
    }

    [Fact]
    public void IdleOnTheSplashStartsAnUnrecordedCpuDemoThatReturnsToTheIntro()
    {
        Boot0();
        // No mode is started, so waiting up to 30 * 60 frames on the splash lets the game begin
        // the demo by itself, with the CPU driving team 1.
        Game game = Reach(Game.GameState.INGAME, 30 * 60);
        Assert.True(game.m_isDemoGame);
        Assert.Equal(SKMain.SessionMode.AttractDemo, SKMain.s_sessionMode);
        Assert.Equal(PlayerController.Driver.CPU, SFInput.getFirstPCForTeam(Team.ID.T1).driver);

        // The demo must return to the intro within ATTRACT_DEMO_FRAMES plus 600 frames and leave
        // no file in the replays folder; a missing folder also passes.
        GameRun.Reach(SKMain.State.Intro, Game.ATTRACT_DEMO_FRAMES + 600);
        Assert.Equal(SKMain.SessionMode.Idle, SKMain.s_sessionMode);
        Assert.False(Directory.Exists(Path.Combine(GameRun.DataDir, "replays")) && Directory.GetFiles(Path.Combine(GameRun.DataDir, "replays")).Length > 0);

        // A practice started after the demo must count as a real game, not a demo.
        SKMain.Instance.startMode(SKMain.GameType.PRACTICE_MODE, SKMain.MatchMode.PvCPU, false);
        game = Reach(Game.GameState.PRACTICE_SHOOT);
        Assert.False(game.m_isDemoGame);
        Assert.Equal(SKMain.SessionMode.RealGame, SKMain.s_sessionMode);
    }

    [Fact]
    public void ACupWinDrawsTheNextOpponentALossOffersAContinueAndTheLastWinCongratulates()
    {
        Boot0();
        // A last startMode argument of true begins a cup, and its first match is played in the
        // first stadium.
        SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, true);
        GameRun.Reach(SKMain.State.SelectScreen);
        Press("A");
        Game game = Reach(Game.GameState.INGAME, 1200);
        int first = SKMain.s_cupCurrentOpponent;
        Assert.Equal(Game.STADIUM_NAMES[0], game.m_currentStadiumName);

        SoccerDebug.Execute("Instant Team1 Win");
        GameRun.Reach(SKMain.State.SelectScreen);
        // After a win, the beaten opponent is the only entry in the defeated list, a different
        // opponent is drawn, and the beaten team's select position is greyed to 0.35.
        Assert.Equal(new[] { first }, SKMain.s_cupDefeatedTeams);
        Assert.True(GameRun.StepUntil(() => SKMain.s_cupCurrentOpponent >= 0, 300));
        Assert.NotEqual(first, SKMain.s_cupCurrentOpponent);
        Assert.Equal(new Color(0.35f, 0.35f, 0.35f, 1f), Object.FindAnyObjectByType<SelectScreen>().positions[first].color);
        game = Reach(Game.GameState.INGAME, 1200);
        // The second cup match moves on to the next stadium.
        Assert.Equal(Game.STADIUM_NAMES[1], game.m_currentStadiumName);
        int second = SKMain.s_cupCurrentOpponent;

        SoccerDebug.Execute("Instant Team2 Win");
        GameRun.Reach(SKMain.State.ContinuePopup);
        Boot.Step();
        // The continue offer counts down from 10. Accepting it returns to the select screen in the
        // counter-pick phase, with the team that just won still in position 2.
        Assert.Contains("HUD(Clone)/MainLabel: \"CONTINUE? 10\"", Boot.Screen());
        Press("Return");
        GameRun.Reach(SKMain.State.SelectScreen);
        Assert.Equal(SelectScreen.CupPhase.CounterPick, SelectScreen.cupPhase);
        Assert.Equal(second, SelectScreen.currentPos2);
        Press("A");
        Reach(Game.GameState.INGAME, 1200);

        SoccerDebug.Execute("Instant Team2 Win");
        GameRun.Reach(SKMain.State.ContinuePopup);
        GameRun.Reach(SKMain.State.Intro, 900);         // no answer: the offer runs out

        // A new cup started after the offer lapsed opens on the select screen. Instant CUP Win
        // leads to Congratulations and then back to the intro.
        SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, true);
        GameRun.Reach(SKMain.State.SelectScreen);
        Press("A");
        Reach(Game.GameState.INGAME, 1200);
        SoccerDebug.Execute("Instant CUP Win");
        GameRun.Reach(SKMain.State.Congratulations);
        Boot.Step();
        Assert.Contains("HUD(Clone)/MainLabel: \"CONGRATULATIONS\"", Boot.Screen());
        GameRun.Reach(SKMain.State.Intro, 900);
    }
}
