using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Jobs 18-21: match recording and instant replay, replay files, headless replay, the replay determinism test.
public class ReplayTests : System.IDisposable
{
    Application.LogCallback m_logHandler;

    public void Dispose()
    {
        Application.logMessageReceived -= m_logHandler;
    }

    static string ReplayDir => Path.Combine(GameRun.DataDir, "replays");

    static void Press(string control)
    {
        Keys.Tap(control);
        Boot.Step(2);
    }

    static void Reach(System.Func<bool> cond, int max = 3000) => Assert.True(GameRun.StepUntil(cond, max));

    // From the splash: 1P VS CPU, the first team and stage, then a match of 10 s of play until play is live.
    static void ToMatch()
    {
        GameRun.Start();
        GameRun.Reach(SKMain.State.Intro);
        Boot.Step(30);
        Press("Return");
        GameRun.Reach(SKMain.State.TitleScreen);
        Boot.Step(30);
        Press("Return");
        Press("A");
        GameRun.Reach(SKMain.State.SelectScreen);
        Boot.Step(30);
        Press("A");
        GameRun.Reach(SKMain.State.StageSelect);
        Boot.Step(30);
        Press("A");
        Reach(() => Game.Instance != null);
        Assert.Equal(Game.GameState.INIT, Game.Instance.m_state);
        Game.s_remainingTime = 10;
        Reach(() => Game.Instance.m_state == Game.GameState.INGAME && SoccerPlayer.s_controlsActive);
    }

    // A match played to its final whistle (player 1 presses A each half second): its file.
    static string RecordMatch()
    {
        ToMatch();
        ToMatchEnd();
        return Directory.GetFiles(ReplayDir).Single();
    }

    static void ToMatchEnd()
    {
        for (int i = 0; i < 100 && SKMain.Instance.m_state == SKMain.State.Ingame; i++)
        {
            Keys.Tap("A");
            Boot.Step(30);
        }
        Assert.NotEqual(SKMain.State.Ingame, SKMain.Instance.m_state);
    }

    List<string> CaptureLog(LogType type)
    {
        var log = new List<string>();
        m_logHandler = (msg, trace, t) => { if (t == type) log.Add(msg); };
        Application.logMessageReceived += m_logHandler;
        return log;
    }

    // Job 18: the match records to replays/G###_<time>.sfr, closed at its end; L2 + Left opens the
    // instant replay: Left steps back (repeating when held), Right steps, A plays and pauses, C tags,
    // D records a voice tag, Start resumes the match, which goes on recording into the same file.
    [Fact]
    public void MatchRecordsToItsFileAndTheInstantReplayStepsPlaysAndTags()
    {
        ToMatch();
        Boot.Step(200);
        Reach(() => Game.Instance.m_state == Game.GameState.INGAME);
        Keys.Tap("W");
        Keys.Tap("LeftArrow");
        Reach(() => GameRecorder.IsRewind, 3);
        int entry = GameRecorder.EntryFrame;
        Assert.Equal(entry, GameRecorder.CurrentFrame);
        Boot.Step(2);
        Keys.Tap("LeftArrow", 20);
        Boot.Step(22);
        Assert.Equal(entry - 9, GameRecorder.CurrentFrame);
        Press("RightArrow");
        Assert.Equal(entry - 8, GameRecorder.CurrentFrame);
        Press("A");
        Boot.Step(4);
        Press("A");
        int tagged = GameRecorder.CurrentFrame;
        Assert.InRange(tagged, entry - 6, entry);
        Boot.Step(3);
        Assert.Equal(tagged, GameRecorder.CurrentFrame);

        Press("D");
        Press("A");
        Press("S");
        Press("F");
        Boot.Step(30);
        Press("F");
        Assert.True(GameRecorder.HasTagOnFramePublic(tagged, GameRecorder.QuickTags[0]));
        Assert.Contains(GameRecorder.Tags, t => t.frame == tagged && t.audio?.Length >= 16000 / 2);
        Press("D");                                       // Start leaves with the tag panel open
        Press("Return");
        Assert.False(GameRecorder.IsActive);
        Assert.DoesNotContain("TagPanel/", Boot.Screen());

        ToMatchEnd();
        string file = Directory.GetFiles(ReplayDir).Single();
        Assert.Matches(@"G001_\d{8}_\d{6}\.sfr$", file);
        Assert.Equal(1, PlayerPrefs.GetInt("GameIndex"));

        // All of the match loads back, past the instant replay, with both tags once each.
        Assert.True(SKMain.Instance.playReplayFile(file));
        Reach(() => GameRecorder.IsReplay);
        Assert.True(GameRecorder.EntryFrame > entry + 300);
        Assert.Equal(2, GameRecorder.Tags.Count);
        Assert.True(GameRecorder.HasTagOnFramePublic(tagged, GameRecorder.QuickTags[0]));
        Assert.Contains(GameRecorder.Tags, t => t.frame == tagged && t.audio?.Length >= 16000 / 2 && t.audio.Any(s => s != 0f));
        // R2 seeks to the next tag, where the voice tag plays.
        Press("R");
        Assert.Equal(tagged, GameRecorder.CurrentFrame);
        Assert.True(GameObject.Find("RewindAudio").GetComponent<AudioSource>().isPlaying);
    }

