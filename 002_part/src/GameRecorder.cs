/*
 * Records live match inputs and game-state snapshots into fixed-size ring buffers, lets the player
 * rewind and scrub that history in place, and saves, reloads and plays it back as a chunked binary
 * file with tags and voice notes. During live play, OnUpdateEnd calls Record each frame, Record
 * appends new data to disk every few seconds through FlushAppend, and OnMatchEnd or OnGameDestroy
 * exports the file with a footer. Entering Rewind, or applying a loaded file in Replay, switches
 * SFInput to ProvideReplayInputs so that re-simulated frames read recorded inputs. Seeking
 * restores a truth-table, recent or keyframe snapshot and ticks forward from it. All state is
 * static and shared, so the reset methods and the order of the lifecycle hooks decide what
 * survives from one match to the next.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class GameRecorder
{
    public enum Mode { Inactive, Rewind, Replay }
    public enum PlayState { Paused, Playing }

    /// <summary>
    /// Inactive means live recording. Rewind views the buffers just recorded and returns to the
    /// entry frame on exit. Replay views buffers filled from a loaded file. Only the methods of
    /// this class change it.
    /// </summary>
    public static Mode mode { get; private set; } = Mode.Inactive;
    public static PlayState playState { get; set; } = PlayState.Paused;
    /// <summary>
    /// Frame counter stamped on every recorded input, keyframe, recent snapshot and tag.
    /// OnFrameTick advances it outside PAUSE, OnInitState zeroes it on READY, and seeks overwrite
    /// it with the target frame.
    /// </summary>
    public static int s_frameCount = 0;
    public static int s_gameIndex;

    /// <summary>
    /// One full snapshot is kept for every 300 recorded frames. Seeks outside the recent ring
    /// re-simulate at most 299 frames from such a keyframe.
    /// </summary>
    const int KEYFRAME_INTERVAL = 300;
    const int MAX_KEYFRAMES = 120;
    /// <summary>
    /// The two ring sizes span the same history: 120 keyframes × 300 frames = 36000 input frames.
    /// At the 60 frames per second that DrawHUD assumes, that is 600 seconds.
    /// </summary>
    const int MAX_INPUT_FRAMES = 36000;
    /// <summary>
    /// Measured in real seconds against Time.realtimeSinceStartup, so time scale and game pauses do
    /// not delay a flush.
    /// </summary>
    const float FLUSH_INTERVAL = 5f;
    const int DEFAULT_SPEED_INDEX = 1;
    const float HOLD_DELAY = 0.4f;
    const float HOLD_REPEAT = 0.05f;
    /// <summary>
    /// Rewind opens paused. A loaded replay (REPLAY_BEHAVIOR) starts playing forward at once.
    /// </summary>
    private static readonly EntryBehavior ENTRY_BEHAVIOR = EntryBehavior.Paused;
    private static readonly EntryBehavior REPLAY_BEHAVIOR = EntryBehavior.AutoPlay;
    /// <summary>
    /// Indexed by s_speedIndex. TickPlaying truncates the value to whole frames per update, with a
    /// floor of 1, so 0.25 and 1 both give one frame and 4 gives four.
    /// </summary>
    static readonly float[] SPEEDS = { 0.25f, 1f, 2f, 4f };
    public static bool s_recordingEnabled = true;

    /// <summary>
    /// Keyframe ring. s_kfWriteIdx is the next slot to fill and s_kfCount, capped at MAX_KEYFRAMES,
    /// is how many are valid. The oldest entry is therefore at (s_kfWriteIdx - s_kfCount) modulo
    /// the size.
    /// </summary>
    static Keyframe[] s_keyframes = new Keyframe[MAX_KEYFRAMES];
    static int s_kfCount;
    static int s_kfWriteIdx;

    /// <summary>
    /// Input ring that uses the same write-index and count scheme as the keyframe ring. Each entry
    /// holds one frame of every controller.
    /// </summary>
    static FrameInputs[] s_inputBuffer = new FrameInputs[MAX_INPUT_FRAMES];
    static int s_inputCount;
    static int s_inputWriteIdx;

    const int RECENT_FRAMES = 600;
    /// <summary>
    /// Snapshot taken on every recorded frame, kept for the last 600 frames. s_recentFrameNums
    /// holds the frame number of the same slot, because lookups match on frame number, not on
    /// position.
    /// </summary>
    static GameSnapshotData[] s_recentSnapshots = new GameSnapshotData[RECENT_FRAMES];
    static int[] s_recentFrameNums = new int[RECENT_FRAMES];
    static int s_recentWriteIdx;
    static int s_recentCount;

    /// <summary>
    /// One snapshot per frame, starting at s_truthTableStart. Only BuildTruthTable fills it, and it
    /// is discarded when any keyframe disagrees with the re-simulation.
    /// </summary>
    static GameSnapshotData[] s_truthTable;
    static int s_truthTableStart;
    static int s_truthTableCount;

    public static bool IsActive => mode != Mode.Inactive;
    public static bool IsReplay => mode == Mode.Replay;
    public static bool IsRewind => mode == Mode.Rewind;
    public static bool IsSeeking => s_seeking;
    /// <summary>
    /// True while SeekToFrame or BuildTruthTable re-simulates frames. The lifecycle hooks return
    /// early on it, so those frames are neither recorded nor exported, and they cannot trigger a
    /// second entry.
    /// </summary>
    static bool s_seeking;
    static bool s_rightWasHeld;
    static ReplayCamera s_replayCamera;
    /// <summary>
    /// Flags held before Enter cleared MasterTick. Exit restores them whole.
    /// </summary>
    static Game.DipSwitch s_dipSwitchesBeforeRewind;
    static float s_holdTimer;
    static int s_direction;
    static int s_speedIndex = DEFAULT_SPEED_INDEX;
    /// <summary>
    /// s_currentFrame is the viewer's position. s_entryFrame is its upper bound: the live frame at
    /// Enter, or the newest frame of a loaded file.
    /// </summary>
    static int s_currentFrame;
    static int s_entryFrame;
    public static int OldestFrame => s_oldestFrame;
    public static int EntryFrame => s_entryFrame;
    /// <summary>
    /// Lower bound for stepping and seeking. Record moves it forward once the input ring wraps, and
    /// ApplyPendingReplay takes it from the file.
    /// </summary>
    static int s_oldestFrame;
    /// <summary>
    /// State to restore on Exit. In Replay it holds the first keyframe's snapshot.
    /// </summary>
    static GameSnapshotData s_entrySnapshot;

    /// <summary>
    /// A tag with null text and non-empty audio is a voice tag. Audio holds mono float samples at
    /// audioFreq, as PlayVoiceTagAtFrame builds a one-channel clip from them.
    /// </summary>
    public class Tag { public int frame; public string text; public float[] audio; public int audioFreq; public string micName; }
    static List<Tag> s_tags = new List<Tag>();
    public static IReadOnlyList<Tag> Tags => s_tags;
    /// <summary>
    /// Frame whose voice tag was last started. A repeated seek to the same frame does not restart
    /// the sound.
    /// </summary>
    static int s_lastPlayedTagFrame = -1;
    public static bool HasPendingReplay => s_pendingReplay != null;

    /// <summary>
    /// The s_total counters only grow while recording. The s_lastFlushed marks record their values
    /// at the last write, so each difference is the number of entries not yet on disk.
    /// </summary>
    static float s_lastFlushTime;
    static string s_liveReplayPath;
    static long s_totalInputsRecorded;
    static long s_totalKfsRecorded;
    static long s_lastFlushedInputs;
    static long s_lastFlushedKfs;
    static int s_lastFlushedTags;
    /// <summary>
    /// Set when a file is started or rewritten. It fixes how many controller slots every input
    /// record in that file holds.
    /// </summary>
    static byte s_controllerCount;
    private static readonly SFInput.InputSource HW = SFInput.InputSource.Hardware;

    // ===== Data types =====
    [Serializable] private class ReplayFile
    {
        /// <summary>
        /// Intermediate form shared by the legacy JSON loader and the binary loader.
        /// ApplyPendingReplay turns it into the ring buffers.
        /// </summary>
        public int gameIndex;
        public string compat;
        public string displayVersion;
        public string timestamp;
        public int oldestFrame;
        public int newestFrame;
        public List<SerializedKeyframe> keyframes;
        public List<SerializedInput> inputs;
        public List<SerializedTag> tags;
    }

    [Serializable] private class SerializedKeyframe { public int frame; public byte[] snapshotBinary; }
    [Serializable] private class SerializedInput { public int frame; public int[] inputs; public int[] inputsHeld; public float[] moveDirX; public float[] moveDirZ; }

    /// <summary>
    /// The binary loader fills decodedAudio directly and puts the placeholder "_compressed_" in
    /// audioBase64. ApplyPendingReplay decodes audioBase64 only when no decoded audio exists and
    /// the field holds something else.
    /// </summary>
    [Serializable] private class SerializedTag { public int frame; public string text; public string audioBase64; public string micName; public int audioFreq; public float[] decodedAudio; }

    static AudioSource s_audioSource;

    /// <summary>
    /// Set by a successful load and consumed once by ApplyPendingReplay, which clears it before it
    /// uses the data.
    /// </summary>
    static ReplayFile s_pendingReplay;
    /// <summary>
    /// Path of the loaded file. ReExportWithUpdatedTags rewrites that file in preference to the
    /// live recording.
    /// </summary>
    static string s_replaySourcePath;
    /// <summary>
    /// Set by any tag change. It decides whether leaving the viewer rewrites the file.
    /// s_tagCountAtViewStart is only reported in the log.
    /// </summary>
    static bool s_tagsModifiedDuringViewing;
    static int s_tagCountAtViewStart;
    public class LoadedReplay
    {
        public int gameIndex;
        public int team1Index;
        public int team2Index;
        public SKMain.GameType gameType;
        public SKMain.MatchMode matchMode;
        public bool cupActive;
        public string stadiumName;
        public bool straightToGame;
    }

    /// <summary>
    /// frame is the s_frameCount value at capture. controllers follows the order of
    /// SFInput.getPlayerControllers.
    /// </summary>
    public struct FrameInputs { public int frame; public InputFrame[] controllers; }
    public struct InputFrame { public int inputs, inputsHeld; public float moveDirX, moveDirZ; }

    /// <summary>
    /// A default Keyframe has frame 0 and a null snapshot. SeekToFrame therefore tracks a separate
    /// found flag.
    /// </summary>
    private struct Keyframe { public int frame; public GameSnapshotData snapshot; }

    enum EntryBehavior { Paused, AutoPlay }

    // ===== Monkey test mode =====
    public static int[] s_monkeySequence;
    /// <summary>
    /// Next position in s_monkeySequence. It is public so that a test runner can set or rewind it.
    /// </summary>
    public static int s_monkeyIndex;
    static System.Text.StringBuilder s_monkeyLog;

    // ===== Force parity testing mode =====
    static bool s_forceSlowPath;

    /// <summary>
    /// Count of consecutive updates that the direction was reported. Left steps once on the first
    /// update and again on every update past HOLD_THRESHOLD. Right ticks once and then switches to
    /// continuous play.
    /// </summary>
    static int s_leftHoldFrames;
    static int s_rightHoldFrames;
    const int HOLD_THRESHOLD = 12;

    // ===== Pre-drift diff testing =====
    public static bool s_fullDiffDone;
    /// <summary>
    /// Writes one multi-line warning listing every compared field that differs, for the first drift
    /// only; s_fullDiffDone stays set until something outside clears it. Player and AI arrays are
    /// compared only up to the shorter length, so an extra element on either side is not reported.
    /// </summary>
    static void LogFullDiff(GameSnapshotData truth, GameSnapshotData actual, int frame)
    {
        if (s_fullDiffDone) return;
        s_fullDiffDone = true;

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"=== FULL DRIFT DIFF at frame {frame} ===");

        DiffField(sb, "gameState", truth.gameState, actual.gameState);
        DiffField(sb, "stateTimer", truth.stateTimer, actual.stateTimer);
        DiffField(sb, "rngState", truth.rngState, actual.rngState);
        DiffField(sb, "ballOwnerIndex", truth.ballOwnerIndex, actual.ballOwnerIndex);
        DiffField(sb, "lastOwnerIndex", truth.lastOwnerIndex, actual.lastOwnerIndex);
        DiffField(sb, "lastToTouchIndex", truth.lastToTouchIndex, actual.lastToTouchIndex);
        DiffField(sb, "remainingTime", truth.remainingTime, actual.remainingTime);
        DiffField(sb, "lastBallPosition", truth.lastBallPosition, actual.lastBallPosition);

        if (truth.ball != null && actual.ball != null)
        {
            DiffField(sb, "ball.position", truth.ball.position, actual.ball.position);
            DiffField(sb, "ball.velocity", truth.ball.velocity, actual.ball.velocity);
        }

        if (truth.players != null && actual.players != null)
        {
            for (int i = 0; i < truth.players.Length && i < actual.players.Length; i++)
            {
                var tp = truth.players[i];
                var ap = actual.players[i];
                DiffField(sb, $"p[{i}].pos", tp.position, ap.position);
                DiffField(sb, $"p[{i}].rot", tp.rotation, ap.rotation);
                DiffField(sb, $"p[{i}].state", tp.state, ap.state);
                DiffField(sb, $"p[{i}].stateTimer", tp.stateTimer, ap.stateTimer);
                DiffField(sb, $"p[{i}].speed", tp.speed, ap.speed);
                DiffField(sb, $"p[{i}].moveDir", tp.moveDirection, ap.moveDirection);
                DiffField(sb, $"p[{i}].targetPos", tp.targetPosition, ap.targetPosition);
                DiffField(sb, $"p[{i}].aiRandomTimer", tp.aiRandomTimer, ap.aiRandomTimer);
                DiffField(sb, $"p[{i}].currentAnimName", tp.currentAnimName, ap.currentAnimName);
                DiffField(sb, $"p[{i}].posAtStateStart", tp.posAtStateStart, ap.posAtStateStart);
                DiffField(sb, $"p[{i}].rotAtStateStart", tp.rotAtStateStart, ap.rotAtStateStart);
            }
        }

        if (truth.cpuAIs != null && actual.cpuAIs != null)
        {
            for (int i = 0; i < truth.cpuAIs.Length && i < actual.cpuAIs.Length; i++)
            {
                var tc = truth.cpuAIs[i];
                var ac = actual.cpuAIs[i];
                DiffField(sb, $"ai[{i}].target", tc.target, ac.target);
                DiffField(sb, $"ai[{i}].nextTargetUpdate", tc.nextTargetUpdate, ac.nextTargetUpdate);
                DiffField(sb, $"ai[{i}].shouldPass", tc.shouldPassTheBall, ac.shouldPassTheBall);
            }
        }

        Debug.LogWarning(sb.ToString());
    }
    /// <summary>
    /// Fallback for enums, ints and strings, which are boxed and compared with Equals. Two nulls
    /// count as equal, and exactly one null counts as a difference.
    /// </summary>
    static void DiffField(System.Text.StringBuilder sb, string name, object a, object b)
    {
        if (a == null && b == null) return;
        if (a == null || b == null || !a.Equals(b))
            sb.AppendLine($"  {name}: {a} vs {b}");
    }
    /// <summary>
    /// Uses Unity's Vector3 inequality, which treats vectors within a tiny distance as equal. Such
    /// small drift is not listed.
    /// </summary>
    static void DiffField(System.Text.StringBuilder sb, string name, Vector3 a, Vector3 b)
    {
        if (a != b) sb.AppendLine($"  {name}: ({a.x:F4},{a.y:F4},{a.z:F4}) vs ({b.x:F4},{b.y:F4},{b.z:F4})");
    }
    /// <summary>
    /// Compares quaternion components exactly, so any bit of drift is listed.
    /// </summary>
    static void DiffField(System.Text.StringBuilder sb, string name, Quaternion a, Quaternion b)
    {
        if (a.x != b.x || a.y != b.y || a.z != b.z || a.w != b.w)
            sb.AppendLine($"  {name}: ({a.x:F4},{a.y:F4},{a.z:F4},{a.w:F4}) vs ({b.x:F4},{b.y:F4},{b.z:F4},{b.w:F4})");
    }
    /// <summary>
    /// Exact float comparison, printed with six decimals so that small gaps remain visible.
    /// </summary>
    static void DiffField(System.Text.StringBuilder sb, string name, float a, float b)
    {
        if (a != b) sb.AppendLine($"  {name}: {a:F6} vs {b:F6}");
    }


    // ===== Input/state lookup (used by compare tool) =====

    public static int GetInputCount() => s_inputCount;
    /// <summary>
    /// Index 0 is the oldest stored frame. Example: ring full (count 36000) with write index 5, i =
    /// 0 gives (5 - 36000 + 0 + 72000) % 36000 = 5, the slot about to be overwritten. The added 2 ×
    /// MAX_INPUT_FRAMES keeps the sum non-negative, because C# % keeps the sign of the dividend.
    /// </summary>
    public static FrameInputs? GetInputAt(int i)
    {
        if (i < 0 || i >= s_inputCount) return null;
        int idx = (s_inputWriteIdx - s_inputCount + i + MAX_INPUT_FRAMES * 2) % MAX_INPUT_FRAMES;
        return s_inputBuffer[idx];
    }
    public static bool HasTruthTable => s_truthTable != null;
    // ===== Game index persistence =====

    public static void IncrementGameIndex()
    {
        // The counter persists in PlayerPrefs under "GameIndex". The first call on a fresh install
        // stores 1, and each later call adds one and saves at once.
        s_gameIndex = PlayerPrefs.GetInt("GameIndex", 0) + 1;
        PlayerPrefs.SetInt("GameIndex", s_gameIndex);
        PlayerPrefs.Save();
    }


    // ===== Public API for test harness =====

    public static void ClearTruthTable() => s_truthTable = null;
    public static void StepToNextStateChangePublic(Game g) => StepToNextStateChange(g);
    public static void StepToPreviousStateChangePublic(Game g) => StepToPreviousStateChange(g);
    public static void TickOneFramePublic(Game g) => TickOneFrame(g);
    public static void StepBackOneFramePublic(Game g) => StepBackOneFrame(g);
    public static void AddTagPublic(int frame, string text) => AddTag(frame, text, null, 0, null);
    public static bool HasTagOnFramePublic(int frame, string text) => HasTagOnFrame(frame, text);
    public static int CurrentFrame => s_currentFrame;
    public static void ReExportWithUpdatedTagsPublic() => ReExportWithUpdatedTags();

    /// <summary>
    /// Runs at subsystem registration, before the first scene loads. Statics from a previous play
    /// session are cleared even when the domain is not reloaded. Only counts are zeroed; the old
    /// array contents stay but are unreachable.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        mode = Mode.Inactive;
        s_kfCount = 0;
        s_kfWriteIdx = 0;
        s_inputCount = 0;
        s_inputWriteIdx = 0;
        s_recentCount = 0;
        s_recentWriteIdx = 0;
        s_tags.Clear();
        DestroyOverlay();
        // s_monkey preserved (executable config)
    }

    public static void ResetReplayState()
    {
        // Called when returning to title — clears the live state machine,
        // but preserves the s_keyframes buffer so the player can continue
        // viewing the just-finished replay without a corrupted history.
        mode = Mode.Inactive;
    }

    /// <summary>
    /// Returns nearly every field to its starting value between test steps, including the flush
    /// bookkeeping and the truth table. The keyframe and input arrays are emptied only logically,
    /// through their counts.
    /// </summary>
    public static void ResetForTest()
    {
        mode = Mode.Inactive;
        playState = PlayState.Paused;
        s_frameCount = 0;
        s_seeking = false;
        s_direction = 0;
        s_speedIndex = DEFAULT_SPEED_INDEX;
        s_currentFrame = 0;
        s_entryFrame = 0;
        s_oldestFrame = 0;
        s_entrySnapshot = null;
        s_kfCount = 0;
        s_kfWriteIdx = 0;
        s_inputCount = 0;
        s_inputWriteIdx = 0;
        s_recentCount = 0;
        s_recentWriteIdx = 0;
        s_tags.Clear();
        s_lastFlushTime = 0f;
        s_liveReplayPath = null;
        s_totalInputsRecorded = 0;
        s_totalKfsRecorded = 0;
        s_lastFlushedInputs = 0;
        s_lastFlushedKfs = 0;
        s_lastFlushedTags = 0;
        s_controllerCount = 0;
        s_lastPlayedTagFrame = -1;
        s_pendingReplay = null;
        s_dipSwitchesBeforeRewind = Game.DipSwitch.None;
        s_lastVerifiedFrame = -1;
        s_truthTable = null;
        s_tagPanelOpen = false;
        s_tagPanelCursor = 0;
        s_recordingEnabled = true;
        DestroyOverlay();
        // s_monkey is NOT reset — it only exists in the test executable
        // and should persist across test steps for reproducible runs
    }

    // ===== Game lifecycle hooks =====

    public static void OnMatchEnd(Game game)
    {
        // A match ending inside a re-simulated frame is ignored, so that a seek cannot export or
        // clear the buffers it is reading.
        if (s_seeking) return;
        // Read before the viewer below is left, which clears the mode.
        bool wasReplay = IsReplay;
        if (IsActive)
        {
            // Race: match ended during viewing mode.
            ShowOverlay(false);
            mode = Mode.Inactive;
            SFInput.setSource(SFInput.InputSource.Hardware);
        }
        // Only a live recording or a rewind session is exported. The file of a finished replay is
        // left untouched.
        if (!wasReplay)
        {
            ReplayUploader.Enqueue(ExportReplay());
        }
        // Clear recording buffers so the next match starts fresh.
        s_kfCount = 0; s_kfWriteIdx = 0;
        s_inputCount = 0; s_inputWriteIdx = 0;
        s_recentCount = 0; s_recentWriteIdx = 0;
        s_tags.Clear();
        s_totalInputsRecorded = 0; s_totalKfsRecorded = 0;
        s_lastFlushedInputs = 0; s_lastFlushedKfs = 0; s_lastFlushedTags = 0;
        mode = Mode.Inactive;
        s_liveReplayPath = null;
        s_replaySourcePath = null;
    }

    /// <summary>
    /// Returns true if the caller should proceed with game.Tick() this frame.
    /// Returns false if the game should be paused (e.g. reverse seek handled internally).
    /// </summary>
    public static bool OnUpdateStart(Game game)
    {
        // A nested update during a seek must not run any recorder logic, and it reports that the
        // game should not tick.
        if (s_seeking) return false;

        // Clear pending match config BEFORE processing anything else — prevents a freshly
        // spawned game in record mode from consuming the flag and restoring team settings
        if (SKMain.s_replayPending && HasPendingReplay)
        {
            SKMain.s_replayPending = false;
            ApplyPendingReplay(game);
        }
        if (IsActive)
        {
            // In Replay the game is never ticked here. Playback runs by setting or clearing
            // MasterTick on game.dipSwitches, and s_currentFrame just mirrors s_frameCount.
            // Reaching s_entryFrame, the file's newest frame, forces a pause so playback cannot
            // run past the recorded inputs.
            if (IsReplay)
            {
                HandleInput(game);
                s_currentFrame = s_frameCount;
                if (s_currentFrame >= s_entryFrame)
                {
                    s_direction = 0;
                    playState = PlayState.Paused;
                }
                if (playState == PlayState.Paused)
                    game.dipSwitches &= ~Game.DipSwitch.MasterTick;
                else
                    game.dipSwitches |= Game.DipSwitch.MasterTick;
                // Checked every update, but VerifyAgainstKeyframe skips frames it has already
                // compared, so a paused replay is checked once.
                VerifyAgainstKeyframe(game, s_currentFrame);
                s_replayCamera?.Update();
                UpdateOverlayText();
                return false;
            }
            else
            {
                // Rewind returns true, so the caller continues its update. Scrubbing and playback
                // ticks happen inside TickPaused and TickPlaying.
                if (playState == PlayState.Paused)
                    TickPaused(game);
                else
                    TickPlaying(game);
                return true;
            }
        }

        // Not active — check for rewind trigger (L2+DL or L2+DR during gameplay, not demo)
        if (!IsActive && !game.m_isDemoGame &&
            (game.m_state == Game.GameState.INGAME || game.m_state == Game.GameState.PRACTICE_SHOOT))
        {
            // L2 on any cabinet side plus Left or Right on player one enters Rewind. Enter may
            // still refuse, when no keyframe exists yet, and this still returns true.
            if (SFInput.arcadeAny(PlayerController.Mask.L2) &&
                (SFInput.arcade1P(PlayerController.Mask.Left) || SFInput.arcade1P(PlayerController.Mask.Right)))
            {
                Enter(game);
                return true;
            }
        }

        return false;
    }

    /// <summary>Called on game initialization (timer reset, new game state).</summary>
    public static void OnInitState(Game game, Game.GameState gameState)
    {
        // Logs state transitions while a replay plays. INIT consumes a new game index unless a
        // replay is about to be applied, so a replay does not take a number. READY restarts frame
        // numbering at 0.
        if (IsReplay && gameState != Game.GameState.INGAME)
            Debug.Log($"[Rewind] STATE {gameState} at frame {s_frameCount}");
        if (gameState == Game.GameState.INIT && !SKMain.s_replayPending)
            IncrementGameIndex();
        else if (gameState == Game.GameState.READY)
            s_frameCount = 0;
    }

    /// <summary>Called at the start of GameUpdate — masterTickFrames tick regardless of game state.</summary>
    public static void OnFrameTick(Game.GameState gameState)
    {
        // PAUSE is the only state that stops the counter. Frames stamped by Record therefore stay
        // continuous across pause screens.
        if (gameState != Game.GameState.PAUSE)
            s_frameCount++;
    }

    /// <summary>Called at the end of a live (non-seek, non-replay) Update.</summary>
    public static void OnUpdateEnd(Game game)
    {
        // Records only live frames outside PAUSE, INIT and END_GAME. Frames re-run by a seek and
        // frames shown during Replay are never written.
        if (s_seeking || IsReplay) return;
        if (game.m_state != Game.GameState.PAUSE &&
            game.m_state != Game.GameState.INIT &&
            game.m_state != Game.GameState.END_GAME)
        {
            Record(game);
        }
    }

    /// <summary>Called when the Game component is destroyed.</summary>
    public static void OnGameDestroy(Game game, bool isDemoGame)
    {
        // Exports only a non-demo game left while not viewing. The buffers must still hold this
        // match's own recording: either no file was loaded, or the loaded one is still pending and
        // has not overwritten the rings yet.
        if (s_seeking) return;
        // Demo games, games destroyed while viewing and a loaded replay being left are not exported.
        if (!isDemoGame && !IsActive && (s_replaySourcePath == null || HasPendingReplay))
            ReplayUploader.Enqueue(ExportReplay());
        // Clear recording buffers, and the replay's truth table, so the next match starts fresh.
        s_truthTable = null;
        s_kfCount = 0; s_kfWriteIdx = 0;
        s_inputCount = 0; s_inputWriteIdx = 0;
        s_recentCount = 0; s_recentWriteIdx = 0;
        s_tags.Clear();
        s_totalInputsRecorded = 0; s_totalKfsRecorded = 0;
        s_lastFlushedInputs = 0; s_lastFlushedKfs = 0; s_lastFlushedTags = 0;
        mode = Mode.Inactive;
        playState = PlayState.Paused;
        s_liveReplayPath = null;
        // A replay loaded for the next match keeps its source file.
        if (!HasPendingReplay) s_replaySourcePath = null;
        // Hardware input is restored unconditionally, so a game torn down mid-replay does not
        // leave SFInput reading recorded frames.
        SFInput.setSource(SFInput.InputSource.Hardware);
        ShowOverlay(false);
    }

    // ===== Recording =====

    static void Record(Game game)
    {
        // Per recorded frame, this appends one input entry, adds a keyframe when 300 frames have
        // passed since the last one, and stores a full recent snapshot. It then moves
        // s_oldestFrame to the oldest input still held; while the input ring has not wrapped, that
        // is slot 0. Every FLUSH_INTERVAL real seconds it also appends the new data to the live
        // file.
        if (!s_recordingEnabled) return;
        if (IsActive) return;
        if (game.m_isDemoGame) return;

        // Capture input
        int frame = s_frameCount;
        // One entry per controller, in controller order. ProvideReplayInputs later writes them
        // back by the same index.
        var ctrls = SFInput.getPlayerControllers();
        var fi = new FrameInputs { frame = frame, controllers = new InputFrame[ctrls.Count] };
        for (int i = 0; i < ctrls.Count; i++)
        {
            var p = ctrls[i];
            fi.controllers[i] = new InputFrame
            {
                inputs = p.inputs,
                inputsHeld = p.inputsHeld,
                moveDirX = p.moveDirection.x,
                moveDirZ = p.moveDirection.z
            };
        }
        s_inputBuffer[s_inputWriteIdx] = fi;
        s_inputWriteIdx = (s_inputWriteIdx + 1) % MAX_INPUT_FRAMES;
        if (s_inputCount < MAX_INPUT_FRAMES) s_inputCount++;
        s_totalInputsRecorded++;

        // Keyframe at interval
        if (s_kfCount == 0 ||
            frame - s_keyframes[(s_kfWriteIdx - 1 + MAX_KEYFRAMES) % MAX_KEYFRAMES].frame >= KEYFRAME_INTERVAL)
        {
            // Keyframe test example: last keyframe at 600, frame 899 gives 299 and takes none,
            // frame 900 gives 300 and takes one. An empty ring always takes one, so the first
            // recorded frame is always a keyframe.
            s_keyframes[s_kfWriteIdx] = new Keyframe { frame = frame, snapshot = GameSnapshot.Capture(game) };
            s_kfWriteIdx = (s_kfWriteIdx + 1) % MAX_KEYFRAMES;
            if (s_kfCount < MAX_KEYFRAMES) s_kfCount++;
            s_totalKfsRecorded++;
        }


        // Recent snapshots: capture every frame
        {
            // Snapshot captured on every recorded frame. SeekToFrame can then restore any of the
            // last 600 frames without re-simulation.
            s_recentSnapshots[s_recentWriteIdx] = GameSnapshot.Capture(game);
            s_recentFrameNums[s_recentWriteIdx] = frame;
            s_recentWriteIdx = (s_recentWriteIdx + 1) % RECENT_FRAMES;
            if (s_recentCount < RECENT_FRAMES) s_recentCount++;
        }

        // Sliding window: update oldest playable frame when buffer wraps
        if (s_inputCount >= MAX_INPUT_FRAMES)
            s_oldestFrame = s_inputBuffer[s_inputWriteIdx].frame;
        else if (s_inputCount > 0)
            s_oldestFrame = s_inputBuffer[0].frame;

        // Periodic chunk flush
        float now = Time.realtimeSinceStartup;
        // s_lastFlushTime starts at 0, so the first Record after five real seconds since startup
        // flushes at once. After that, flushes come at least FLUSH_INTERVAL apart.
        if (now - s_lastFlushTime >= FLUSH_INTERVAL)
        {
            s_lastFlushTime = now;
            FlushAppend();
        }
    }

    // ===== Enter / Exit =====

    public static void Enter(Game game)
    {
        // Needs at least one keyframe, because every slow seek starts from one.
        if (IsActive) return;
        if (s_kfCount == 0) { Debug.LogWarning("[Rewind] No keyframes recorded yet"); return; }

        // Leaves the pause screen first, so the state captured below is the running game.
        if (game.m_state == Game.GameState.PAUSE)
            game.resumeFromPause();

        // The entry frame, snapshot and flag set are everything Exit needs to resume the live game
        // exactly where it stopped. Clearing MasterTick halts normal ticking while viewing.
        s_entryFrame = s_frameCount;
        s_currentFrame = s_entryFrame;
        s_entrySnapshot = GameSnapshot.Capture(game);
        s_dipSwitchesBeforeRewind = game.dipSwitches;
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;

        ApplyEntryBehavior();
        // The state-change list comes from the keyframes stored at this moment. Keyframes recorded
        // later are not listed.
        BuildStateChangeIndex();

        s_tagsModifiedDuringViewing = false;
        s_tagCountAtViewStart = s_tags.Count;

        mode = Mode.Rewind;
        // From here on, re-simulated frames receive recorded inputs through ProvideReplayInputs,
        // keyed by frame number.
        SFInput.setSource(SFInput.InputSource.Replay, ProvideReplayInputs);
        EnsureOverlay();
        EnsureTagPanel();
        ShowOverlay(true);
        UpdateOverlayText();
        Debug.Log($"[Instant Replay] Entered at frame {s_entryFrame}, {s_kfCount} keyframes, {s_inputCount} inputs, {s_recentCount} recent snapshots");
    }

    /// <summary>
    /// Saves any tag edits before leaving. It then restores the entry snapshot, frame number and
    /// flag set, so play resumes as if the rewind never happened. Controls are re-enabled only when
    /// the restored flags include Controls.
    /// </summary>
    public static void Exit(Game game)
    {
        if (!IsActive) return;

        ReExportWithUpdatedTags();

        ShowOverlay(false);
        mode = Mode.Inactive;
        SFInput.setSource(SFInput.InputSource.Hardware);

        GameSnapshot.Apply(game, s_entrySnapshot);
        s_frameCount = s_entryFrame;

        game.dipSwitches = s_dipSwitchesBeforeRewind;
        SoccerPlayer.s_controlsActive = (game.dipSwitches & Game.DipSwitch.Controls) != 0;
        Debug.Log($"[Instant Replay] Exited. Restored frame {s_entryFrame}");
    }

    /// <summary>
    /// Both behaviours reset the speed to 1×. Only AutoPlay sets a forward direction and Playing,
    /// which TickPlaying needs before it advances.
    /// </summary>
    static void ApplyEntryBehavior(EntryBehavior? overrideBehavior = null)
    {
        switch (overrideBehavior ?? ENTRY_BEHAVIOR)
        {
            case EntryBehavior.AutoPlay:
                s_direction = 1;
                s_speedIndex = DEFAULT_SPEED_INDEX;
                playState = PlayState.Playing;
                break;
            default:
                s_direction = 0;
                s_speedIndex = DEFAULT_SPEED_INDEX;
                playState = PlayState.Paused;
                break;
        }
    }

    // ===== Playback =====

    static void TickPaused(Game game)
    {
        // While paused, only input handling and the overlay run. Nothing advances unless a button
        // press steps.
        HandleInput(game);
        UpdateOverlayText();
    }

    /// <summary>
    /// Reverse seeks back by the whole-frame speed, clamped to s_oldestFrame. Forward runs up to
    /// that many forced ticks and stops at s_entryFrame. A zero direction only refreshes the
    /// overlay.
    /// </summary>
    static void TickPlaying(Game game)
    {
        HandleInput(game);

        if (s_direction == 0) { UpdateOverlayText(); return; }


        float speed = SPEEDS[s_speedIndex];
        // Forward example: index 3 (4×) gives 4 ticks this update, index 0 (0.25×) truncates to 0
        // and is raised to 1.
        int stepsPerFrame = s_direction > 0 ? Mathf.Max(1, (int)speed) : 0;

        // REVERSE: seek directly back by the speed step
        if (s_direction < 0)
        {
            // Example: current 1000, speed 4, oldest 998 gives max(996, 998) = 998. A seek happens
            // only if the frame actually moved.
            int newFrame = Mathf.Max(s_currentFrame - Mathf.Max(1, (int)speed), s_oldestFrame);
            if (newFrame != s_currentFrame)
            {
                s_currentFrame = newFrame;
                SeekToFrame(game, newFrame);
            }
            UpdateOverlayText();
            return;
        }

        // FORWARD: tick one frame at a time
        for (int i = 0; i < stepsPerFrame; i++)
        {
            // Checked before each tick, so a multi-frame step cannot pass the entry frame.
            // Reaching it switches to paused.
            if (s_currentFrame >= s_entryFrame)
            {
                s_currentFrame = s_entryFrame;
                s_direction = 0;
                playState = PlayState.Paused;
                break;
            }

            // The forced tick runs one frame. MasterTick is cleared again in case the tick set it,
            // and s_currentFrame re-reads the counter that the tick advanced.
            game.Tick(force: true);
            game.dipSwitches &= ~Game.DipSwitch.MasterTick;
            s_currentFrame = s_frameCount;
        }

        UpdateOverlayText();
    }

    // ===== Monkey injection (executable test mode) =====

    static void InjectMonkey()
    {
        // Each entry of s_monkeySequence is a button mask that is ORed into both the pressed and
        // the held hardware inputs of controller index 4, when more than four controllers exist. A
        // zero entry still uses up its step. Once the sequence ends, the log is written to
        // Temp/monkey_log.txt a single time.
        if (s_monkeySequence == null || s_monkeyIndex >= s_monkeySequence.Length)
        {
            // Sequence exhausted — flush log and signal done via state
            if (s_monkeyLog != null)
            {
                System.IO.File.WriteAllText(
                    "Temp/monkey_log.txt", s_monkeyLog.ToString());
                s_monkeyLog = null;
            }
            return;
        }
        if (s_monkeyLog == null) s_monkeyLog = new System.Text.StringBuilder();
        int buttons = s_monkeySequence[s_monkeyIndex];
        s_monkeyLog.AppendLine($"mi={s_monkeyIndex} F={s_frameCount} mask={buttons} ps={playState}");
        s_monkeyIndex++;
        if (buttons == 0) return;
        var ctrls = SFInput.getPlayerControllers();
        if (ctrls != null && ctrls.Count > 4)
        {
            ctrls[4].hardwareInputs |= buttons;
            ctrls[4].hardwareInputsHeld |= buttons;
        }
    }

    // ===== Input handling =====

    static void HandleInput(Game game)
    {
        // The order of checks is the priority: Start, state steps, tag jumps and B each act and
        // return at once, so one update performs at most one of them. While the tag panel is open
        // it takes all remaining input. Camera controls are read even after a scrub or toggle,
        // because they do not depend on handled.
        InjectMonkey();

        // Quit / Exit
        if (SFInput.arcade1P(PlayerController.Mask.Start, HW))
        {
            // Start leaves the viewer even while the tag panel is open. In Replay it saves tags,
            // ends the game and asks for the title screen. In Rewind, Exit resumes the live match.
            CloseTagPanel();
            if (IsReplay)
            {
                ReExportWithUpdatedTags();
                s_replayCamera?.Exit();
                s_replayCamera = null;
                ShowOverlay(false);
                mode = Mode.Inactive;
                SFInput.setSource(SFInput.InputSource.Hardware);
                game.gameEnded = true;
                SKMain.Instance.requestedState = SKMain.State.TitleScreen;
            }
            else
                Exit(game);
            return;
        }

        // Step one state change at a time
        if (SFInput.arcade1P(PlayerController.Mask.L1, HW))
        {
            StepToPreviousStateChange(game);
            playState = PlayState.Paused;
            return;
        }
        if (SFInput.arcade1P(PlayerController.Mask.R1, HW))
        {
            StepToNextStateChange(game);
            playState = PlayState.Paused;
            return;
        }

        // Fast skip to nearest tag
        if (SFInput.arcade1P(PlayerController.Mask.L2, HW))
        {
            StepToPreviousTag(game);
            playState = PlayState.Paused;
            return;
        }
        if (SFInput.arcade1P(PlayerController.Mask.R2, HW))
        {
            StepToNextTag(game);
            playState = PlayState.Paused;
            return;
        }

        // B is ignored while the panel is open, so that the panel's own B handler can close it
        // instead.
        if (SFInput.arcade1P(PlayerController.Mask.B, HW) && !s_tagPanelOpen)
        {
            if (IsReplay)
            {
                ReExportWithUpdatedTags();
                s_replayCamera?.Exit();
                s_replayCamera = null;
                ShowOverlay(false);
                mode = Mode.Inactive;
                SFInput.setSource(SFInput.InputSource.Hardware);
                game.gameEnded = true;
                SKMain.Instance.requestedState = SKMain.State.TitleScreen;
            }
            else
                Exit(game);
            return;
        }

        if (s_tagPanelOpen)
        {
            HandleTagPanelInput(game);
            return;
        }

        // Reverse
        bool handled = false;
        // Left is read with the extra true argument, and the counter grows on each update it
        // reports true. Example: a press steps back one frame on update 1, does nothing on updates
        // 2–12, then steps back once per update from update 13.
        if (!handled && SFInput.arcade1P(PlayerController.Mask.Left, HW, true))
        {
            s_leftHoldFrames++;
            if (s_leftHoldFrames == 1)
            {
                s_rightWasHeld = false;
                game.dipSwitches &= ~Game.DipSwitch.MasterTick;
                StepBackOneFrame(game);
                playState = PlayState.Paused;
            }
            else if (s_leftHoldFrames > HOLD_THRESHOLD)
            {
                s_rightWasHeld = false;
                game.dipSwitches &= ~Game.DipSwitch.MasterTick;
                StepBackOneFrame(game);
                playState = PlayState.Paused;
            }
            handled = true;
        }
        else
        {
            s_leftHoldFrames = 0;
        }

        // Forward (normal scrub)
        if (!handled && SFInput.arcade1P(PlayerController.Mask.Right, HW, true))
        {
            // Right ticks one frame on the first update. After HOLD_THRESHOLD updates it switches
            // to continuous forward play, and s_rightWasHeld records that the play came from a
            // hold.
            s_rightHoldFrames++;
            if (s_rightHoldFrames == 1)
            {
                game.dipSwitches &= ~Game.DipSwitch.MasterTick;
                TickOneFrame(game);
                playState = PlayState.Paused;
            }
            else if (s_rightHoldFrames > HOLD_THRESHOLD)
            {
                s_rightWasHeld = true;
                playState = PlayState.Playing;
                s_direction = 1;
            }
            handled = true;
        }
        else if (s_rightWasHeld || s_rightHoldFrames > 0)
        {
            // Releasing Right stops whatever the hold started and marks the input handled, so a
            // simultaneous A press is ignored this update.
            s_rightWasHeld = false;
            s_rightHoldFrames = 0;
            game.dipSwitches &= ~Game.DipSwitch.MasterTick;
            s_direction = 0;
            playState = PlayState.Paused;
            handled = true;
        }

        // Play / Pause toggle
        if (!handled && SFInput.arcade1P(PlayerController.Mask.A, HW))
        {
            // A toggles between paused and forward play. Starting play always sets the direction
            // forward, even after a reverse.
            s_rightWasHeld = false;
            if (playState == PlayState.Playing)
            {
                game.dipSwitches &= ~Game.DipSwitch.MasterTick;
                s_direction = 0;
                playState = PlayState.Paused;
            }
            else
            {
                s_direction = 1;
                playState = PlayState.Playing;
            }
            handled = true;
        }

        // Tags
        if (!handled && SFInput.arcade1P(PlayerController.Mask.C, HW))
        {
            OpenTagPanel(game);
            handled = true;
        }

        
        // D starts a microphone recording or, if one is running, stops it and stores it as a voice
        // tag on the current frame.
        if (!handled && SFInput.arcade1P(PlayerController.Mask.D, HW))
        {
            if (MicRecorder.IsRecording)
                FinishVoiceTag();
            else
                MicRecorder.StartRecording();
            handled = true;
        }

        // Camera controls
        if (SFInput.arcade1P(PlayerController.Mask.Select, HW))
        {
            // These act only when a replay camera exists, which ApplyPendingReplay creates and a
            // replay exit removes.
            s_replayCamera?.CycleMode();
        }
        if (SFInput.arcade1P(PlayerController.Mask.Up, HW, true))
        {
            s_replayCamera?.AdjustDistance(-1f);
        }
        else if (SFInput.arcade1P(PlayerController.Mask.Down, HW, true))
        {
            s_replayCamera?.AdjustDistance(1f);
        }

        s_replayCamera?.Update();
    }

    /// <summary>
    /// Moves by delta frames, clamped to [s_oldestFrame, s_entryFrame]. A clamped move that lands
    /// on the current frame does nothing.
    /// </summary>
    static void TryStep(Game game, int delta)
    {
        int newFrame = Mathf.Clamp(s_currentFrame + delta, s_oldestFrame, s_entryFrame);
        if (newFrame == s_currentFrame) return;
        s_currentFrame = newFrame;
        SeekToFrame(game, newFrame);
    }

    // ===== Seeking via memory snapshots =====

    static void SeekToFrame(Game game, int targetFrame)
    {
        // FAST PATH 1 — forward to truth table (only when not forcing slow path)
        if (!s_forceSlowPath)
        {
            // Tries the verified per-frame truth table first, then the 600-frame recent ring. Both
            // restore the target state directly, with no simulation.
            GameSnapshotData truth = GetTruth(targetFrame);
            if (truth != null)
            {
                GameSnapshot.Apply(game, truth);
                s_frameCount = targetFrame;
                PlayVoiceTagAtFrame(targetFrame);
                return;
            }
        }

        // FAST PATH 2 — forward to recent snapshot ring (only when not forcing slow path)
        if (!s_forceSlowPath)
        {
            GameSnapshotData recent = GetRecentSnapshot(targetFrame);
            if (recent != null)
            {
                GameSnapshot.Apply(game, recent);
                s_frameCount = targetFrame;
                PlayVoiceTagAtFrame(targetFrame);
                return;
            }
        }

        // SLOW PATH — find nearest keyframe at or before targetFrame, tick forward
        Keyframe nearest = default;
        // Slow path example: target 1234 with keyframes at 900 and 1200 restores 1200 and runs 34
        // updates. With no keyframe at or before the target, the game state is left untouched, but
        // callers have already moved s_currentFrame.
        bool found = false;
        for (int i = 0; i < s_kfCount; i++)
        {
            int idx = (s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES;
            var kf = s_keyframes[idx];
            if (kf.frame <= targetFrame)
            {
                if (!found || kf.frame > nearest.frame)
                {
                    nearest = kf;
                    found = true;
                }
            }
        }
        if (!found)
        {
            Debug.LogWarning($"[Rewind] No keyframe found at or before frame {targetFrame}");
            return;
        }

        GameSnapshot.Apply(game, nearest.snapshot);
        s_frameCount = nearest.frame;

        // Re-simulate forward — deterministic RNG produces identical results
        var cam = Camera.main;
        // Rendering and sound are muted for the re-simulation, and s_seeking makes the lifecycle
        // hooks skip recording. The listener volume is put back to its earlier value afterwards.
        if (cam != null) cam.enabled = false;
        float oldVol = AudioListener.volume;
        AudioListener.volume = 0f;
        s_seeking = true;

        for (int f = nearest.frame + 1; f <= targetFrame; f++)
        {
            // MasterTick is set before every update, so each GameUpdate advances exactly one
            // frame. Inputs come from ProvideReplayInputs.
            game.dipSwitches |= Game.DipSwitch.MasterTick;
            game.GameUpdate();
        }

        s_seeking = false;
        AudioListener.volume = oldVol;
        if (cam != null) cam.enabled = true;
        PlayVoiceTagAtFrame(targetFrame);
    }

    // ===== Input/keyframe lookup helpers =====

    static FrameInputs? FindInputFrame(int frame)
    {
        // Scans from the newest entry backward and stops at the first entry older than the
        // requested frame. This relies on frame numbers rising through the ring, and returns null
        // when no entry matches.
        for (int i = 0; i < s_inputCount; i++)
        {
            int idx = (s_inputWriteIdx - 1 - i + MAX_INPUT_FRAMES * 2) % MAX_INPUT_FRAMES;
            if (s_inputBuffer[idx].frame == frame) return s_inputBuffer[idx];
            if (s_inputBuffer[idx].frame < frame) break;
        }
        return null;
    }

    /// <summary>
    /// Returns the latest keyframe frame at or before the argument, or -1 when none exists. Callers
    /// pass current - 1 to get a strictly earlier one.
    /// </summary>
    static int FindKeyframeBefore(int beforeFrame)
    {
        int best = -1;
        for (int i = 0; i < s_kfCount; i++)
        {
            int idx = (s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES;
            int f = s_keyframes[idx].frame;
            if (f <= beforeFrame && f > best) best = f;
        }
        return best;
    }

    /// <summary>
    /// Returns the earliest keyframe frame at or after the argument, or -1. Callers pass current +
    /// 1 to get a strictly later one.
    /// </summary>
    static int FindKeyframeAfter(int afterFrame)
    {
        int best = int.MaxValue;
        for (int i = 0; i < s_kfCount; i++)
        {
            int idx = (s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES;
            int f = s_keyframes[idx].frame;
            if (f >= afterFrame && f < best) best = f;
        }
        return best == int.MaxValue ? -1 : best;
    }

    // ===== Rewind truth table =====

    static void BuildTruthTable(Game game)
    {
        // Expects the game to stand at s_oldestFrame. It re-simulates every frame up to
        // s_entryFrame with recorded inputs, storing one snapshot each, and checks each snapshot
        // taken on a keyframe frame against that keyframe. Example: oldest 0 and entry 35999 build
        // 36000 snapshots. The game is left at the last simulated frame, so callers must restore
        // state afterwards.
        var sw = System.Diagnostics.Stopwatch.StartNew();

        float oldVol = AudioListener.volume;
        AudioListener.volume = 0f;
        var cam = Camera.main;
        if (cam != null) cam.enabled = false;

        int totalFrames = s_entryFrame - s_oldestFrame + 1;
        s_truthTable = new GameSnapshotData[totalFrames];
        s_truthTableStart = s_oldestFrame;
        s_truthTableCount = totalFrames;

        // Maps each keyframe's frame to its ring slot, so that the per-frame check is a single
        // lookup.
        var kfFrames = new Dictionary<int, int>();
        for (int i = 0; i < s_kfCount; i++)
        {
            int idx = (s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES;
            kfFrames[s_keyframes[idx].frame] = idx;
        }

        // Slot 0 is the current state. The loop below fills slot i with the state after i more
        // updates, which is frame s_oldestFrame + i.
        s_truthTable[0] = GameSnapshot.Capture(game);
        int mismatches = 0, matches = 0;
        string firstMismatchReason = null;
        int firstMismatchFrame = -1;

        // Verify initial frame is a keyframe
        if (kfFrames.TryGetValue(s_oldestFrame, out int initialKfIdx))
        {
            // SnapshotDiff returns null for a match. Any text it returns names the first differing
            // field.
            string diff = SnapshotDiff.FirstDifference(s_keyframes[initialKfIdx].snapshot, s_truthTable[0], true);
            if (diff != null)
            {
                firstMismatchReason = diff;
                firstMismatchFrame = s_oldestFrame;
                mismatches++;
                Debug.LogError($"[TruthTable] MISMATCH at frame {s_oldestFrame}: {diff}");
            }
            else matches++;
        }

        s_seeking = true;
        SFInput.setSource(SFInput.InputSource.Replay, ProvideReplayInputs);

        for (int i = 1; i < totalFrames; i++)
        {
            game.dipSwitches |= Game.DipSwitch.MasterTick;
            game.GameUpdate();
            s_truthTable[i] = GameSnapshot.Capture(game);

            int frame = s_oldestFrame + i;
            if (kfFrames.TryGetValue(frame, out int kfIdx))
            {
                string diff = SnapshotDiff.FirstDifference(s_keyframes[kfIdx].snapshot, s_truthTable[i], true);
                if (diff != null)
                {
                    if (firstMismatchReason == null) { firstMismatchReason = diff; firstMismatchFrame = frame; }
                    Debug.LogError($"[TruthTable] MISMATCH at keyframe {frame}: {diff}");
                    mismatches++;
                    // Later frames would inherit the divergence, so the build stops here and the
                    // table is discarded below.
                    break; // stop at first fatal desync
                }
                matches++;
            }
        }

        s_seeking = false;
        if (cam != null) cam.enabled = true;
        AudioListener.volume = oldVol;
        sw.Stop();

        // A table with any mismatch is dropped whole. Seeks then fall back to the recent ring and
        // keyframes.
        if (mismatches > 0)
        {
            Debug.LogError($"[TruthTable] INVALID — {mismatches}/{matches + mismatches} keyframes failed. First at frame {firstMismatchFrame}: {firstMismatchReason}. Discarding.");
            s_truthTable = null;
        }
        else
        {
            Debug.Log($"[TruthTable] OK — {totalFrames} frames, {sw.Elapsed.TotalSeconds:F1}s, all {matches} keyframes match.");
        }
    }

    /// <summary>
    /// Returns null with no table or with a frame outside [s_truthTableStart, s_truthTableStart +
    /// count).
    /// </summary>
    static GameSnapshotData GetTruth(int frame)
    {
        if (s_truthTable == null) return null;
        int idx = frame - s_truthTableStart;
        return (idx >= 0 && idx < s_truthTableCount) ? s_truthTable[idx] : null;
    }

    // ===== Rewind verification (drift detection) =====
    // Compares live snapshots against the truth table (or keyframes if no truth table)
    // Logs first differing field in full — any drift here indicates determinism broken

    static GameSnapshotData GetRecentSnapshot(int frame)
    {
        // Walks from the newest slot backward and returns null for frames older than the ring
        // holds. Frames are matched by number, so any order of writes still finds the entry.
        for (int i = 0; i < s_recentCount; i++)
        {
            int idx = (s_recentWriteIdx - 1 - i + RECENT_FRAMES * 2) % RECENT_FRAMES;
            if (s_recentFrameNums[idx] == frame)
                return s_recentSnapshots[idx];
        }
        return null;
    }

    /// <summary>
    /// -1 means nothing checked yet. A frame number can never equal it, so the first frame is
    /// always compared.
    /// </summary>
    static int s_lastVerifiedFrame = -1;

    /// <summary>
    /// Captures the live state and compares it with the truth-table entry for the frame when one
    /// exists. Otherwise it compares only against a keyframe recorded at exactly that frame; frames
    /// between keyframes go unchecked.
    /// </summary>
    static void VerifyAgainstKeyframe(Game game, int frame)
    {
        // Only verify each frame once
        if (frame == s_lastVerifiedFrame) return;
        s_lastVerifiedFrame = frame;

        var live = GameSnapshot.Capture(game);

        // Compare against truth table (most precise) or keyframes (fewer samples)
        GameSnapshotData truth = GetTruth(frame);
        if (truth != null)
        {
            string diff = SnapshotDiff.FirstDifference(truth, live, true);
            if (diff != null)
            {
                Debug.LogError($"[Rewind] DRIFT at frame {frame}: {diff}");
                // Log full diff for first drift to help isolate cascade source
                LogFullDiff(truth, live, frame);
            }
            return;
        }

        // Fallback: compare against nearest keyframe
        for (int i = 0; i < s_kfCount; i++)
        {
            int idx = (s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES;
            if (s_keyframes[idx].frame == frame)
            {
                string diff = SnapshotDiff.FirstDifference(s_keyframes[idx].snapshot, live, true);
                if (diff != null)
                    Debug.LogError($"[Rewind] DRIFT at keyframe {frame}: {diff}");
                return;
            }
        }
    }

    // ===== Step controls =====

    static void TickOneFrame(Game game)
    {
        // Refuses to move past the entry frame. MasterTick is set just for this forced tick and
        // cleared again, so the game stays halted afterwards.
        if (s_currentFrame >= s_entryFrame) return;
        game.dipSwitches |= Game.DipSwitch.MasterTick;
        game.Tick(force: true);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
        s_currentFrame = s_frameCount;
    }

    /// <summary>
    /// Steps back through a full seek, because the game cannot run backward. Near a keyframe this
    /// may re-simulate up to 299 frames.
    /// </summary>
    static void StepBackOneFrame(Game game)
    {
        if (s_currentFrame <= s_oldestFrame) return;
        s_currentFrame--;
        SeekToFrame(game, s_currentFrame);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
    }

    /// <summary>
    /// Jumps to the keyframe strictly before the current frame, or stays put when there is none.
    /// </summary>
    static void StepBackOneKeyframe(Game game)
    {
        int prevKf = FindKeyframeBefore(s_currentFrame - 1);
        if (prevKf < 0) return;
        if (prevKf == s_currentFrame) prevKf = FindKeyframeBefore(prevKf - 1);
        if (prevKf < 0) return;
        s_currentFrame = prevKf;
        SeekToFrame(game, prevKf);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
    }

    /// <summary>
    /// Jumps to the keyframe strictly after the current frame, unless it lies past the entry frame.
    /// </summary>
    static void StepForwardOneKeyframe(Game game)
    {
        int nextKf = FindKeyframeAfter(s_currentFrame + 1);
        if (nextKf < 0 || nextKf > s_entryFrame) return;
        s_currentFrame = nextKf;
        SeekToFrame(game, nextKf);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
    }

    /// <summary>
    /// Tags on the current frame are excluded, so repeated presses walk through earlier tags one at
    /// a time. The result is -1 when none exist.
    /// </summary>
    static int FindTagBefore(int beforeFrame)
    {
        int best = -1;
        foreach (var t in s_tags)
            if (t.frame < beforeFrame && t.frame > best) best = t.frame;
        return best;
    }

    static int FindTagAfter(int afterFrame)
    {
        int best = int.MaxValue;
        foreach (var t in s_tags)
            if (t.frame > afterFrame && t.frame < best) best = t.frame;
        return best == int.MaxValue ? -1 : best;
    }

    /// <summary>
    /// A tag before s_oldestFrame can be chosen here. The seek then needs a keyframe at or before
    /// it.
    /// </summary>
    static void StepToPreviousTag(Game game)
    {
        int prev = FindTagBefore(s_currentFrame);
        if (prev < 0) return;
        s_currentFrame = prev;
        SeekToFrame(game, prev);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
    }

    static void StepToNextTag(Game game)
    {
        int next = FindTagAfter(s_currentFrame);
        if (next < 0 || next > s_entryFrame) return;
        s_currentFrame = next;
        SeekToFrame(game, next);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
    }

    /// <summary>
    /// i = 0 is the oldest stored keyframe and i = s_kfCount - 1 the newest, with the same wrap
    /// arithmetic as GetInputAt.
    /// </summary>
    static Keyframe GetKF(int i) => s_keyframes[(s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES];

    // ===== State-change navigation (L1/R1) =====
    // Builds an index of keyframes where the game state changes,
    // then lets the user jump between them without scrubbing.

    static List<int> s_stateChangeFrames = new List<int>();

    /// <summary>
    /// Lists each keyframe whose game state differs from the previous keyframe's, in ascending
    /// frame order. The first keyframe with a snapshot is listed unless its state value is -1. A
    /// change is only seen at keyframe resolution: the first keyframe in the new state, up to 299
    /// frames after the actual change.
    /// </summary>
    static void BuildStateChangeIndex()
    {
        s_stateChangeFrames.Clear();
        int lastGs = -1;
        for (int i = 0; i < s_kfCount; i++)
        {
            var kf = GetKF(i);
            if (kf.snapshot != null && kf.snapshot.gameState != lastGs)
            {
                s_stateChangeFrames.Add(kf.frame);
                lastGs = kf.snapshot.gameState;
            }
        }
    }

    /// <summary>
    /// Scans from the end, so the result is the latest listed frame strictly before the argument.
    /// </summary>
    static int FindStateChangeBefore(int beforeFrame)
    {
        for (int i = s_stateChangeFrames.Count - 1; i >= 0; i--)
            if (s_stateChangeFrames[i] < beforeFrame) return s_stateChangeFrames[i];
        return -1;
    }

    static int FindStateChangeAfter(int afterFrame)
    {
        for (int i = 0; i < s_stateChangeFrames.Count; i++)
            if (s_stateChangeFrames[i] > afterFrame) return s_stateChangeFrames[i];
        return -1;
    }

    /// <summary>
    /// Takes the nearer of the previous state change and the previous keyframe, so a jump never
    /// goes back more than one keyframe. Example: current 1000, change at 300, keyframe at 900
    /// gives 900.
    /// </summary>
    static void StepToPreviousStateChange(Game game)
    {
        int prevChange = FindStateChangeBefore(s_currentFrame);
        int prevKf = FindKeyframeBefore(s_currentFrame - 1);
        int target = Mathf.Max(prevChange, prevKf);
        if (target < 0) return;
        s_currentFrame = target;
        SeekToFrame(game, target);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
        playState = PlayState.Paused;
    }

    /// <summary>
    /// Takes the nearer of the next state change and the next keyframe, dropping any candidate past
    /// the entry frame. Example: current 1000, change at 1500, keyframe at 1200, entry 1300 gives
    /// 1200.
    /// </summary>
    static void StepToNextStateChange(Game game)
    {
        int nextChange = FindStateChangeAfter(s_currentFrame);
        int nextKf = FindKeyframeAfter(s_currentFrame + 1);
        int target;
        if (nextChange < 0 || nextChange > s_entryFrame) target = nextKf;
        else if (nextKf < 0 || nextKf > s_entryFrame) target = nextChange;
        else target = Mathf.Min(nextChange, nextKf);
        if (target < 0 || target > s_entryFrame) return;
        s_currentFrame = target;
        SeekToFrame(game, target);
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
        playState = PlayState.Paused;
    }

    // ===== Quick tag panel =====
    // Pause-style sub-menu opened with C. Shows predefined tag templates the
    // user can toggle on the current frame, with a D / Mic option for voice tags.

    public static readonly string[] QuickTags = new[]
    {
        "Ball went through player",
        "GK dive looked wrong",
        "Player stuck / not moving",
        "Wrong player selected",
        "Camera felt off",
        "Trajectory looked strange",
        "Other",
    };

    /// <summary>
    /// s_tagPanelCursor runs from 0 to QuickTags.Length. The last value selects the voice-tag row.
    /// </summary>
    static bool s_tagPanelOpen;
    static int s_tagPanelCursor;
    static GameObject s_tagPanelRoot;
    static TMPro.TextMeshProUGUI s_tagPanelText;
    /// <summary>
    /// When true, ApplyPendingReplay runs BuildTruthTable before playback, which re-simulates the
    /// whole file once.
    /// </summary>
    public static bool s_buildTruthTable;

    /// <summary>
    /// Opening the panel pauses playback, so tags are added to a frame that stays fixed.
    /// </summary>
    static void OpenTagPanel(Game game)
    {
        s_tagPanelOpen = true;
        s_tagPanelCursor = 0;
        game.dipSwitches &= ~Game.DipSwitch.MasterTick;
        s_direction = 0;
        playState = PlayState.Paused;
        UpdateTagPanel();
        if (s_tagPanelRoot != null) s_tagPanelRoot.SetActive(true);
    }

    static void CloseTagPanel()
    {
        s_tagPanelOpen = false;
        if (s_tagPanelRoot != null) s_tagPanelRoot.SetActive(false);
    }

    /// <summary>
    /// Built once and kept across scene loads. Its sorting order of 2500 draws it above the overlay
    /// canvas, which uses 2000. It starts hidden, and OpenTagPanel shows it.
    /// </summary>
    static void EnsureTagPanel()
    {
        if (s_tagPanelRoot != null) return;

        var go = new GameObject("TagPanel", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_tagPanelRoot = go;

        var canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 2500;

        var scaler = go.GetComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        var bg = CreateUIElement<UnityEngine.UI.Image>(go.transform, "Bg");
        bg.color = new Color(0f, 0f, 0f, 0.85f);
        var bgRt = bg.GetComponent<RectTransform>();
        bgRt.anchorMin = new Vector2(0.3f, 0.25f);
        bgRt.anchorMax = new Vector2(0.7f, 0.75f);
        bgRt.offsetMin = bgRt.offsetMax = Vector2.zero;

        go.SetActive(false);

        s_tagPanelText = CreateTMP(bg.transform, "Content", "", new Vector2(0.05f, 0.05f), new Vector2(0.95f, 0.95f), 24f, TMPro.TextAlignmentOptions.Left);
    }

    /// <summary>
    /// Rebuilds the whole panel text each call. Each quick tag row shows a marker when a tag with
    /// exactly that text exists on the current frame, and the voice row shows recording, recorded
    /// or empty.
    /// </summary>
    static void UpdateTagPanel()
    {
        if (s_tagPanelText == null) return;

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"TAG FRAME {s_currentFrame}\n");

        for (int i = 0; i < QuickTags.Length; i++)
        {
            bool exists = HasTagOnFrame(s_currentFrame, QuickTags[i]);
            string prefix = i == s_tagPanelCursor ? "▸ " : "  ";
            string check = exists ? "  [●]" : "";
            sb.AppendLine(prefix + QuickTags[i] + check);
        }

        bool hasVoice = HasVoiceTagOnFrame(s_currentFrame);
        string vprefix = s_tagPanelCursor == QuickTags.Length ? "▸ " : "  ";
        if (MicRecorder.IsRecording)
        {
            sb.AppendLine($"\n{vprefix}● Voice: {MicRecorder.RecordingTime:F1}s recording...");
        }
        else if (hasVoice)
        {
            sb.AppendLine($"\n{vprefix}🎙 Voice tag recorded  [A]=delete");
        }
        else
        {
            sb.AppendLine($"\n{vprefix}🎙 No voice tag  [D]=record");
        }

        sb.AppendLine("\n[A] Toggle  [D] Voice  [B] Close");
        s_tagPanelText.text = sb.ToString();
    }

    static bool HasTagOnFrame(int frame, string text)
    {
        foreach (var t in s_tags)
            if (t.frame == frame && t.text == text) return true;
        return false;
    }

    /// <summary>
    /// Any tag with non-empty audio counts, whatever its text.
    /// </summary>
    static bool HasVoiceTagOnFrame(int frame)
    {
        foreach (var t in s_tags)
            if (t.frame == frame && t.audio != null && t.audio.Length > 0) return true;
        return false;
    }

    /// <summary>
    /// Removes the most recently added matching tag if one exists, otherwise adds a new one.
    /// Repeated presses therefore alternate between present and absent.
    /// </summary>
    static void ToggleTagOnFrame(int frame, string text)
    {
        for (int i = s_tags.Count - 1; i >= 0; i--)
        {
            if (s_tags[i].frame == frame && s_tags[i].text == text)
            {
                s_tags.RemoveAt(i);
                s_tagsModifiedDuringViewing = true;
                return;
            }
        }
        AddTag(frame, text);
    }

    /// <summary>
    /// Removes only the most recently added voice tag on the frame. Other voice tags on that frame
    /// remain.
    /// </summary>
    static void DeleteVoiceTagOnFrame(int frame)
    {
        for (int i = s_tags.Count - 1; i >= 0; i--)
        {
            if (s_tags[i].frame == frame && s_tags[i].audio != null && s_tags[i].audio.Length > 0)
            {
                s_tags.RemoveAt(i);
                s_tagsModifiedDuringViewing = true;
                return;
            }
        }
    }

    static void HandleTagPanelInput(Game game)
    {
        int total = QuickTags.Length; // voice tag option = index QuickTags.Length

        if (SFInput.arcade1P(PlayerController.Mask.Up, HW))
        {
            // The list has total + 1 rows including voice. Example with 7 quick tags: Up from row
            // 0 gives (0 - 1 + 8) % 8 = 7, the voice row. Down from 7 wraps to 0.
            s_tagPanelCursor = (s_tagPanelCursor - 1 + total + 1) % (total + 1);
            UpdateTagPanel();
        }
        else if (SFInput.arcade1P(PlayerController.Mask.Down, HW))
        {
            s_tagPanelCursor = (s_tagPanelCursor + 1) % (total + 1);
            UpdateTagPanel();
        }
        else if (SFInput.arcade1P(PlayerController.Mask.A, HW))
        {
            // A on a quick-tag row toggles it. A on the voice row deletes the voice tag.
            if (s_tagPanelCursor < QuickTags.Length)
                ToggleTagOnFrame(s_currentFrame, QuickTags[s_tagPanelCursor]);
            else
                DeleteVoiceTagOnFrame(s_currentFrame);
            UpdateTagPanel();
        }
        else if (SFInput.arcade1P(PlayerController.Mask.D, HW))
        {
            if (MicRecorder.IsRecording)
                FinishVoiceTag();
            else
                MicRecorder.StartRecording();
            UpdateTagPanel();
        }
        else if (SFInput.arcade1P(PlayerController.Mask.B, HW))
        {
            // Closing the panel during a recording stops the microphone without storing a tag.
            if (MicRecorder.IsRecording)
                MicRecorder.StopRecording();
            CloseTagPanel();
        }

        // Auto-finish long recordings
        if (MicRecorder.IsRecording && MicRecorder.RecordingTime >= 30f)
        {
            // A recording reaching 30 seconds is stored as a tag even without a D press.
            FinishVoiceTag();
            UpdateTagPanel();
        }
    }

    // ===== Input injection (replay mode) =====

    static void ProvideReplayInputs(int frame)
    {
        // Overwrites each controller's inputs with the recorded values for the frame, up to the
        // smaller of the two controller counts. A frame with no recorded entry leaves the current
        // inputs as they are.
        var fi = FindInputFrame(frame);
        if (!fi.HasValue) return;
        var ctrls = SFInput.getPlayerControllers();
        for (int i = 0; i < ctrls.Count && i < fi.Value.controllers.Length; i++)
        {
            var p = ctrls[i];
            var d = fi.Value.controllers[i];
            p.inputs = d.inputs;
            p.inputsHeld = d.inputsHeld;
            p.moveDirection = new Vector3(d.moveDirX, 0, d.moveDirZ);
        }
    }

    // ===== Tags =====

    static void AddTag(int frame, string text, float[] audio = null, int freq = 0, string mic = null)
    {
        // Any addition marks tags as modified, so leaving the viewer rewrites the file.
        s_tags.Add(new Tag { frame = frame, text = text, audio = audio, audioFreq = freq, micName = mic });
        s_tagsModifiedDuringViewing = true;
        Debug.Log($"[Rewind] Tag at frame {frame}: {text ?? "(silent marker)"}");
    }

    static void FinishVoiceTag()
    {
        var (audio, freq, mic) = MicRecorder.StopRecording();
        // Voice tags carry null text and are placed on the current viewing frame, not on the frame
        // where recording started.
        AddTag(s_currentFrame, null, audio, freq, mic);
    }

    /// <summary>
    /// Starts the first voice tag found on the frame through one persistent AudioSource, made on
    /// first use. Seeking back to the same frame right away does not replay it.
    /// </summary>
    static void PlayVoiceTagAtFrame(int frame)
    {
        if (frame == s_lastPlayedTagFrame) return;
        s_lastPlayedTagFrame = frame;

        foreach (var tag in s_tags)
        {
            if (tag.frame == frame && tag.audio != null && tag.audio.Length > 0)
            {
                if (s_audioSource == null)
                {
                    var audioGo = new GameObject("RewindAudio");
                    UnityEngine.Object.DontDestroyOnLoad(audioGo);
                    s_audioSource = audioGo.AddComponent<AudioSource>();
                }
                // One mono channel, sample count equal to the array length, at the frequency saved
                // with the tag.
                var clip = AudioClip.Create("voice_tag", tag.audio.Length, 1, tag.audioFreq, false);
                clip.SetData(tag.audio, 0);
                // The previous tag's clip was made here too, and goes.
                if (s_audioSource.clip != null) UnityEngine.Object.Destroy(s_audioSource.clip);
                s_audioSource.clip = clip;
                s_audioSource.Play();
                break;
            }
        }
    }

    // ===== Incremental flush =====

    static void FlushAppend()
    {
        // Appends only what was recorded since the last flush, in the order keyframes, inputs,
        // tags. Record types therefore interleave from chunk to chunk, and the loader reads them
        // by type byte. Example: 900 inputs recorded with 600 flushed writes the last 300 ring
        // entries.
        long inputsPending = s_totalInputsRecorded - s_lastFlushedInputs;
        long kfsPending = s_totalKfsRecorded - s_lastFlushedKfs;
        int tagsPending = s_tags.Count - s_lastFlushedTags;
        if (inputsPending == 0 && kfsPending == 0 && tagsPending == 0) return;

        // Clamp to what's actually in the ring buffer
        if (inputsPending > s_inputCount) inputsPending = s_inputCount;
        // When more entries were recorded than the ring holds, the overwritten ones are lost and
        // only the ring's contents are written.
        if (kfsPending > s_kfCount) kfsPending = s_kfCount;

        string dir = System.IO.Path.Combine(Application.persistentDataPath, "replays");
        if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);

        bool isNewFile = s_liveReplayPath == null;
        if (isNewFile)
        {
            // A new file is named from the three-digit game index and the local time. The
            // controller count is fixed here for every input record that follows.
            s_liveReplayPath = System.IO.Path.Combine(
                dir, $"G{s_gameIndex:D3}_{DateTime.Now:yyyyMMdd_HHmmss}.sfr");
            s_controllerCount = (byte)SFInput.getPlayerControllers().Count;
        }

        // Create truncates only for a new file. Later chunks open in Append mode, so nothing
        // already written is rewritten.
        using (var fs = new System.IO.FileStream(s_liveReplayPath,
            isNewFile ? System.IO.FileMode.Create : System.IO.FileMode.Append,
            System.IO.FileAccess.Write))
        using (var bw = new System.IO.BinaryWriter(fs, System.Text.Encoding.UTF8))
        {
            if (isNewFile)
            {
                WriteBinaryHeader(bw);
            }

            // Append pending keyframes
            for (long i = 0; i < kfsPending; i++)
            {
                // Reads the last kfsPending ring entries, oldest first, with the same wrap
                // arithmetic as GetKF.
                int src = (int)((s_kfWriteIdx - kfsPending + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES);
                WriteBinaryKeyframe(bw, s_keyframes[src]);
            }

            // Append pending inputs
            for (long i = 0; i < inputsPending; i++)
            {
                int src = (int)((s_inputWriteIdx - inputsPending + i + MAX_INPUT_FRAMES * 2) % MAX_INPUT_FRAMES);
                WriteBinaryInput(bw, s_inputBuffer[src]);
            }

            // Append new tags
            for (int i = s_lastFlushedTags; i < s_tags.Count; i++)
                WriteBinaryTag(bw, s_tags[i]);
        }

        // All marks move to the current totals, including entries dropped by the clamp, so they
        // are not retried.
        s_lastFlushedInputs = s_totalInputsRecorded;
        s_lastFlushedKfs = s_totalKfsRecorded;
        s_lastFlushedTags = s_tags.Count;

    }

    // ===== Binary chunked format =====

    static readonly byte[] SFR2_MAGIC = new byte[] { 0x53, 0x46, 0x52, 0x32 }; // "SFR2"

    /// <summary>
    /// Header layout: magic, int version 2, game index, compat, display and time strings, one
    /// controller-count byte, then match settings (two team bytes, game type, match mode, cup flag,
    /// stadium name, straight-to-game flag). LoadBinaryReplay reads these in the same order and
    /// reads the settings only for version 2 and above.
    /// </summary>
    static void WriteBinaryHeader(System.IO.BinaryWriter bw)
    {
        bw.Write(SFR2_MAGIC);
        bw.Write(2); // version
        bw.Write(s_gameIndex);
        WriteString16(bw, Version.Compat);
        WriteString16(bw, Version.Display);
        WriteString16(bw, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        bw.Write(s_controllerCount);
        bw.Write((byte)SelectScreen.currentPos1);
        bw.Write((byte)SelectScreen.currentPos2);
        bw.Write((byte)SKMain.Instance.GetGameType());
        bw.Write((byte)SKMain.s_matchMode);
        bw.Write(SKMain.s_cupActive);
        WriteString16(bw, Game.Instance != null ? Game.Instance.m_currentStadiumName : "Training Field");
        bw.Write(SKMain.s_straightToGame);
    }

    /// <summary>
    /// Fixed-width record: type byte, frame, then for each of s_controllerCount slots two ints and
    /// two floats. That is 1 + 4 + 16 × count bytes, 85 for five controllers. Missing controllers
    /// are written as zeros, and controllers beyond the count are dropped.
    /// </summary>
    static void WriteBinaryInput(System.IO.BinaryWriter bw, FrameInputs fi)
    {
        bw.Write((byte)1); // type = input
        bw.Write(fi.frame);
        int snCount = fi.controllers?.Length ?? 0;
        for (int p = 0; p < s_controllerCount; p++)
        {
            if (p < snCount)
            {
                bw.Write(fi.controllers[p].inputs);
                bw.Write(fi.controllers[p].inputsHeld);
                bw.Write(fi.controllers[p].moveDirX);
                bw.Write(fi.controllers[p].moveDirZ);
            }
            else
            {
                bw.Write(0); bw.Write(0);
                bw.Write(0f); bw.Write(0f);
            }
        }
    }

    /// <summary>
    /// The snapshot is length-prefixed, so a reader can load or skip it without knowing its inner
    /// format.
    /// </summary>
    static void WriteBinaryKeyframe(System.IO.BinaryWriter bw, Keyframe kf)
    {
        bw.Write((byte)2); // type = keyframe
        bw.Write(kf.frame);
        byte[] data = SnapshotSerializer.Serialize(kf.snapshot);
        bw.Write(data.Length);
        bw.Write(data);
    }

    /// <summary>
    /// Flag 0x01 means a text string follows, and 0x04 means compressed audio follows. Flag 0x02,
    /// the uncompressed form, is only read, never written.
    /// </summary>
    static void WriteBinaryTag(System.IO.BinaryWriter bw, Tag tag)
    {
        bw.Write((byte)3); // type = tag
        bw.Write(tag.frame);
        byte flags = 0;
        if (tag.text != null) flags |= 0x01;
        if (tag.audio != null && tag.audio.Length > 0) flags |= 0x04; // compressed audio
        bw.Write(flags);
        if ((flags & 0x01) != 0) WriteString16(bw, tag.text);
        if ((flags & 0x04) != 0)
        {
            bw.Write(tag.audio.Length); // sample count
            bw.Write(tag.audioFreq);
            WriteString16(bw, tag.micName ?? "");
            byte[] compressed = CompressAudio(tag.audio);
            bw.Write(compressed.Length);
            bw.Write(compressed);
        }
    }

    // Convert float[] audio to compressed byte array (16-bit PCM + GZip)
    static byte[] CompressAudio(float[] samples)
    {
        // Convert to 16-bit PCM
        byte[] raw = new byte[samples.Length * 2];
        for (int i = 0; i < samples.Length; i++)
        {
            // Scales each sample to 16 bits, clamped, and stores it little-endian. Example: 0.5
            // becomes 16383, written as bytes 0xFF then 0x3F. Values outside [-1, 1] saturate.
            short val = (short)Mathf.Clamp(samples[i] * 32767f, short.MinValue, short.MaxValue);
            raw[i * 2] = (byte)(val & 0xFF);
            raw[i * 2 + 1] = (byte)((val >> 8) & 0xFF);
        }
        // GZip compress
        using var ms = new System.IO.MemoryStream();
        // The GZip stream must be disposed before ToArray, so that its final block reaches the
        // memory stream.
        using (var gz = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
            gz.Write(raw, 0, raw.Length);
        return ms.ToArray();
    }

    // Decompress back to float[]
    static float[] DecompressAudio(byte[] compressed, int sampleCount)
    {
        using var ms = new System.IO.MemoryStream(compressed);
        using var gz = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress);
        // Read may return fewer bytes than asked, so it loops until the buffer is full or the
        // stream ends. A short stream leaves the remaining samples at zero.
        byte[] raw = new byte[sampleCount * 2];
        int total = 0;
        while (total < raw.Length)
        {
            int read = gz.Read(raw, total, raw.Length - total);
            if (read == 0) break;
            total += read;
        }
        float[] samples = new float[sampleCount];
        for (int i = 0; i < sampleCount; i++)
        {
            // Reassembles the little-endian 16-bit value and divides by 32767, the inverse of
            // CompressAudio. Example: 16383 gives about 0.49997.
            short val = (short)(raw[i * 2] | (raw[i * 2 + 1] << 8));
            samples[i] = val / 32767f;
        }
        return samples;
    }

    /// <summary>
    /// Footer record: oldest frame and newest input frame, 0 when no input exists. LoadBinaryReplay
    /// stops reading at it.
    /// </summary>
    static void WriteBinaryFooter(System.IO.BinaryWriter bw)
    {
        bw.Write((byte)4); // type = metadata
        bw.Write(s_oldestFrame);
        int newestFrame = s_inputCount > 0
            ? s_inputBuffer[(s_inputWriteIdx - 1 + MAX_INPUT_FRAMES) % MAX_INPUT_FRAMES].frame
            : 0;
        bw.Write(newestFrame);
    }

    /// <summary>
    /// Strings carry a ushort byte-count prefix followed by UTF-8 bytes. Null is written as an
    /// empty string.
    /// </summary>
    static void WriteString16(System.IO.BinaryWriter bw, string s)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s ?? "");
        bw.Write((ushort)bytes.Length);
        bw.Write(bytes);
    }

    static string ReadString16(System.IO.BinaryReader br)
    {
        ushort len = br.ReadUInt16();
        return System.Text.Encoding.UTF8.GetString(br.ReadBytes(len));
    }

    // ===== Export =====

    public static string ExportReplay()
    {
        // Returns null when nothing was recorded. A live file gets its last chunk and a footer and
        // is returned. Without one, the whole ring contents go into a new file, which means
        // nothing was flushed yet.
        if (s_inputCount == 0 && s_kfCount == 0)
        { Debug.LogWarning("[Rewind] Nothing to export — no recorded data"); return null; }

        FlushAppend();
        if (s_liveReplayPath != null)
        {
            using (var fs = new System.IO.FileStream(s_liveReplayPath,
                System.IO.FileMode.Append, System.IO.FileAccess.Write))
            using (var bw = new System.IO.BinaryWriter(fs, System.Text.Encoding.UTF8))
                WriteBinaryFooter(bw);

            var finalInfo = new System.IO.FileInfo(s_liveReplayPath);
            Debug.Log($"[Rewind] Exported {s_liveReplayPath} ({finalInfo.Length / 1048576.0f:F2} MB, {s_totalInputsRecorded} frames, {s_totalKfsRecorded} keyframes, {s_tags.Count} tags)");
            return s_liveReplayPath;
        }

        // No live path — create new from buffer (fallback)
        string dir = System.IO.Path.Combine(Application.persistentDataPath, "replays");
        if (!System.IO.Directory.Exists(dir)) System.IO.Directory.CreateDirectory(dir);
        // The fallback rebuilds the file from the rings alone, so anything older than the rings is
        // not included.
        string path = System.IO.Path.Combine(dir,
            $"G{s_gameIndex:D3}_{DateTime.Now:yyyyMMdd_HHmmss}.sfr");
        s_controllerCount = (byte)SFInput.getPlayerControllers().Count;
        using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        using (var bw = new System.IO.BinaryWriter(fs, System.Text.Encoding.UTF8))
        {
            WriteBinaryHeader(bw);
            for (int i = 0; i < s_kfCount; i++)
                WriteBinaryKeyframe(bw, s_keyframes[(s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES]);
            for (int i = 0; i < s_inputCount; i++)
                WriteBinaryInput(bw, s_inputBuffer[(s_inputWriteIdx - s_inputCount + i + MAX_INPUT_FRAMES * 2) % MAX_INPUT_FRAMES]);
            foreach (var tag in s_tags) WriteBinaryTag(bw, tag);
            WriteBinaryFooter(bw);
        }
        var info = new System.IO.FileInfo(path);
        Debug.Log($"[Rewind] Exported {path} ({info.Length / 1048576.0f:F2} MB, {s_inputCount} frames, {s_kfCount} keyframes, {s_tags.Count} tags)");
        return path;
    }

    /// <summary>
    /// Rewrites the whole file from the current rings and tags, but only after tag edits. The
    /// loaded file is rewritten when there is one, otherwise the live recording. Only a loaded file
    /// gets a footer here. The flush marks move to the current totals, so later flushes append only
    /// newer data.
    /// </summary>
    static void ReExportWithUpdatedTags()
    {
        if (!s_tagsModifiedDuringViewing) return;
        if (s_inputCount == 0 && s_kfCount == 0) return;

        string path = s_replaySourcePath ?? s_liveReplayPath;
        if (string.IsNullOrEmpty(path)) return;

        s_controllerCount = (byte)SFInput.getPlayerControllers().Count;

        // Create truncates the file. Anything older than the rings is dropped from it.
        using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        using (var bw = new System.IO.BinaryWriter(fs, System.Text.Encoding.UTF8))
        {
            WriteBinaryHeader(bw);
            for (int i = 0; i < s_kfCount; i++)
                WriteBinaryKeyframe(bw, s_keyframes[(s_kfWriteIdx - s_kfCount + i + MAX_KEYFRAMES * 2) % MAX_KEYFRAMES]);
            for (int i = 0; i < s_inputCount; i++)
                WriteBinaryInput(bw, s_inputBuffer[(s_inputWriteIdx - s_inputCount + i + MAX_INPUT_FRAMES * 2) % MAX_INPUT_FRAMES]);
            foreach (var tag in s_tags) WriteBinaryTag(bw, tag);
            // The live file gets its footer at the match's end; recording appends after this.
            if (s_replaySourcePath != null) WriteBinaryFooter(bw);
        }
        s_lastFlushedInputs = s_totalInputsRecorded; s_lastFlushedKfs = s_totalKfsRecorded; s_lastFlushedTags = s_tags.Count;

        var info = new System.IO.FileInfo(path);
        Debug.Log($"[Rewind] Re-exported with tags: {path} ({info.Length / 1048576.0f:F2} MB, {s_tags.Count} tags, was {s_tagCountAtViewStart})");
        s_tagsModifiedDuringViewing = false;
    }

    public static LoadedReplay LoadReplayFile(string path)
    {
        try
        {
            // Only the first four bytes decide the format. The file is closed again before the
            // chosen loader reopens it.
            byte[] magic = new byte[4];
            using (var fs = System.IO.File.OpenRead(path))
                if (fs.Read(magic, 0, 4) < 4) { Debug.LogError("[Rewind] File too small to be a replay."); return null; }

            if (magic[0] == SFR2_MAGIC[0] && magic[1] == SFR2_MAGIC[1] &&
                magic[2] == SFR2_MAGIC[2] && magic[3] == SFR2_MAGIC[3])
                return LoadBinaryReplay(path);

            // Files starting with the gzip signature go to the legacy JSON loader.
            if (magic[0] == 0x1F && magic[1] == 0x8B)
                return LoadLegacyGzipReplay(path);

            Debug.LogError($"[Rewind] Unknown replay format: {magic[0]:X2} {magic[1]:X2} {magic[2]:X2} {magic[3]:X2}");
            return null;
        }
        catch (Exception e) { Debug.LogError("[Rewind] Failed to load replay: " + e.Message); return null; }
    }

    // Legacy JSON+gzip format support (SFR1/files without magic)
    static LoadedReplay LoadLegacyGzipReplay(string path)
    {
        // Reads the whole gzip stream into memory and parses it as JSON into ReplayFile. Team
        // indices come from the current selection screen, because this format stores none.
        byte[] bytes;
        using (var fin = System.IO.File.OpenRead(path))
        using (var gz = new System.IO.Compression.GZipStream(fin, System.IO.Compression.CompressionMode.Decompress))
        using (var m = new System.IO.MemoryStream()) { gz.CopyTo(m); bytes = m.ToArray(); }
        string json = System.Text.Encoding.UTF8.GetString(bytes);

        var rf = JsonUtility.FromJson<ReplayFile>(json);
        // An empty compat string is accepted. Any other compat value that differs from the build
        // rejects the file.
        if (!string.IsNullOrEmpty(rf.compat) && rf.compat != Version.Compat)
        {
            Debug.LogError($"[Rewind] Replay version mismatch: file '{rf.displayVersion}', build '{Version.Display}'");
            return null;
        }
        s_pendingReplay = rf;
        s_replaySourcePath = path;
        Debug.Log($"[Rewind] Loaded legacy replay: G{rf.gameIndex:D3}, {rf.keyframes?.Count ?? 0} kf, {rf.inputs?.Count ?? 0} inputs, {rf.tags?.Count ?? 0} tags");
        return new LoadedReplay { gameIndex = rf.gameIndex, team1Index = SelectScreen.currentPos1, team2Index = SelectScreen.currentPos2 };
    }

    // Current binary (SFR2) format
    static LoadedReplay LoadBinaryReplay(string path)
    {
        // Reads records until the footer, an unknown type or the end of the file. Each input
        // record uses the controller count from this file's header. The match settings keep their
        // defaults for files older than version 2.
        ReplayFile rf = new ReplayFile { keyframes = new(), inputs = new(), tags = new() };
        int savedTeam1 = -1, savedTeam2 = -1;
        SKMain.GameType savedType = SKMain.GameType.None;
        SKMain.MatchMode savedMode = SKMain.MatchMode.PvCPU;
        bool savedCup = false;
        string savedStadium = "Training Field";
        bool savedStraightToGame = false;
        using (var fs = System.IO.File.OpenRead(path))
        using (var br = new System.IO.BinaryReader(fs, System.Text.Encoding.UTF8))
        {
            br.ReadBytes(4); // magic
            int fileVersion = br.ReadInt32();
            rf.gameIndex = br.ReadInt32();
            rf.compat = ReadString16(br);
            rf.displayVersion = ReadString16(br);
            rf.timestamp = ReadString16(br);
            byte controllerCount = br.ReadByte();
            if (fileVersion >= 2)
            {
                savedTeam1 = br.ReadByte();
                savedTeam2 = br.ReadByte();
                savedType = (SKMain.GameType)br.ReadByte();
                savedMode = (SKMain.MatchMode)br.ReadByte();
                savedCup = br.ReadBoolean();
                savedStadium = ReadString16(br);
                savedStraightToGame = br.ReadBoolean();
            }

            if (!string.IsNullOrEmpty(rf.compat) && rf.compat != Version.Compat)
            {
                Debug.LogError($"[Rewind] Replay version mismatch: file '{rf.displayVersion}', build '{Version.Display}'");
                return null;
            }
            // Records come in any order. A truncated final record throws, and LoadReplayFile
            // catches it and reports failure.
            while (fs.Position < fs.Length)
            {
                byte type = br.ReadByte();
                if (type == 1) // input
                {
                    int frame = br.ReadInt32();
                    var snd = new SerializedInput
                    {
                        frame = frame,
                        inputs = new int[controllerCount], inputsHeld = new int[controllerCount],
                        moveDirX = new float[controllerCount], moveDirZ = new float[controllerCount]
                    };
                    for (int p = 0; p < controllerCount; p++)
                    {
                        snd.inputs[p] = br.ReadInt32();
                        snd.inputsHeld[p] = br.ReadInt32();
                        snd.moveDirX[p] = br.ReadSingle();
                        snd.moveDirZ[p] = br.ReadSingle();
                    }
                    rf.inputs.Add(snd);
                }
                else if (type == 2) // keyframe
                {
                    int frame = br.ReadInt32();
                    int len = br.ReadInt32();
                    byte[] data = br.ReadBytes(len);
                    rf.keyframes.Add(new SerializedKeyframe { frame = frame, snapshotBinary = data });
                }
                else if (type == 3) // tag
                {
                    int frame = br.ReadInt32();
                    byte flags = br.ReadByte();
                    string text = null;
                    float[] audio = null;
                    string mic = null;
                    int freq = 0;
                    if ((flags & 0x01) != 0) text = ReadString16(br);
                    if ((flags & 0x02) != 0)
                    {
                        // Legacy uncompressed audio
                        int audioLen = br.ReadInt32();
                        freq = br.ReadInt32();
                        mic = ReadString16(br);
                        byte[] raw = br.ReadBytes(audioLen * sizeof(float));
                        audio = new float[audioLen];
                        // Legacy tags hold raw float bytes, 4 per sample, copied straight into the
                        // array.
                        Buffer.BlockCopy(raw, 0, audio, 0, raw.Length);
                    }
                    else if ((flags & 0x04) != 0)
                    {
                        // Compressed audio (16-bit PCM + GZip)
                        int sampleCount = br.ReadInt32();
                        freq = br.ReadInt32();
                        mic = ReadString16(br);
                        int compressedLen = br.ReadInt32();
                        byte[] compressed = br.ReadBytes(compressedLen);
                        audio = DecompressAudio(compressed, sampleCount);
                    }
                    rf.tags.Add(new SerializedTag { frame = frame, text = text,
                        audioBase64 = audio != null ? "_compressed_" : null, audioFreq = freq, micName = mic, decodedAudio = audio });
                }
                else if (type == 4) // metadata footer
                {
                    rf.oldestFrame = br.ReadInt32();
                    rf.newestFrame = br.ReadInt32();
                    break;
                }
                else
                {
                    Debug.LogWarning($"[Rewind] Unknown record type 0x{type:X2} at position {fs.Position - 1}");
                    break;
                }
            }
            // A file without a footer takes its frame range from its first and last input records.
            if (rf.oldestFrame == 0 && rf.newestFrame == 0 && rf.inputs.Count > 0)
            {
                rf.oldestFrame = rf.inputs[0].frame;
                rf.newestFrame = rf.inputs[rf.inputs.Count - 1].frame;
            }
        }
        // Nothing is applied yet. OnUpdateStart applies the file on the update where
        // SKMain.s_replayPending and the pending data are both present.
        s_pendingReplay = rf;
        s_replaySourcePath = path;
        Debug.Log($"[Rewind] Loaded binary replay: G{rf.gameIndex:D3}, {rf.keyframes.Count} kf, {rf.inputs.Count} inputs, {rf.tags.Count} tags, teams={savedTeam1}/{savedTeam2} type={savedType} mode={savedMode} cup={savedCup} stadium={savedStadium}");
        return new LoadedReplay {
            gameIndex = rf.gameIndex,
            team1Index = savedTeam1 >= 0 ? savedTeam1 : SelectScreen.currentPos1,
            team2Index = savedTeam2 >= 0 ? savedTeam2 : SelectScreen.currentPos2,
            gameType = savedType, matchMode = savedMode, cupActive = savedCup, stadiumName = savedStadium, straightToGame = savedStraightToGame
        };
    }

    public static void ApplyPendingReplay(Game game)
    {
        // Consumed once. Clearing the field first means a failure below cannot apply it again.
        if (s_pendingReplay == null) return;
        var rf = s_pendingReplay;
        s_pendingReplay = null;

        if (rf.keyframes == null || rf.keyframes.Count == 0)
        { Debug.LogError("[Rewind] Replay has no keyframes — nothing to play back."); return; }

        // The rings are refilled from slot 0, so the first keyframe lands in s_keyframes[0].
        // Entries beyond the ring sizes are dropped.
        s_kfCount = 0; s_kfWriteIdx = 0;
        s_inputCount = 0; s_inputWriteIdx = 0;
        s_tags.Clear();

        foreach (var skf in rf.keyframes)
        {
            if (s_kfCount >= MAX_KEYFRAMES) break;
            s_keyframes[s_kfWriteIdx] = new Keyframe { frame = skf.frame, snapshot = SnapshotSerializer.Deserialize(skf.snapshotBinary) };
            s_kfWriteIdx = (s_kfWriteIdx + 1) % MAX_KEYFRAMES;
            s_kfCount++;
        }

        BuildStateChangeIndex();

        if (rf.inputs != null)
        foreach (var si in rf.inputs)
        {
            if (s_inputCount >= MAX_INPUT_FRAMES) break;
            // The controller count comes from each record's arrays, so records of different widths
            // load as written.
            int n = si.inputs?.Length ?? 0;
            var controllers = new InputFrame[n];
            for (int p = 0; p < n; p++)
                controllers[p] = new InputFrame
                {
                    inputs = si.inputs[p],
                    inputsHeld = si.inputsHeld[p],
                    moveDirX = si.moveDirX[p],
                    moveDirZ = si.moveDirZ[p]
                };
            s_inputBuffer[s_inputWriteIdx] = new FrameInputs { frame = si.frame, controllers = controllers };
            s_inputWriteIdx = (s_inputWriteIdx + 1) % MAX_INPUT_FRAMES;
            s_inputCount++;
        }

        if (rf.tags != null)
            foreach (var st in rf.tags)
            {
                float[] a = st.decodedAudio
                    ?? (!string.IsNullOrEmpty(st.audioBase64) && st.audioBase64 != "_compressed_"
                        ? Base64ToAudio(st.audioBase64) : null);
                s_tags.Add(new Tag { frame = st.frame, text = st.text, audio = a, audioFreq = st.audioFreq, micName = st.micName });
            }

        s_tagsModifiedDuringViewing = false;
        s_tagCountAtViewStart = s_tags.Count;
        // The viewing range comes from the file's footer or the fallback range, not from the
        // loaded entries.
        s_oldestFrame = rf.oldestFrame;
        s_entryFrame = rf.newestFrame;
        s_gameIndex = rf.gameIndex;

        var firstKf = s_keyframes[0];
        GameSnapshot.Apply(game, firstKf.snapshot);
        s_frameCount = firstKf.frame;
        // Player controls stay off for the whole replay.
        SoccerPlayer.s_controlsActive = false;

        Team.hideCursors();
        game.team1.LateUpdate();
        game.team2.LateUpdate();

        if (s_buildTruthTable)
            BuildTruthTable(game);
        // Re-applied because BuildTruthTable leaves the game at the last frame. Without a truth
        // table it repeats the earlier restore.
        GameSnapshot.Apply(game, firstKf.snapshot);
        s_frameCount = firstKf.frame;

        Curtain.Instance.fadeOut(18);

        s_currentFrame = s_oldestFrame;
        // Stands in for the entry snapshot used by Rewind.
        s_entrySnapshot = firstKf.snapshot;
        s_replayCamera = new ReplayCamera(game);
        s_replayCamera.Enter();
        // AutoPlay starts forward playback at once. MasterTick is set by the replay branch of
        // OnUpdateStart.
        ApplyEntryBehavior(REPLAY_BEHAVIOR);

        mode = Mode.Replay;
        SFInput.setSource(SFInput.InputSource.Replay, ProvideReplayInputs);
        // The game is forced into SKMain's in-game state when it is not there already, so the
        // replay can run.
        if (SKMain.Instance.m_state != SKMain.State.Ingame)
            SKMain.Instance.ForceState(SKMain.State.Ingame);
        EnsureOverlay();
        EnsureTagPanel();
        ShowOverlay(true);
        UpdateOverlayText();
        Debug.Log($"[Rewind] Replay loaded: G{rf.gameIndex:D3}, frames {s_oldestFrame}→{s_entryFrame}, {s_kfCount} kf, {s_tags.Count} tags");
    }

    /// <summary>
    /// Interprets the decoded bytes as raw 4-byte floats. Trailing bytes that do not fill a float
    /// are ignored by the array size.
    /// </summary>
    static float[] Base64ToAudio(string b64)
    {
        var bytes = Convert.FromBase64String(b64);
        var f = new float[bytes.Length / 4];
        Buffer.BlockCopy(bytes, 0, f, 0, bytes.Length);
        return f;
    }

    // ===== Overlay (uGUI Canvas) =====

    static GameObject s_overlayRoot;
    static TMPro.TextMeshProUGUI s_statusText;
    static TMPro.TextMeshProUGUI s_controlsText;
    static TMPro.TextMeshProUGUI s_tagText;
    static TMPro.TextMeshProUGUI s_micText;
    static UnityEngine.UI.Image s_timelineBar;
    static UnityEngine.UI.Image s_timelineDot;
    static UnityEngine.UI.Image s_timelineBg;
    static List<UnityEngine.UI.Image> s_tagMarkers = new List<UnityEngine.UI.Image>();

    /// <summary>
    /// Builds the overlay once and keeps it across scene loads: a dark bar over the bottom 15% of
    /// the screen holding a timeline (track, red fill, white dot), status, controls, tag-count and
    /// microphone text. The reference resolution is 1920×1080.
    /// </summary>
    static void EnsureOverlay()
    {
        if (s_overlayRoot != null) return;

        var go = new GameObject("RewindOverlay", typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_overlayRoot = go;

        var canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 2000;

        var scaler = go.GetComponent<UnityEngine.UI.CanvasScaler>();
        scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        scaler.matchWidthOrHeight = 0.5f;

        var bg = CreateUIElement<UnityEngine.UI.Image>(go.transform, "BarBg");
        bg.color = new Color(0, 0, 0, 0.8f);
        var bgRt = bg.GetComponent<RectTransform>();
        bgRt.anchorMin = new Vector2(0, 0);
        bgRt.anchorMax = new Vector2(1, 0.15f);
        bgRt.offsetMin = bgRt.offsetMax = Vector2.zero;

        s_timelineBg = CreateUIElement<UnityEngine.UI.Image>(bg.transform, "TimelineBg");
        s_timelineBg.color = new Color(0.3f, 0.3f, 0.3f, 1f);
        SetAnchors(s_timelineBg, 0.05f, 0.45f, 0.85f, 0.55f);

        s_timelineBar = CreateUIElement<UnityEngine.UI.Image>(s_timelineBg.transform, "TimelineFill");
        s_timelineBar.color = new Color(1f, 0.3f, 0.2f, 1f);
        // The fill's right anchor is moved by UpdateOverlayText; this 0.5 is only its starting
        // width.
        SetAnchors(s_timelineBar, 0f, 0f, 0.5f, 1f);

        s_timelineDot = CreateUIElement<UnityEngine.UI.Image>(s_timelineBg.transform, "TimelineDot");
        s_timelineDot.color = Color.white;
        var dotRt = s_timelineDot.GetComponent<RectTransform>();
        dotRt.sizeDelta = new Vector2(12, 12);
        dotRt.anchorMin = dotRt.anchorMax = new Vector2(0.5f, 0.5f);

        s_statusText = CreateTMP(bg.transform, "Status", "", new Vector2(0.05f, 0.6f), new Vector2(0.5f, 0.95f), 28f, TMPro.TextAlignmentOptions.Left);
        s_controlsText = CreateTMP(bg.transform, "Controls", "", new Vector2(0.05f, 0.05f), new Vector2(0.95f, 0.4f), 20f, TMPro.TextAlignmentOptions.Center);
        s_tagText = CreateTMP(bg.transform, "Tag", "", new Vector2(0.5f, 0.6f), new Vector2(0.85f, 0.95f), 24f, TMPro.TextAlignmentOptions.Center);
        s_tagText.color = Color.yellow;
        s_micText = CreateTMP(bg.transform, "Mic", "", new Vector2(0.05f, 0.05f), new Vector2(0.5f, 0.25f), 18f, TMPro.TextAlignmentOptions.Left);
        s_micText.color = new Color(1f, 0.5f, 0.5f, 0.8f);
    }

    static void UpdateOverlayText()
    {
        if (s_statusText == null) return;

        // Only forward play shows PLAY, only a negative direction shows REWIND, and everything
        // else shows PAUSED.
        string stateLabel = s_direction > 0 && playState == PlayState.Playing ? "▶ PLAY"
                         : s_direction < 0 ? "◀ REWIND"
                         : "▌▌ PAUSED";

        s_statusText.text = $"{stateLabel}  F{s_currentFrame}";

        float range = s_entryFrame - s_oldestFrame;
        // The position is mapped into [0, 1] across the viewing range. Example: oldest 0, entry
        // 36000, current 9000 gives 0.25. A zero-length range gives 0.
        float ratio = range > 0 ? Mathf.Clamp01((float)(s_currentFrame - s_oldestFrame) / range) : 0;
        if (s_timelineBar != null)
            s_timelineBar.GetComponent<RectTransform>().anchorMax = new Vector2(ratio, 1);
        if (s_timelineDot != null)
        {
            var dotRt = s_timelineDot.GetComponent<RectTransform>();
            dotRt.anchorMax = dotRt.anchorMin = new Vector2(ratio, 0.5f);
        }

        s_controlsText.text = IsReplay
            ? "[←/→] Frame  [L1/R1] State  [L2/R2] Tag  [A] Play  [C] Tag  [D] Voice  [B/START] Exit"
            : "[←/→] Frame  [L1/R1] State  [L2/R2] Tag  [A] Play  [C] Tag  [D] Voice  [B/START] Exit";

        int tagCount = s_tags.Count;
        s_tagText.text = tagCount > 0 ? $"{tagCount} tag(s)" : "";

        // Shows the live recording time and device, otherwise the first detected microphone, or a
        // notice when none exists.
        if (MicRecorder.IsRecording)
            s_micText.text = $"● REC {MicRecorder.RecordingTime:F1}s — {MicRecorder.DeviceName}";
        else if (Microphone.devices.Length > 0)
            s_micText.text = $"○ Mic: {Microphone.devices[0]}";
        else
            s_micText.text = "○ No mic detected";

        UpdateTagMarkers();
    }

    /// <summary>
    /// Keeps a pool of marker images that grows to the number of tags and never shrinks. Marker i
    /// follows tag i's frame. Voice tags are red, text tags blue, others white, and unused markers
    /// are hidden.
    /// </summary>
    static void UpdateTagMarkers()
    {
        if (s_timelineBg == null) return;
        int range = s_entryFrame - s_oldestFrame;
        if (range <= 0) return;

        while (s_tagMarkers.Count < s_tags.Count)
        {
            var marker = CreateUIElement<UnityEngine.UI.Image>(s_timelineBg.transform, "TagMarker");
            marker.color = Color.white;
            var rt = marker.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(6, 16);
            rt.anchorMin = rt.anchorMax = new Vector2(0, 0.5f);
            s_tagMarkers.Add(marker);
        }

        for (int i = 0; i < s_tagMarkers.Count; i++)
        {
            // Entries destroyed with their canvas are skipped.
            if (s_tagMarkers[i] == null) continue;
            if (i < s_tags.Count)
            {
                float t = Mathf.Clamp01((float)(s_tags[i].frame - s_oldestFrame) / range);
                var rt = s_tagMarkers[i].GetComponent<RectTransform>();
                rt.anchorMin = rt.anchorMax = new Vector2(t, 0.5f);
                rt.anchoredPosition = Vector2.zero;
                s_tagMarkers[i].color = s_tags[i].audio != null && s_tags[i].audio.Length > 0
                    ? new Color(1f, 0.3f, 0.2f, 1f)
                    : s_tags[i].text != null ? new Color(0.3f, 0.5f, 1f, 1f) : Color.white;
                s_tagMarkers[i].gameObject.SetActive(true);
            }
            else
            {
                s_tagMarkers[i].gameObject.SetActive(false);
            }
        }
    }

    static void ShowOverlay(bool visible)
    {
        if (s_overlayRoot != null) s_overlayRoot.SetActive(visible);
    }

    /// <summary>
    /// The marker list is emptied without destroying its items, because they are children of the
    /// overlay, which is destroyed here. The tag panel's text reference is cleared with its root,
    /// so UpdateTagPanel does nothing until EnsureTagPanel rebuilds it.
    /// </summary>
    static void DestroyOverlay()
    {
        s_tagMarkers.Clear();
        if (s_tagPanelRoot != null)
        {
            UnityEngine.Object.Destroy(s_tagPanelRoot);
            s_tagPanelRoot = null;
            s_tagPanelText = null;
        }
        if (s_overlayRoot != null)
        {
            UnityEngine.Object.Destroy(s_overlayRoot);
            s_overlayRoot = null;
        }
    }

    // ===== IMGUI for overworld/menu mode (no game canvas available) =====

    public static void DrawHUD()
    {
        // Draws a status line for menus with IMGUI, scaled from 1080 rows. Green REPLAY while
        // viewing or while SFInput reads recorded input, a red blinking REC once data exists, grey
        // otherwise. While viewing, a time line counts 60 frames as one second from s_oldestFrame.
        float scale = Screen.height / 1080f;
        int fs = Mathf.RoundToInt(36 * scale);
        var style = new GUIStyle(GUI.skin.label) { fontSize = fs, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperLeft };

        string indexStr = $"G{s_gameIndex:D3}-F{s_frameCount:D5}";
        string label;
        bool hasData = s_inputCount > 0 || s_kfCount > 0;
        if (IsActive || SFInput.Source == SFInput.InputSource.Replay)
        {
            style.normal.textColor = Color.green;
            label = $"▶ REPLAY  {indexStr}";
        }
        else if (hasData)
        {
            // The colour flips every half second of unscaled time, so the blink continues while
            // time is scaled or paused.
            var blinkColor = (int)(Time.unscaledTime * 2) % 2 == 0 ? Color.red : new Color(0.5f, 0, 0);
            style.normal.textColor = blinkColor;
            label = $"● REC  {indexStr}";
        }
        else
        {
            style.normal.textColor = new Color(0.5f, 0.5f, 0.5f);
            label = indexStr;
        }

        if (IsActive)
        {
            float curSec = (s_frameCount - s_oldestFrame) / 60f;
            float endSec = (s_entryFrame - s_oldestFrame) / 60f;
            label += $"\n{FormatTime(curSec)} / {FormatTime(endSec)}";
        }

        string src = SFInput.Source == SFInput.InputSource.Hardware ? "INP:HW" : "INP:REP";
        label += $"  [{src}]";

        float x = Screen.width / 8f, y = Screen.height * 3f / 32f;
        DrawOutlinedLabel(new Rect(x, y, 1000 * scale, 160 * scale), label, style);
    }

    /// <summary>
    /// Example: 125.7 seconds gives 2 minutes and 5 seconds, "2:05". Negative values are not
    /// handled specially.
    /// </summary>
    public static string FormatTime(float sec) =>
        $"{(int)(sec / 60)}:{(int)(sec % 60):D2}";

    /// <summary>
    /// Four black copies offset by one pixel left, right, up and down form an outline behind the
    /// coloured label.
    /// </summary>
    static void DrawOutlinedLabel(Rect r, string text, GUIStyle style)
    {
        var shadow = new GUIStyle(style) { normal = { textColor = Color.black } };
        GUI.Label(new Rect(r.x - 1, r.y, r.width, r.height), text, shadow);
        GUI.Label(new Rect(r.x + 1, r.y, r.width, r.height), text, shadow);
        GUI.Label(new Rect(r.x, r.y - 1, r.width, r.height), text, shadow);
        GUI.Label(new Rect(r.x, r.y + 1, r.width, r.height), text, shadow);
        GUI.Label(r, text, style);
    }

    // ===== uGUI helpers =====

    static void SetAnchors(UnityEngine.Component c, float xMin, float yMin, float xMax, float yMax)
    {
        var rt = c.GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(xMin, yMin);
        rt.anchorMax = new Vector2(xMax, yMax);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Creates a child with RectTransform and CanvasRenderer, then adds the requested graphic.
    /// SetParent with false keeps the local layout instead of the world position.
    /// </summary>
    static T CreateUIElement<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer));
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Creates a bold white TextMeshPro label stretched between the given anchors, with zero
    /// offsets so it fills exactly that part of its parent.
    /// </summary>
    static TMPro.TextMeshProUGUI CreateTMP(Transform parent, string name, string text, Vector2 anchorMin, Vector2 anchorMax, float fontSize, TMPro.TextAlignmentOptions align)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var tmp = go.AddComponent<TMPro.TextMeshProUGUI>();
        tmp.text = text;
        tmp.fontSize = fontSize;
        tmp.alignment = align;
        tmp.fontStyle = TMPro.FontStyles.Bold;
        tmp.color = Color.white;
        var rt = tmp.GetComponent<RectTransform>();
        rt.anchorMin = anchorMin;
        rt.anchorMax = anchorMax;
        rt.offsetMin = rt.offsetMax = Vector2.zero;
        return tmp;
    }
}
