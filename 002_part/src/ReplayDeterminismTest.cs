using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Replay determinism test (debug entry "Replay Determinism Test"): plays the loaded replay
/// NUM_RUNS times from its oldest frame on the recorded inputs, one frame per update, and compares
/// every frame of each later run with run 1. GameRecorder meanwhile checks each frame against the
/// recorded keyframes (or its truth table) and logs any DRIFT.
/// </summary>
public static class ReplayDeterminismTest
{
    private const int NUM_RUNS = 4;

    private static bool s_triggered;
    private static bool s_active;
    private static int s_run;
    private static int s_frame;
    private static List<GameSnapshotData> s_reference;
    private static string s_firstDiff;
    private static int s_divergent;

    /// <summary>Reset cross-test state between test runs.</summary>
    public static void ResetForTest()
    {
        s_triggered = false;
        s_active = false;
        s_run = 0;
        s_frame = 0;
        s_reference = null;
        s_firstDiff = null;
        s_divergent = 0;
    }

    public static void TriggerTest()
    {
        // Ignored while it runs: each run passes the replay's READY frame, where SoccerDebug.Run may
        // request it again.
        if (s_active) return;
        s_triggered = true;
    }

    /// <summary>Called from Game.GameUpdate; true when the test takes the frame.</summary>
    public static bool Step(Game game)
    {
        if (s_triggered)
        {
            // The request waits until a replay plays (SKMain.playReplayFile, e.g. "Test URI Replay").
            if (!GameRecorder.IsReplay || GameRecorder.GetInputCount() == 0) return false;
            s_triggered = false;
            Debug.Log($"[ReplayDetermTest] === STARTING === {NUM_RUNS} runs of frames {GameRecorder.OldestFrame}-{GameRecorder.EntryFrame}, {GameRecorder.GetInputCount()} recorded inputs, truth table: {(GameRecorder.HasTruthTable ? "yes" : "no")}");
            GameRecorder.s_fullDiffDone = false;
            s_reference = new List<GameSnapshotData>();
            s_divergent = 0;
            s_run = 0;
            s_active = true;
            StartRun(game);
            return true;
        }

        if (!s_active) return false;

        if (GameRecorder.CurrentFrame < GameRecorder.EntryFrame)
        {
            GameRecorder.TickOneFramePublic(game);
            var snapshot = GameSnapshot.Capture(game);
            if (s_run == 0)
                s_reference.Add(snapshot);
            else if (s_firstDiff == null)
            {
                string diff = s_frame < s_reference.Count ? SnapshotDiff.FirstDifference(s_reference[s_frame], snapshot, true) : "run is longer than run 1";
                if (diff != null) s_firstDiff = $"frame {GameRecorder.CurrentFrame}: {diff}";
            }
            s_frame++;
            return true;
        }

        // The run reached the last recorded frame.
        if (s_run == 0)
            Debug.Log($"[ReplayDetermTest] Run 1/{NUM_RUNS} done — {s_frame} frames (reference)");
        else if (s_firstDiff != null || s_frame != s_reference.Count)
        {
            s_divergent++;
            Debug.Log($"[ReplayDetermTest] Run {s_run + 1} vs 1: DIVERGES at {s_firstDiff ?? $"its end ({s_frame} frames vs {s_reference.Count})"}");
        }
        else
            Debug.Log($"[ReplayDetermTest] Run {s_run + 1} vs 1: IDENTICAL ({s_frame} frames)");

        s_run++;
        if (s_run < NUM_RUNS)
        {
            StartRun(game);
            return true;
        }

        int compared = NUM_RUNS - 1;
        if (s_divergent == 0)
            Debug.Log($"[ReplayDetermTest] >>> ALL {compared} REPLAYS IDENTICAL TO RUN 1 — DETERMINISTIC <<<");
        else
            Debug.Log($"[ReplayDetermTest] >>> {compared - s_divergent}/{compared} identical, {s_divergent}/{compared} divergent <<<");
        s_active = false;
        s_reference = null;
        return false;
    }

    /// <summary>Seeks back to the oldest recorded frame, keyframe by keyframe.</summary>
    private static void StartRun(Game game)
    {
        while (GameRecorder.CurrentFrame > GameRecorder.OldestFrame)
        {
            int before = GameRecorder.CurrentFrame;
            GameRecorder.StepToPreviousStateChangePublic(game);
            if (GameRecorder.CurrentFrame == before) break;
        }
        s_frame = 0;
        s_firstDiff = null;
    }
}
