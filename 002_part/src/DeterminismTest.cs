/*
 * Runs a repeated replay check from the game's update loop: on F12 or when a trigger file appears,
 * it loads the quicksave snapshot, records a fixed number of frames, reapplies the same snapshot,
 * and repeats for a set number of runs. Step drives everything as a state machine over shared
 * static fields. DoLoad resets the per-run buffers, RecordFrame appends one summary line and one
 * detailed per-player entry per frame, and Analyze compares the finished runs once all of them are
 * complete. Each summary line includes the random generator's state and a hash of player and bone
 * positions, so any drift in either shows up as a text mismatch.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Automated in-game determinism test.
/// Press F12 (or create Temp/determinism_trigger.txt) to load the quicksave,
/// play for 2 seconds, load again, compare.
/// Results printed to console.
/// </summary>
public static class DeterminismTest
{
    /// <summary>
    /// Number of times the snapshot is applied; Analyze compares runs from the third one onward
    /// against the second.
    /// </summary>
    private const int NUM_LOADS = 10;
    /// <summary>
    /// Each run actually records FRAMES_PER_RUN + 1 lines, because recording starts at frame 0 and
    /// the run ends only after frame 120 has been recorded.
    /// </summary>
    private const int FRAMES_PER_RUN = 120; // 2 seconds at 60fps

    /// <summary>
    /// True from the first load until Analyze finishes; while it is set, further triggers are
    /// ignored.
    /// </summary>
    private static bool s_active;
    private static int s_run;
    private static int s_frame;
    /// <summary>
    /// One list of summary lines per finished run, compared line by line in Analyze.
    /// </summary>
    private static List<List<string>> s_allRuns;
    private static List<string> s_currentRun;
    private static GameSnapshotData s_savedData;

    // Full bone snapshots per frame for comparison
    private static List<List<List<string>>> s_allBoneData; // [run][frame][player]
    private static List<List<string>> s_currentBoneData; // [frame][player]

    /// <summary>Reset cross-test state between test runs.</summary>
    public static void ResetForTest()
    {
        s_active = false;
        s_run = 0;
        s_frame = 0;
        s_allRuns = null;
        s_currentRun = null;
        s_savedData = null;
        s_allBoneData = null;
        s_currentBoneData = null;
    }

    /// <summary>Called from Game.GameUpdate; true when the test takes the frame.</summary>
    public static bool Step(Game game)
    {
        // Check if trigger file was touched (from test runner script)
        bool fileTrigger = System.IO.File.Exists("Temp/determinism_trigger.txt");
        // The file is deleted on every call, so touching it during an active test just consumes it
        // without starting a new one.
        if (fileTrigger) System.IO.File.Delete("Temp/determinism_trigger.txt");

        if (!s_active && (Input.GetKeyDown(KeyCode.F12) | fileTrigger))
        {
            // Start test: load quicksave
            s_savedData = SaveStateManager.Load("quicksave");
            if (s_savedData == null)
            {
                Debug.LogWarning("[DetermTest] No quicksave found. Press L2 first.");
                return false;
            }
            Debug.Log("[DetermTest] === STARTING ===");
            s_allRuns = new List<List<string>>();
            s_allBoneData = new List<List<List<string>>>();
            s_run = 0;
            s_active = true;
            // The frame that applies the snapshot is reported as taken, so the caller can skip its
            // normal update for that frame.
            return DoLoad(game);
        }

        if (!s_active) return false;

        // Incremented before recording, so the first frame recorded after a load is frame 0.
        s_frame++;
        RecordFrame(game);

        if (s_frame >= FRAMES_PER_RUN)
        {
            // The finished run's buffers are stored by reference; DoLoad creates fresh lists
            // rather than clearing these.
            s_allRuns.Add(s_currentRun);
            s_allBoneData.Add(s_currentBoneData);
            Debug.Log($"[DetermTest] Run {s_run + 1}/{NUM_LOADS} done — {s_currentRun.Count} frames");
            s_run++;

            if (s_run >= NUM_LOADS)
            {
                // Analyze runs on the frame that completes the last run, and the test then hands
                // frames back to the game.
                Analyze();
                s_active = false;
                return false;
            }

            return DoLoad(game);
        }

        return false;
    }

    private static bool DoLoad(Game game)
    {
        GameSnapshot.Apply(game, s_savedData);
        s_currentRun = new List<string>();
        s_currentBoneData = new List<List<string>>();
        // Set to -1 so that the increment in the next Step makes the first recorded frame number
        // 0.
        s_frame = -1;
        return true;
    }

    private static void RecordFrame(Game game)
    {
        if (s_frame < 0) return;

        Vector3 ball = game.getBallPosition();
        Vector3 vel = game.getBallVelocity();
        ulong rng = DeterministicRandom.GetState();

        var owner = game.m_ballOwner;

        // Full bone dump for every player
        var all = Team.allPlayers;
        // The compact form (x and z to 3 decimals plus selected bones) is only hashed; missing
        // bones are skipped, so they drop out of the string without leaving a gap.
        var sb = new StringBuilder();
        for (int i = 0; i < all.Count; i++)
        {
            var pl = all[i];
            sb.Append($"{pl.transform.position.x:F3},{pl.transform.position.z:F3}|");
            var anim = pl.m_animPlayer;
            if (anim != null)
            {
                // Hips, feet, hands and head
                var hips = anim.GetBone(HumanBodyBones.Hips);
                var lf = anim.GetBone(HumanBodyBones.LeftFoot);
                var rf = anim.GetBone(HumanBodyBones.RightFoot);
                var lh = anim.GetBone(HumanBodyBones.LeftHand);
                var rh = anim.GetBone(HumanBodyBones.RightHand);
                var head = anim.GetBone(HumanBodyBones.Head);
                if (hips != null) sb.Append($"{hips.position.x:F3},{hips.position.y:F3},{hips.position.z:F3},");
                if (lf != null) sb.Append($"{lf.position.x:F3},{lf.position.y:F3},{lf.position.z:F3},");
                if (rf != null) sb.Append($"{rf.position.x:F3},{rf.position.y:F3},{rf.position.z:F3},");
                if (lh != null) sb.Append($"{lh.position.x:F3},{lh.position.y:F3},{lh.position.z:F3},");
                if (rh != null) sb.Append($"{rh.position.x:F3},{rh.position.y:F3},{rh.position.z:F3},");
                if (head != null) sb.Append($"{head.position.x:F3},{head.position.y:F3},{head.position.z:F3}");
            }
            sb.Append(";");
        }
        // Runs are compared only within the same process, so the string hash stays consistent
        // across them.
        string boneHash = sb.ToString().GetHashCode().ToString();

        // Save full per-player bone data for this frame
        var frameBones = new List<string>();
        for (int i = 0; i < all.Count; i++)
        {
            var player = all[i];
            var psb = new StringBuilder();
            psb.Append($"pos=({player.transform.position.x:F4},{player.transform.position.y:F4},{player.transform.position.z:F4})");
            var anim = player.m_animPlayer;
            if (anim != null)
            {
                var hips = anim.GetBone(HumanBodyBones.Hips);
                var lf = anim.GetBone(HumanBodyBones.LeftFoot);
                var rf = anim.GetBone(HumanBodyBones.RightFoot);
                var head = anim.GetBone(HumanBodyBones.Head);
                if (hips != null) psb.Append($" hips=({hips.position.x:F4},{hips.position.y:F4},{hips.position.z:F4})");
                if (lf != null) psb.Append($" lf=({lf.position.x:F4},{lf.position.y:F4},{lf.position.z:F4})");
                if (rf != null) psb.Append($" rf=({rf.position.x:F4},{rf.position.y:F4},{rf.position.z:F4})");
                if (head != null) psb.Append($" head=({head.position.x:F4},{head.position.y:F4},{head.position.z:F4})");
            }
            // Animation name and state are kept so that a position difference at divergence can be
            // tied to what each player was doing.
            psb.Append($" anim={player.m_currentAnimName} st={player.m_state}");
            frameBones.Add(psb.ToString());
        }
        s_currentBoneData.Add(frameBones);

        // While the ball is owned, the line records the owner and their state instead of ball
        // position and velocity.
        if (owner != null)
        {
            s_currentRun.Add($"F{s_frame} RNG={rng} P={boneHash} owner={owner.name} st={owner.m_state}");
        }
        else
        {
            s_currentRun.Add($"F{s_frame} RNG={rng} P={boneHash} ball={ball:F4} vel={vel:F4}");
        }
    }

    private static void Analyze()
    {
        Debug.Log("[DetermTest] ═══════════════════════════════════");
        Debug.Log("[DetermTest] ANALYSIS");

        // Print first few frames of each run for manual inspection
        if (s_allRuns.Count <= NUM_LOADS)
        {
            for (int r = 0; r < s_allRuns.Count; r++)
            {
                var run = s_allRuns[r];
                Debug.Log($"[DetermTest] ── Run {r + 1} ──");
                for (int f = 0; f < Mathf.Min(3, run.Count); f++)
                    Debug.Log($"[DetermTest]   {run[f]}");
            }
        }

        // Compare each run against run 2 (skip run 1, it may have loading artifacts)
        var reference = s_allRuns.Count > 1 ? s_allRuns[1] : s_allRuns[0];
        // refRun is both the index of the first run compared and the 1-based number of the
        // reference run; with 10 runs, indexes 2 to 9 are compared against index 1.
        int refRun = s_allRuns.Count > 1 ? 2 : 1;

        bool allMatch = true;
        for (int r = refRun; r < s_allRuns.Count; r++)
        {
            var run = s_allRuns[r];
            // Only the common length is compared, so a shorter run that matches up to its end
            // still counts as identical.
            int compareLen = Mathf.Min(reference.Count, run.Count);
            int firstDiff = -1;

            for (int i = 0; i < compareLen; i++)
            {
                if (reference[i] != run[i])
                {
                    firstDiff = i;
                    break;
                }
            }

            if (firstDiff >= 0)
            {
                allMatch = false;
                // The index is shown 1-based, while the lines themselves carry the 0-based F
                // number.
                Debug.Log($"[DetermTest] Run {r + 1} vs 2: DIVERGES at frame {firstDiff + 1}");
                Debug.Log($"[DetermTest]   REF:  {reference[firstDiff]}");
                Debug.Log($"[DetermTest]   THIS: {run[firstDiff]}");
                if (firstDiff > 0)
                    Debug.Log($"[DetermTest]   LAST SAME: {reference[firstDiff - 1]}");

                // Show exact bone diff at divergence frame
                if (firstDiff < s_allBoneData[1].Count && firstDiff < s_allBoneData[r].Count)
                {
                    var refBones = s_allBoneData[1][firstDiff];
                    var thisBones = s_allBoneData[r][firstDiff];
                    for (int p = 0; p < refBones.Count && p < thisBones.Count; p++)
                    {
                        if (refBones[p] != thisBones[p])
                        {
                            Debug.Log($"[DetermTest]   BONE DIFF player {p}: REF={refBones[p]} THIS={thisBones[p]}");
                        }
                    }
                }
            }
            else
            {
                Debug.Log($"[DetermTest] Run {r + 1} vs 2: IDENTICAL ({compareLen} frames)");
            }
        }

        // With 10 runs and the reference at index 1, total is 8.
        int total = s_allRuns.Count - refRun;
        int matches = 0;
        int divergences = 0;
        for (int r = refRun; r < s_allRuns.Count; r++)
        {
            var run = s_allRuns[r];
            int compareLen = Mathf.Min(reference.Count, run.Count);
            bool same = true;
            for (int i = 0; i < compareLen; i++)
            {
                if (reference[i] != run[i]) { same = false; break; }
            }
            if (same) matches++; else divergences++;
        }

        // allMatch comes from the first pass; the second pass only counts matches and divergences
        // for the summary.
        if (allMatch)
            Debug.Log($"[DetermTest] >>> ALL {total} RUNS IDENTICAL — DETERMINISTIC <<<");
        else
            Debug.Log($"[DetermTest] >>> {matches}/{total} identical, {divergences}/{total} divergent <<<");

        Debug.Log("[DetermTest] ═══════════════════════════════════");
    }
}
