// Stand-in for the Unity engine: Time (simulated 1/60 s frames), Application, Debug and PlayerPrefs (a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
namespace UnityEngine
{
    public static class Time
    {
        internal const float Frame = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => Engine.s_inFixed ? fixedDeltaTime : Frame * timeScale;
        public static float unscaledDeltaTime => Frame;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => timeScale > 0f ? fixedDeltaTime / timeScale : fixedDeltaTime;
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Advances only with simulated frames, 1/60 s per frame, unlike Unity, where this is real
        /// wall-clock time since start-up.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        internal static void Advance() { frameCount++; time += Frame * timeScale; unscaledTime += Frame; }
        internal static void Reset() { timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; time = unscaledTime = 0f; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string persistentDataPath { get; internal set; } = Path.GetFullPath("PlayerData");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Only records the first exit code and never shuts anything down, unlike Unity, which
        /// quits the player.
        /// </summary>
        public static void Quit(int exitCode) { if (Boot.ExitCode == null) Boot.ExitCode = exitCode; }
        internal static void Log(LogType type, string msg, string trace = "")
        {
            Console.WriteLine(type == LogType.Log ? msg : type + ": " + msg);
            logMessageReceived?.Invoke(msg, trace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Application.Log(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Application.Log(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_prefs = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", "\\t");
        static string Unesc(string s) => s.Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\\\", "\\");
        internal static void Load()
        {
            s_prefs.Clear();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var p = line.Split('\t');
                if (p.Length < 3) continue;
                string k = Unesc(p[1]), v = Unesc(p[2]);
                s_prefs[k] = p[0] == "i" ? int.Parse(v) : (object)v;
            }
        }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, s_prefs.Select(kv => (kv.Value is int ? "i" : "s") + "\t" + Esc(kv.Key) + "\t" + Esc(kv.Value.ToString())));
        }
        /// <summary>
        /// Writes the file on every set, unlike Unity, which keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, object value) { s_prefs[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => s_prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => s_prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => s_prefs.ContainsKey(key);
        public static void DeleteKey(string key) { if (s_prefs.Remove(key)) Save(); }
    }
}
