using System;
using System.IO;
using System.Reflection;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game in-process with the player's boot code (UnityEngine.StandIn.Boot), in a fresh data folder
// whose PlayerPrefs point the replay server at this machine (nothing listens there), with the game's statics reset.
static class GameRun
{
    public static string DataDir;

    public static void Start(string scene = "Boot")
    {
        DataDir = Path.Combine(Path.GetTempPath(), "sf-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, "PlayerPrefs.txt"), "s\tReplayServerURL\thttp://127.0.0.1:9/dradavex/api/replays\n");
        Game.ResetForTest();
        GameRecorder.ResetForTest();
        SFInput.ResetForTest();
        HeadlessReplay.ResetForTest();
        DeterministicRandom.ResetForTest();
        DeterminismTest.ResetForTest();
        ReplayDeterminismTest.ResetForTest();
        Haoh.ResetForTest();
        SplashScript.ResetForTest();
        SelectScreen.ResetForTest();
        Boot.Start(typeof(GameBootstrap).Assembly, DataDir, scene);
    }

    // A match with the given seed, started as the title menu starts one (1P vs CPU unless told), up to the given state.
    public static Game StartMatch(int seed, Game.GameState state = Game.GameState.INGAME, SKMain.MatchMode mode = SKMain.MatchMode.PvCPU)
    {
        Start();
        Game.s_matchSeedOverride = seed;
        Assert.True(StepUntil(() => SKMain.Instance != null, 600));
        SKMain.s_matchMode = mode;
        SKMain.Instance.requestedState = SKMain.State.Ingame;
        Assert.True(StepUntil(() => Game.Instance != null && Game.Instance.m_state == state, 1200));
        return Game.Instance;
    }

    // Steps frames until SKMain is in the given state with its scene loaded.
    public static void Reach(SKMain.State state, int max = 2400)
    {
        FieldInfo loading = typeof(SKMain).GetField("loadingInProgress", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.True(StepUntil(() => SKMain.Instance != null && SKMain.Instance.m_state == state && !(bool)loading.GetValue(SKMain.Instance), max));
    }

    // Steps frames until cond holds (checked after each frame); false if it never did within max frames.
    public static bool StepUntil(Func<bool> cond, int max)
    {
        for (int i = 0; i < max; i++)
        {
            Boot.Step();
            if (cond()) return true;
        }
        return false;
    }
}
