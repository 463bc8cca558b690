using System;
using System.IO;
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