    // Job 19: a replay file starts its own match (teams, mode, stadium), the viewer plays it to its
    // last frame along its keyframes, and Start leaves to the title without writing another file.
    [Fact]
    public void AReplayFileStartsItsMatchPlaysToItsEndAndStartLeavesToTheTitle()
    {
        string file = RecordMatch();
        var written = File.GetLastWriteTimeUtc(file);
        int team1 = SelectScreen.currentPos1, team2 = SelectScreen.currentPos2;
        string stadium = SKMain.s_stadiumName;
        SelectScreen.currentPos1 = SelectScreen.currentPos2 = 4;
        SKMain.s_stadiumName = null;
        var errors = CaptureLog(LogType.Error);

        GameRecorder.s_buildTruthTable = true;
        Assert.True(SKMain.Instance.playReplayFile(file));
        Reach(() => GameRecorder.IsReplay);
        Assert.Same(SKMain.Instance.playableTeams[team1], Game.Instance.team1.scriptableObject);
        Assert.Same(SKMain.Instance.playableTeams[team2], Game.Instance.team2.scriptableObject);
        Assert.Equal(stadium, Game.Instance.m_currentStadiumName);
        Assert.Equal(GameRecorder.OldestFrame, GameRecorder.CurrentFrame);
        Reach(() => GameRecorder.CurrentFrame == GameRecorder.EntryFrame, 6000);
        Assert.Empty(errors);

        GameRecorder.s_buildTruthTable = false;
        Assert.True(GameRecorder.HasTruthTable);
        Press("Return");
        GameRun.Reach(SKMain.State.TitleScreen);
        Reach(() => !UnityEngine.SceneManagement.SceneManager.GetSceneByName("SKScene").isLoaded);
        Assert.False(GameRecorder.IsActive);
        Assert.False(GameRecorder.HasTruthTable);          // the next match seeks without it
        Assert.Equal(file, Directory.GetFiles(ReplayDir).Single());
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));
    }

    // Job 20: -replay plays the newest recorded match with no input and quits with 0, or with 2
    // when there is none, started as the player starts the game.
    [Fact]
    public void ReplayArgumentPlaysTheNewestRecordedMatchThenQuits()
    {
        RecordMatch();
        var (code, output) = RunPlayer(GameRun.DataDir);
        Assert.Equal(0, code);
        Assert.Contains("[HeadlessReplay] PASS", output);
        Assert.Single(Directory.GetFiles(ReplayDir));

        string empty = Path.Combine(GameRun.DataDir, "empty");
        Directory.CreateDirectory(empty);
        Assert.Equal(2, RunPlayer(empty).code);
    }

    // A match paused and resumed twice, with Start (Game) and with B (the pause menu), replays with -replay
    // as recorded, with no DRIFT.
    [Fact]
    public void AMatchPausedAndResumedTwiceReplaysWithoutDrift()
    {
        ToMatch();
        foreach (string resume in new[] { "Return", "S" })
        {
            Boot.Step(100);
            Press("Return");
            Assert.Equal(Game.GameState.PAUSE, Game.Instance.m_state);
            Boot.Step(30);
            Press(resume);
            Assert.NotEqual(Game.GameState.PAUSE, Game.Instance.m_state);
        }
        ToMatchEnd();
        var (code, output) = RunPlayer(GameRun.DataDir);
        Assert.Equal(0, code);
        Assert.DoesNotContain("DRIFT", output);
    }

    // The built player (stubs/Player, referenced by the tests so it is built beside them).
    static (int code, string output) RunPlayer(string data)
    {
        string dll = Path.Combine(System.AppContext.BaseDirectory, "Player.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --frames 10000 --data \"{data}\" -replay")
            { RedirectStandardOutput = true, UseShellExecute = false };
        using var player = Process.Start(start);
        string output = player.StandardOutput.ReadToEnd();
        player.WaitForExit();
        return (player.ExitCode, output);
    }

    // Job 21: executed in a live match, the debug entry waits for a replay; loaded, the replay plays
    // four times and the verdict is logged once, though each run passes the straight-to-game READY, where
    // SoccerDebug.Run requests the entry again once it is selected.
    [Fact]
    public void ReplayDeterminismTestPlaysTheLoadedReplayFourTimesAndLogsItsVerdict()
    {
        GameRun.Start();
        SKMain.s_straightToGame = true;
        Reach(() => Game.Instance != null);
        Game.s_remainingTime = 10;
        Reach(() => Game.Instance.m_state == Game.GameState.INGAME);
        SoccerDebug.Execute("Replay Determinism Test");
        ToMatchEnd();
        var log = CaptureLog(LogType.Log);
        SKMain.Instance.playReplayFile(Directory.GetFiles(ReplayDir).Single());
        Reach(() => log.Any(l => l.Contains("=== STARTING ===")));
        SoccerDebug.Select("Replay Determinism Test");
        bool done = GameRun.StepUntil(() => log.Any(l => l.Contains(">>>")), 4 * 6000);
        Boot.Step(300);
        SoccerDebug.current = null;
        Assert.True(done);
        Assert.Single(log, l => l.Contains("=== STARTING ==="));
        Assert.Equal(3, log.Count(l => l.Contains("vs 1: IDENTICAL")));
        Assert.Contains("[ReplayDetermTest] >>> ALL 3 REPLAYS IDENTICAL TO RUN 1 — DETERMINISTIC <<<", log);
        Assert.Equal(GameRecorder.EntryFrame, GameRecorder.CurrentFrame);
    }

    // The .sfr file carries the match setup, every input, the keyframes, the tags and the frame
    // range; a file of another Compat version is refused, in either format.
    [Fact]
    public void SfrFileRoundTripsAndAnotherCompatIsRefused()
    {
        ToMatch();
        Reach(() => GameRecorder.s_frameCount == 300);
        GameSnapshotData keyframe = GameSnapshot.Capture(Game.Instance);
        Boot.Step(60);
        var inputs = Enumerable.Range(0, GameRecorder.GetInputCount()).Select(i => GameRecorder.GetInputAt(i).Value).ToList();
        GameRecorder.AddTagPublic(120, "Other");
        string file = GameRecorder.ExportReplay();

        GameRecorder.LoadedReplay replay = GameRecorder.LoadReplayFile(file);
        Assert.Equal(1, replay.gameIndex);
        Assert.Equal((SelectScreen.currentPos1, SelectScreen.currentPos2), (replay.team1Index, replay.team2Index));
        Assert.Equal((SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, false, false), (replay.gameType, replay.matchMode, replay.cupActive, replay.straightToGame));
        Assert.Equal(Game.Instance.m_currentStadiumName, replay.stadiumName);

        SKMain.Instance.playReplayFile(file);
        Reach(() => GameRecorder.IsReplay);
        Assert.Equal((inputs[0].frame, inputs[inputs.Count - 1].frame), (GameRecorder.OldestFrame, GameRecorder.EntryFrame));
        Assert.Equal(inputs.Count, GameRecorder.GetInputCount());
        for (int i = 0; i < inputs.Count; i++)
        {
            var loaded = GameRecorder.GetInputAt(i).Value;
            Assert.Equal(inputs[i].frame, loaded.frame);
            Assert.Equal(inputs[i].controllers, loaded.controllers);
        }
        Assert.True(GameRecorder.HasTagOnFramePublic(120, "Other"));
        GameRecorder.StepToNextStateChangePublic(Game.Instance);
        Assert.Equal(300, GameRecorder.CurrentFrame);
        Assert.Null(SnapshotDiff.FirstDifference(keyframe, GameSnapshot.Capture(Game.Instance), true));

        byte[] bytes = File.ReadAllBytes(file);
        Assert.Equal(global::Version.Compat, Encoding.UTF8.GetString(bytes, 14, 4));
        bytes[17]++;
        File.WriteAllBytes(file, bytes);
        Assert.Null(GameRecorder.LoadReplayFile(file));
        using (var gz = new GZipStream(File.Create(file), CompressionMode.Compress))
            gz.Write(Encoding.UTF8.GetBytes("{\"compat\":\"0.1\",\"gameIndex\":7}"));
        Assert.Null(GameRecorder.LoadReplayFile(file));
    }
}
