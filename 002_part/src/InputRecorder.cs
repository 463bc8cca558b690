using System.IO;
using UnityEngine;

/// <summary>
/// Headless replay's recorder. GameRecorder records every match, so this replays the newest
/// recorded match (persistentDataPath/replays/*.sfr) through SKMain.playReplayFile and
/// GameRecorder's viewer; the replay lasts until the viewer reaches the last recorded frame.
/// </summary>
public static class InputRecorder
{
    public enum Mode { Off, Replaying }

    public static Mode mode =>
        GameRecorder.HasPendingReplay || (GameRecorder.IsReplay && GameRecorder.CurrentFrame < GameRecorder.EntryFrame)
            ? Mode.Replaying : Mode.Off;

    public static void StartReplay(Game game)
    {
        string dir = Path.Combine(Application.persistentDataPath, "replays");
        string newest = null;
        if (Directory.Exists(dir))
            foreach (string file in Directory.GetFiles(dir, "*.sfr"))
                if (newest == null || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(newest))
                    newest = file;
        if (newest == null) { Debug.LogError($"[InputRecorder] No recorded match in {dir}"); return; }
        Debug.Log($"[InputRecorder] Replaying {newest}");
        SKMain.Instance.playReplayFile(newest);
    }
}
