/*
 * Checks save states both inside a live match and through SaveStateManager directly. The checks
 * cover saving from the Shift+F1 dialog, loading from the pause page, and the determinism run that
 * a trigger file starts from a quicksave. They also cover how names become file names, how the
 * list is ordered, and the dialog's suggested and blank names. Saves are written under
 * GameRun.DataDir/SaveStates and read back with Load and ListAll. Tap steps two frames after each
 * key so it has taken effect before the next check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs 16-17: save states (Shift+F1 dialog, the Load State page, SaveStates/<name>.json) and the determinism test.
public class SaveStateTests
{
    static void Tap(string key) { Keys.Tap(key); Boot.Step(2); }

    [Fact]
    public void AStateSavedWithShiftF1LoadsBackFromTheLoadStatePageAsPlayResumes()
    {
        Game g = GameRun.StartMatch(7);
        Boot.Step(60);
        // Shift is held only around the F1 tap; later, F1 alone opens the pause page instead of
        // the dialog.
        Keys.Press("LeftShift");
        Tap("F1");
        Keys.Release("LeftShift");
        Assert.True(g.m_saveStateUI.IsOpen);
        // The clock read right after the dialog opens must be unchanged 30 frames later.
        float clock = Game.s_remainingTime;               // play holds behind the dialog
        Boot.Step(30);
        Assert.Equal(clock, Game.s_remainingTime);
        // Two Tabs and Return confirm the suggested name, save_001, which is the first free
        // number.
        Tap("Tab");
        Tap("Tab");
        Tap("Return");
        Assert.False(g.m_saveStateUI.IsOpen);
        Assert.True(File.Exists(Path.Combine(GameRun.DataDir, "SaveStates", "save_001.json")));
        // The snapshot is read back from disk, so the later load is compared with exactly what was
        // written.
        GameSnapshotData saved = SaveStateManager.Load("save_001");

        Boot.Step(120);
        // 120 frames of play must take the clock more than a second below the saved value, so that
        // restoring it is visible.
        Assert.True(Game.s_remainingTime < saved.remainingTime - 1f);
        Tap("F1");
        Assert.Equal(Game.GameState.PAUSE, g.m_state);
        Assert.Contains("Load State/save_001  (0-0, ", Boot.Screen());
        // A single frame after A is enough for the load and the return to INGAME.
        Keys.Tap("A");
        Boot.Step(1);
        Assert.Equal(Game.GameState.INGAME, g.m_state);
        Assert.Equal(saved.remainingTime, Game.s_remainingTime);
        Assert.Equal(saved.stateTimer, g.m_stateTimer);
        // Players are compared by index, so the saved list must follow the order of
        // Team.allPlayers.
        for (int i = 0; i < Team.allPlayers.Count; i++)
            Assert.Equal(saved.players[i].position, Team.allPlayers[i].m_position);
        // An empty pending-load preference shows that the load was consumed.
        Assert.Equal("", PlayerPrefs.GetString("SaveState_PendingLoad", ""));
    }

    [Fact]
    public void TheTriggerFileReloadsTheQuicksaveTenTimesAndLogsEachRunsVerdict()
    {
        GameRun.StartMatch(7);
        SoccerDebug.Execute("Quicksave");
        var log = new List<string>();
        // Only [DetermTest] lines are kept, and the handler is removed in finally even when the
        // wait fails.
        Application.LogCallback keep = (msg, trace, type) => { if (msg.StartsWith("[DetermTest]")) log.Add(msg); };
        Application.logMessageReceived += keep;
        try
        {
            Directory.CreateDirectory("Temp");
            // The empty trigger file starts the run, and the summary line with >>> must appear
            // within 1400 frames.
            File.WriteAllText("Temp/determinism_trigger.txt", "");
            Assert.True(GameRun.StepUntil(() => log.Any(l => l.Contains(">>>")), 1400));
        }
        finally { Application.logMessageReceived -= keep; }
        Assert.False(File.Exists("Temp/determinism_trigger.txt"));
        // Ten runs report done, and each of runs 3 to 10 is compared with run 2.
        Assert.Equal(10, log.Count(l => l.Contains("/10 done")));
        for (int r = 3; r <= 10; r++)
            Assert.Contains(log, l => l.StartsWith($"[DetermTest] Run {r} vs 2: IDENTICAL"));
    }

    // File names: invalid characters become '_', a blank name is "unnamed"; the list is newest first and skips what does not parse.
    [Fact]
    public void SavesAreFilesNamedAfterTheSaveAndListNewestFirst()
    {
        GameRun.Start();
        string dir = Path.Combine(GameRun.DataDir, "SaveStates");
        // a/b is written as a_b.json and a single space as unnamed.json, but each save keeps its
        // name as given, as Load and ListAll show.
        SaveStateManager.Save(new GameSnapshotData { version = 5, timestamp = "2026-01-02 10:00:00" }, "a/b", "");
        SaveStateManager.Save(new GameSnapshotData { version = 5, timestamp = "2026-01-02 12:00:00" }, " ", "");
        SaveStateManager.Save(new GameSnapshotData { version = 5, timestamp = "2026-01-02 11:00:00" }, "mid", "note");
        // A file that is not JSON is left in the folder, and the list must skip it.
        File.WriteAllText(Path.Combine(dir, "broken.json"), "{ not json");

        Assert.True(File.Exists(Path.Combine(dir, "a_b.json")));
        Assert.True(File.Exists(Path.Combine(dir, "unnamed.json")));
        Assert.Equal("a/b", SaveStateManager.Load("a/b").name);
        // Ordered by timestamp, newest first: the 12 o'clock blank name, then mid at 11, then a/b
        // at 10.
        Assert.Equal(new[] { " ", "mid", "a/b" }, SaveStateManager.ListAll().Select(i => i.name));
        Assert.Equal("note", SaveStateManager.ListAll()[1].comment);
    }

    // The dialog suggests the next number; Escape saves nothing; a blank name saves under the time of day.
    [Fact]
    public void TheSaveDialogSuggestsANameEscapeCancelsAndABlankNameSavesByTheTime()
    {
        GameRun.Start();
        // One existing save makes the suggested name save_002.
        SaveStateManager.Save(new GameSnapshotData { version = 5 }, "first", "");
        // The dialog is built on a bare canvas and opened outside a match; the callback counts how
        // often it closes.
        GameObject go = new GameObject("SaveStateCanvas");
        go.AddComponent<Canvas>();
        SaveStateUI ui = go.AddComponent<SaveStateUI>();
        int closed = 0;

        ui.Open(new GameSnapshotData { version = 5 }, () => closed++);
        Assert.Contains("InputField/TextArea/Text: \"save_002\"", Boot.Screen());
        // Escape closes the dialog and runs the callback but writes nothing, so only first is
        // listed.
        Tap("Escape");
        Assert.False(ui.IsOpen);
        Assert.Equal(1, closed);
        Assert.Single(SaveStateManager.ListAll());

        ui.Open(new GameSnapshotData { version = 5 }, () => closed++);
        // One Backspace per character empties the suggested name before saving.
        for (int i = 0; i < "save_002".Length; i++) Tap("Backspace");
        Tap("Tab");
        Tap("Tab");
        Tap("Return");
        Assert.Equal(2, closed);
        Assert.Matches("^save_[0-9]{6}$", SaveStateManager.ListAll().Single(i => i.name != "first").name);
    }
}
