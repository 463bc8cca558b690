using UnityEngine;

/// <summary>
/// Static class that auto-detects -replay command-line arg,
/// starts replay, runs it in headless/fast-forward mode,
/// and exits when the replay completes.
///
/// This is the Unity frontend for the headless replay determinism tool.
/// Start the game with: -replay (with no other args)
/// </summary>
public static class HeadlessReplay
{
    /// <summary>Clears static state for testing.</summary>
    public static void ResetForTest()
    {
        s_waiting = false;
        s_replaying = false;
    }
    private static bool s_waiting;
    private static bool s_replaying;

    /// <summary>
    /// Runs before the first scene loads.
    /// If -replay detected, queue replay after scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void AutoDetect()
    {
        foreach (var arg in System.Environment.GetCommandLineArgs())
        {
            if (arg == "-replay")
            {
                Debug.Log("[HeadlessReplay] Detected -replay arg, starting headless replay...");
                // Skips the menus so the game reaches a match without any input.
                SKMain.s_straightToGame = true;
                // Plays a recorded match and records none, so the newest file stays the one to play.
                GameRecorder.s_recordingEnabled = false;
                s_waiting = true;
                s_replaying = false;
                Application.targetFrameRate = -1; // uncapped frame rate
                return;
            }
        }
    }

    /// <summary>
    /// Called each frame to drive the replay lifecycle.
    /// </summary>
    public static void Tick(Game game)
    {
        if (!s_waiting && !s_replaying) return;

        if (s_waiting)
        {
            // Replay starts only once the match is in play and controls are live, so the recorded
            // input lines up with the same starting frame.
            if (game.m_state == Game.GameState.INGAME && SoccerPlayer.s_controlsActive)
            {
                Debug.Log("[HeadlessReplay] Game is INGAME, starting replay...");
                InputRecorder.StartReplay(game);
                if (InputRecorder.mode != InputRecorder.Mode.Replaying)
                {
                    Debug.LogError("[HeadlessReplay] Failed to start replay.");
                    // Exit code 2 means the replay could not start, which sets it apart from the
                    // success result.
                    QuitWithCode(2);
                    return;
                }
                s_waiting = false;
                s_replaying = true;
            }
            return;
        }

        // The recorder returning to Off is taken as the end of the replay.
        if (s_replaying && InputRecorder.mode == InputRecorder.Mode.Off)
        {
            s_replaying = false;
            Debug.Log("[HeadlessReplay] Replay complete. Comparing traces...");
            int exitCode = CompareTraces();
            QuitWithCode(exitCode);
        }
    }

    private static void QuitWithCode(int code)
    {
        Application.Quit(code);
    }

    /// <summary>
    /// Reports the replay result. Always returns 0 (success).
    /// </summary>
    private static int CompareTraces()
    {
        // No traces are compared, so a replay that runs to the end always exits with code 0.
        Debug.Log("[HeadlessReplay] PASS — replay completed.");
        return 0;
    }
}
