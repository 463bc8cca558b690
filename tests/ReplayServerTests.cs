/*
 * Runs ReplayUploader and ReplayBrowser against an in-process replay server and checks that the
 * stored or downloaded file matches the recorded replay byte for byte. Each test boots a match
 * through PlayMatch, which points the uploader at this instance's port. The server runs only once
 * a test calls StartServer, so the down-server test can record first and start it later. Dispose
 * stops the server only if a test started it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// ReplayUploader and ReplayBrowser against the replay server stand-in (stubs/ReplayServer), run in-process
// on a free loopback port that PlayerPrefs "ReplayServerURL" points at.
public class ReplayServerTests : IDisposable
{
    readonly string m_serverDir = Path.Combine(Path.GetTempPath(), "sf-tests", "server-" + Guid.NewGuid().ToString("N"));
    readonly int m_port;
    Microsoft.AspNetCore.Builder.WebApplication m_server;

    public ReplayServerTests()
    {
        // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so the
        // server can bind that port later.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        m_port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
    }

    public void Dispose()
    {
        m_server?.StopAsync().Wait();
    }

    void StartServer() => m_server = ReplayServer.Start(m_port, m_serverDir, ReplayUploader.UploadSecret, ReplayUploader.ReadSecret);

    /// <summary>
    /// The tests expect the first upload to a fresh server folder to be stored under id 1.
    /// </summary>
    string Stored(int id) => Path.Combine(m_serverDir, id + ".sfr");

    // Replies come in real time, so the wait is in seconds of real time, stepping frames meanwhile.
    static bool StepUntil(Func<bool> cond, double seconds)
    {
        var sw = Stopwatch.StartNew();
        // Each pass steps one frame with no sleep, so many frames run per real second.
        while (sw.Elapsed.TotalSeconds < seconds)
        {
            Boot.Step();
            if (cond()) return true;
        }
        return false;
    }

    // Boots, plays a short match to its final whistle and returns the replay file it left.
    string PlayMatch()
    {
        GameRun.Start();
        // This is set after GameRun.Start, so it replaces the unreachable URL written to the fresh
        // PlayerPrefs.
        ReplayUploader.ServerURL = $"http://127.0.0.1:{m_port}{ReplayServer.BasePath}";
        SKMain.s_straightToGame = true;
        Assert.True(GameRun.StepUntil(() => Game.Instance != null && Game.Instance.m_state == Game.GameState.INGAME, 1200));
        Boot.Step(600);
        SoccerDebug.Execute("Instant Game End");
        Assert.True(GameRun.StepUntil(() => Game.Instance == null || Game.Instance.gameEnded, 1200));
        // Taking [0] relies on the fresh data folder holding this one match's G*.sfr.
        return Directory.GetFiles(Path.Combine(GameRun.DataDir, "replays"), "G*.sfr")[0];
    }

    [Fact]
    public void TheReplayOfAMatchIsUploadedToTheServer()
    {
        StartServer();
        string replay = PlayMatch();
        // Holding the file with FileShare.None for two frames makes the uploader's first read
        // fail. The next line checks that failure as Error before Retry.
        using (File.Open(replay, FileMode.Open, FileAccess.Read, FileShare.None))   // not readable on the first try
            Boot.Step(2);
        Assert.Equal(ReplayUploader.State.Error, ReplayUploader.CurrentState);
        ReplayUploader.Retry();
        Assert.True(StepUntil(() => ReplayUploader.QueueCount == 0 && File.Exists(Stored(1)), 20));
        Assert.Equal(File.ReadAllBytes(replay), File.ReadAllBytes(Stored(1)));
    }

    [Fact]
    public void TestUriReplayDownloadsTheReplayByIdAndPlaysIt()
    {
        StartServer();
        string replay = PlayMatch();
        Assert.True(StepUntil(() => File.Exists(Stored(1)), 20));
        string idFile = Path.Combine(Application.dataPath, "..", "Temp", "uri_replay_id.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(idFile));
        File.WriteAllText(idFile, "1");
        SoccerDebug.Execute("Test URI Replay");
        Assert.True(StepUntil(() => GameRecorder.IsReplay, 20));
        string saved = Path.Combine(GameRun.DataDir, "replays", "server_1.sfr");
        Assert.Equal(File.ReadAllBytes(replay), File.ReadAllBytes(saved));
    }

    [Fact]
    public void WithTheServerDownTheUploadStaysQueuedAndSucceedsOnceItIsBack()
    {
        string replay = PlayMatch();
        Assert.True(StepUntil(() => ReplayUploader.CurrentState == ReplayUploader.State.Error, 20));
        Assert.Equal(1, ReplayUploader.QueueCount);
        StartServer();
        // The next try comes RETRY_INTERVAL (60 s) of game time later.
        Assert.True(StepUntil(() => ReplayUploader.CurrentState == ReplayUploader.State.Success, 120));
        Assert.Equal(0, ReplayUploader.QueueCount);
        Assert.Equal(File.ReadAllBytes(replay), File.ReadAllBytes(Stored(1)));
    }
}
