using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game in-process with the player's boot code (UnityEngine.StandIn.Boot), in a fresh data folder.
static class GameRun
{
    public static string DataDir;

    public static void Start(string scene = "Boot")
    {
        DataDir = Path.Combine(Path.GetTempPath(), "sf-tests", Guid.NewGuid().ToString("N"));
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
