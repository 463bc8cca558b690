/*
 * Drives the game with simulated key taps and frame steps to check its debug tooling: the pause
 * menu's DEBUG page, a selected debug entry on a straight-to-game start, the player editor's save
 * files, the formation lab's saved spots, the field monitor panels, the free-fly camera and the
 * goal and keeper test batteries. Each test boots the game or a named scene through GameRun,
 * advances it with Boot.Step, and reads results from Boot.Screen text, scene objects, files or
 * captured log messages. Files written under streamingAssets are deleted or restored afterwards,
 * and SoccerDebug.current is cleared by the tests that set it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// Jobs 23-27: the debug commands on the pause menu's DEBUG page, the player editor, the formation and
// field monitor labs (--scene), the match's tool objects and the keeper tools.
public class ToolsTests
{
    /// <summary>
    /// Each tap is followed by three frames so the menu reads the press before the next one; times
    /// = 3 therefore spends nine frames.
    /// </summary>
    static void Press(string key, int times = 1)
    {
        for (int i = 0; i < times; i++) { Keys.Tap(key); Boot.Step(3); }
    }

    /// <summary>
    /// Collects every log message from the moment run starts until one contains until or frames
    /// frames pass. The StepUntil result is ignored, so on timeout the caller gets whatever was
    /// logged and its own assertion decides.
    /// </summary>
    static List<string> LogFrom(System.Action run, int frames, string until)
    {
        var log = new List<string>();
        Application.LogCallback cb = (m, t, ty) => log.Add(m);
        Application.logMessageReceived += cb;
        run();
        GameRun.StepUntil(() => log.Any(l => l.Contains(until)), frames);
        // Unhooking the handler keeps later tests from appending to this list.
        Application.logMessageReceived -= cb;
        return log;
    }

    [Fact]
    public void DebugPageSetsTheStadiumAndSwitchListAndExecutesOrSelectsEntries()
    {
        Game game = GameRun.StartMatch(3);
        Boot.Step(30);
        Press("Return");                      // pause
        // Three rows down from the top reach the DEBUG entry, which A opens as a page of its own,
        // as the name check confirms.
        Press("DownArrow", 3);
        Press("A");                           // DEBUG
        Assert.Equal("DEBUG", ((SFMenu)game.ingamePauseMenu).pages[game.ingamePauseMenu.currentPageIndex].name);
        Press("RightArrow");                  // Stadium < Neo Tokyo >
        Assert.Equal(Game.STADIUM_NAMES[0], game.m_stadiumOverride);
        Assert.NotNull(GameObject.Find("Neo Tokyo(Clone)"));
        game.m_stadiumOverride = "";          // as the inspector leaves it: no override
        // With the override empty, initStadium falls back to m_currentStadiumName, so a clone of
        // that stadium must exist one frame later.
        game.initStadium();
        Boot.Step();
        Assert.NotNull(GameObject.Find(game.m_currentStadiumName + "(Clone)"));
        // The override is put back before the next rows are edited.
        game.m_stadiumOverride = Game.STADIUM_NAMES[0];
        Press("DownArrow");
        Press("LeftArrow");                   // Debug Switch List < Team 1 + Team 2 >
        Assert.Equal(Game.SwitchListDisplay.Both, Game.s_switchListDisplay);

        // From the Switch List row, one press reaches the Entries mode row and one more the first
        // entry, so 2 + slow lands on Slow Motion; for slow = 3 that is five presses.
        int slow = SoccerDebug.all.Keys.ToList().IndexOf("Slow Motion");
        Press("DownArrow", 2 + slow);
        Press("A");                           // executed on the resumed game
        Boot.Step(10);
        Assert.Equal(Game.GameState.INGAME, game.m_state);
        // Slow Motion runs the game at a quarter of normal speed, and it must do so after the menu
        // has resumed the match.
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Contains("Team2 Player10/DebugCanvas/DebugText: \"", Boot.Screen());

        Boot.Step(15);
        Press("Return");
        Press("A");                           // the pages keep their rows: DEBUG, then Slow Motion
        // Going back up 1 + slow rows from Slow Motion reaches the Entries row, where Right
        // switches it to Select mode before returning to the same entry.
        Press("UpArrow", 1 + slow);
        Press("RightArrow");                  // Entries < Select >
        Press("DownArrow", 1 + slow);
        Press("A");
        Assert.Same(SoccerDebug.all["Slow Motion"], SoccerDebug.current);
        Assert.Equal(Game.GameState.PAUSE, game.m_state);
        // Cleared so the selection does not carry into other tests.
        SoccerDebug.current = null;
    }

    // Run repeats the selected entry at each straight-to-game READY: the PvP restart happens once.
    [Fact]
    public void SelectedPvpEntryRestartsTheStraightToGameMatchOnce()
    {
        // Selected before the start so that the straight-to-game READY finds it; current is
        // cleared before the asserts so a failure cannot leave it set.
        SoccerDebug.Select("1P vs 2P + Switch Priority");
        GameRun.Start();
        SKMain.s_straightToGame = true;
        bool playing = GameRun.StepUntil(() => Game.Instance != null && Game.Instance.m_state == Game.GameState.INGAME && Game.Instance.m_stateTimer > 1f, 1200);
        SoccerDebug.current = null;
        Assert.True(playing);
        Assert.Equal(SKMain.MatchMode.PvP, SKMain.s_matchMode);
        Assert.Equal(Game.SwitchListDisplay.Both, Game.s_switchListDisplay);
    }

    [Fact]
    public void PlayerEditorOpensOnRequestSavesEachChangeAndCloses()
    {
        Game game = GameRun.StartMatch(3);
        // The hair items' materials, as Resources holds them.
        foreach (string m in new[] { "HairShort/DefaultMaterial", "HairShort/Red", "HairLong/DefaultMaterial" })
            AssetRegistry.Resource("Materials/Skinning/SGL_Hair/" + m, () => new Material(Shader.Find("Lit")) { name = m.Split('/')[1] });
        SoccerDebug.Execute("Toggle Player Editor");
        Assert.True(GameRun.StepUntil(() => PlayerEditor.Instance != null && PlayerEditor.Instance.player != null, 120));
        Boot.Step(2);
        Assert.Contains("Player Editor/DropDown(Clone)/Label: \"HairShort\"", Boot.Screen());

        // Deleted first so the lines read below come only from this editor's saves.
        string file = Path.Combine(Application.streamingAssetsPath, "teams", "player_t1_p0.dat");   // the kicker's: BLUE's ace
        File.Delete(file);
        TMP_Dropdown[] dropdowns = Object.FindObjectsByType<TMP_Dropdown>(FindObjectsSortMode.None);
        // The second option of the material dropdown is Red, and the change is expected on disk
        // within two frames.
        dropdowns.First(d => d.captionText.text == "DefaultMaterial").value = 1;
        Boot.Step(2);
        Assert.Contains("Red", File.ReadAllLines(file));
        TMP_Dropdown hair = dropdowns.First(d => d.captionText.text == "HairShort");
        hair.value = 1;                                   // as a click on the second option
        Boot.Step(2);
        Transform skin = PlayerEditor.Instance.player.transform.Find("Skinning/SGL_Hair");
        Assert.True(skin.Find("HairLong").gameObject.activeSelf);
        Assert.False(skin.Find("HairShort").gameObject.activeSelf);
        string[] lines = File.ReadAllLines(file);
        // The line after a hair name holds its material, so switching to HairLong writes
        // DefaultMaterial rather than carrying Red over.
        Assert.Equal("DefaultMaterial", lines[System.Array.IndexOf(lines, "HairLong") + 1]);   // its own material

        SoccerDebug.Execute("Toggle Player Editor");
        Boot.Step(5);
        File.Delete(file);
        Assert.Null(PlayerEditor.Instance);
        Assert.False(SceneManager.GetSceneByName("PlayerEditor").isLoaded);
        Assert.Equal(SceneManager.GetSceneByName("SKScene"), SceneManager.GetActiveScene());

        // With no last ball owner (as before anyone has had the ball) it opens on the first team's first player.
        SoccerDebug.Execute("Toggle Player Editor");
        // m_lastOwner is cleared on every polled frame so the editor cannot open on the kicker.
        Assert.True(GameRun.StepUntil(() => { game.m_lastOwner = null; return PlayerEditor.Instance?.player != null; }, 120));
        Assert.Equal("t0_p0", PlayerEditor.Instance.getFileName());
        File.Delete(Path.Combine(Application.streamingAssetsPath, "teams", "player_t0_p0.dat"));
    }

    [Fact]
    public void FormationLabEditSavesTheSpotThatDisplayAndTheMatchReadBack()
    {
        string file = Path.Combine(Application.streamingAssetsPath, "formation.dat");
        // Kept so the finally block can restore the file whatever the test does.
        string saved = File.ReadAllText(file);
        try
        {
            GameRun.Start("FormationLabEdit");
            Boot.Step(2);
            FormationEditor lab = Object.FindAnyObjectByType<FormationEditor>();
            // Holding RightArrow for twenty frames moves the selected marker, index 9, the Player9
            // spot of F442 attacking in ATK3.
            Keys.Press("RightArrow");
            Boot.Step(20);
            Keys.ReleaseAll();
            Boot.Step(2);
            Vector3 marker = lab.blues[9].transform.position;
            var key = (FormationManager.Formation.F442, FormationManager.TeamState.Attacking, FormationManager.FieldZone.ATK3, FormationManager.PlayerRole.Player9);

            GameRun.Start("FormationLab");                // a fresh FormationManager reads the file
            Boot.Step(2);
            FormationManager.PlayerPosition spot = FormationManager.Instance.formationData[key];
            // The file holds normalised spots, x over 420 and z over 200; a marker at x = 210 is
            // saved as 0.5.
            Assert.Equal(marker.x / 420f, spot.x, 4);
            Assert.Equal(marker.z / 200f, spot.z, 4);
            lab = Object.FindAnyObjectByType<FormationEditor>();
            lab.ball.transform.position = new Vector3(-230f, 0f, 0f);   // ATK3 for red, who attacks -x
            Boot.Step(1);
            // Red's spot is the mirror image on both axes; spot.x = 0.5 puts red's Player9 at x =
            // -210.
            Assert.Equal(new Vector3(-spot.x * 420f, 0f, -spot.z * 200f), lab.reds[9].transform.position);
        }
        finally { File.WriteAllText(file, saved); }
    }

    [Fact]
    public void FieldMonitorLabShowsATabsSlidersBoundToTheFields()
    {
        GameRun.Start("FieldMonitorLab");
        Boot.Step(2);
        string screen = Boot.Screen();
        Assert.Contains("TabButton(Clone)/Text: \"Alex\"", screen);
        // Only the first tab, Alex, is shown at start, with no sliders until a tab is opened.
        Assert.DoesNotContain("Slider(Clone)", screen);
        Object.FindObjectsByType<Button>(FindObjectsSortMode.None).First(b => b.GetComponentInChildren<TextMeshProUGUI>().text == "Sam").onClick.Invoke();
        Boot.Step(1);
        screen = Boot.Screen();
        Assert.Contains("Slider(Clone)/Label: \"health\"", screen);
        Assert.Contains("Slider(Clone)/Label: \"distance\"", screen);
        Assert.DoesNotContain("\"speed\"", screen);
        TestValues values = Object.FindAnyObjectByType<TestValues>();
        Slider health = Object.FindObjectsByType<Slider>(FindObjectsSortMode.None).First(s => s.GetComponentInChildren<TextMeshProUGUI>().text == "health");
        // The tolerance allows for the slider's step between the field value and the displayed
        // one.
        Assert.True(Mathf.Abs(values.health - health.value) < 0.11f);
        values.distance = 150f;                           // past the slider's range, and kept
        Boot.Step(1);
        Assert.Equal(150f, values.distance);
    }

    [Fact]
    public void MatchHoldsTheFieldMonitorAndFreeFlyCamera()
    {
        Game game = GameRun.StartMatch(3);

        FieldMonitorManager monitor = Object.FindAnyObjectByType<FieldMonitorManager>();
        // Fields join a Game tab whose panel stays hidden until its tab button is clicked.
        monitor.AddFieldToMonitor(game, "GAME_TIME", "Game");
        monitor.AddFieldToMonitor(game, "m_ballLauncher", "Game");   // unset
        Boot.Step(1);
        Assert.DoesNotContain("GAME_TIME", Boot.Screen());
        monitor.tabsContainer.GetComponentInChildren<Button>().onClick.Invoke();
        Boot.Step(1);
        Assert.Contains("Tools/Tab Content/GamePanel/GAME_TIMEText: \"GAME_TIME: 90\"", Boot.Screen());
        // An unset reference prints as nothing after the colon.
        Assert.Contains("Tools/Tab Content/GamePanel/m_ballLauncherText: \"m_ballLauncher: \"", Boot.Screen());

        Transform freeFly = GameObject.Find("Scene View Camera").transform;
        Vector3 start = freeFly.position;
        Keys.Press("UpArrow");
        Boot.Step(60);
        Keys.ReleaseAll();
        // Sixty frames of UpArrow move the camera five units, checked to one decimal place.
        Assert.Equal(5f, Vector3.Distance(start, freeFly.position), 1);
    }

    [Fact]
    public void TheSidelineShotTakesALooseBall()
    {
        Game game = GameRun.StartMatch(3);
        // With no owner, the sideline shot credits team1's first player as last to touch and sends
        // the ball along z at 15.
        game.setBallOwner(null);
        SoccerDebug.Execute("Shoot At Sideline");
        Assert.Same(game.team1.players[0], game.m_lastToTouch);
        Assert.Equal(15f, game.getBallVelocity().z);
    }

    [Fact]
    public void GoalDetectionReportsAndTheGkBatteryRecordsDivesAndShots()
    {
        Directory.CreateDirectory("Temp");
        string shots = "Temp/gk_shots.log";
        // Deleted so every line read below belongs to this run.
        File.Delete(shots);
        GameRun.StartMatch(3);
        // Waits for the summary line that the detection test logs after its five cases.
        List<string> log = LogFrom(() => SoccerDebug.Execute("Test Goal Detection"), 1200, "Results:");
        Assert.Contains("Results: 5 PASS, 0 FAIL out of 5", log);

        // Stops at the fifth of the 32 battery shots, whose dive is also recorded in
        // GKDiveLab.dives and in the shots log.
        log = LogFrom(() => SoccerDebug.Execute("GK Battery"), 1200, "[GKBattery] 5/32");
        Assert.Contains(log, l => l.StartsWith("[GKBattery] 5/32 'low left post 14m': SAVED") && l.Contains("dive=gk_dive_left"));
        Assert.Equal("gk_dive_left", GKDiveLab.dives[0].anim);
        Assert.Contains(File.ReadAllLines(shots), l => l.Contains("threatSeen=Y dive=gk_dive_left") && l.Contains("outcome=CONTACT"));
    }
}
