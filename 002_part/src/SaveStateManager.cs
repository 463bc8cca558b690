using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Saves and loads game snapshots to/from disk as JSON files.
/// 
/// Save directory: Application.persistentDataPath + "/SaveStates/"
/// Each save is one .json file named after the save name.
/// </summary>
public static class SaveStateManager
{
    private static string SaveDir => Path.Combine(Application.persistentDataPath, "SaveStates");

    /// <summary>Save a snapshot to disk.</summary>
    public static void Save(GameSnapshotData data, string name, string comment)
    {
        // The caller's object is changed in place before it is written.
        data.name = name;
        data.comment = comment;

        Directory.CreateDirectory(SaveDir);
        // Different names can map to one file, so "a/b" and "a_b" both save as a_b.json, and the
        // later save overwrites the earlier.
        string safeName = SanitizeFilename(name);
        string fileName = safeName + ".json";
        string path = Path.Combine(SaveDir, fileName);

        string json = JsonUtility.ToJson(data, true);
        File.WriteAllText(path, json);
        Debug.Log($"[SaveState] Saved \"{name}\" to {path}");
    }

    /// <summary>Load a snapshot by save name. Returns null if not found; warns on version mismatch.</summary>
    public static GameSnapshotData Load(string name)
    {
        // Load uses the same name mapping as Save, so a name finds the file Save wrote.
        string safeName = SanitizeFilename(name);
        string fileName = safeName + ".json";
        string path = Path.Combine(SaveDir, fileName);

        if (!File.Exists(path))
        {
            Debug.LogWarning($"[SaveState] File not found: {path}");
            return null;
        }

        string json = File.ReadAllText(path);
        GameSnapshotData data = JsonUtility.FromJson<GameSnapshotData>(json);

        // A mismatch only warns; the data is still returned.
        if (data.version != GameSnapshotData.CURRENT_VERSION)
        {
            Debug.LogWarning($"[SaveState] Version mismatch: file={data.version}, current={GameSnapshotData.CURRENT_VERSION}");
        }

        return data;
    }

    /// <summary>List all save states, newest first.</summary>
    public static SaveInfo[] ListAll()
    {
        // The folder only exists after the first save, so before that the result is empty.
        if (!Directory.Exists(SaveDir)) return Array.Empty<SaveInfo>();

        string[] files = Directory.GetFiles(SaveDir, "*.json");
        return files.Select(path =>
        {
            try
            {
                string json = File.ReadAllText(path);
                var data = JsonUtility.FromJson<GameSnapshotData>(json);
                return new SaveInfo
                {
                    name = data.name,
                    comment = data.comment,
                    timestamp = data.timestamp,
                    version = data.version,
                    score1 = data.team1?.score ?? 0,
                    score2 = data.team2?.score ?? 0,
                    remainingTime = data.remainingTime,
                    gameState = data.gameState,
                    filePath = path
                };
            }
            catch
            {
                // Any read or parse error drops that file from the list without a log.
                return null; // Skip corrupt files
            }
        }).Where(info => info != null)
          .OrderByDescending(info => info.timestamp)
          .ToArray();
    }

    /// <summary>Delete a save by name.</summary>
    public static void Delete(string name)
    {
        string safeName = SanitizeFilename(name);
        string fileName = safeName + ".json";
        string path = Path.Combine(SaveDir, fileName);
        // Deleting a name with no file does nothing.
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log($"[SaveState] Deleted \"{name}\"");
        }
    }

    /// <summary>Get the save directory path (for display in UI).</summary>
    public static string GetSaveDir() => SaveDir;

    private static string SanitizeFilename(string name)
    {
        char[] invalid = Path.GetInvalidFileNameChars();
        // The name must not be null.
        string clean = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        // An empty or all-whitespace name saves as "unnamed".
        return string.IsNullOrWhiteSpace(clean) ? "unnamed" : clean;
    }
}

/// <summary>Summary info for save browser listings (no full snapshot needed).</summary>
[Serializable]
public class SaveInfo
{
    public string name;
    public string comment;
    public string timestamp;
    public int version;
    public int score1;
    public int score2;
    public float remainingTime;
    public int gameState;
    public string filePath;

    /// <summary>Display label: "Name  (2-1, 3:45)"</summary>
    public string GetDisplayLabel()
    {
        int min = (int)(remainingTime / 60f);
        // 225 s gives 3:45, and 65.9 s gives 1:05 because of D2 padding.
        int sec = (int)(remainingTime % 60f);
        return $"{name}  ({score1}-{score2}, {min}:{sec:D2})";
    }
}
