using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Auto-uploads .sfr replay files to a companion server in the background.
/// Queue-based: Enqueue() after saving, Tick() each frame drains the queue.
/// If upload fails, stays in queue for retry. Server URL from settings or default.
/// </summary>
public static class ReplayUploader
{
    private const string DEFAULT_URL = "https://replay-server.example/dradavex/api/replays";

    public const string UploadSecret = "<UPLOAD_SECRET>";
    public const string ReadSecret = "<READ_SECRET>";

    public enum State { Idle, Uploading, Success, Error }

    private static Queue<string> s_queue = new Queue<string>();
    private static bool s_uploading;
    private static float s_nextRetry;
    private const float RETRY_INTERVAL = 60f;
    private static string s_testerName;
    private static MonoBehaviour s_host;

    public static State CurrentState { get; set; } = State.Idle;
    public static string CurrentFile { get; private set; }
    public static string LastError { get; private set; }
    public static int QueueCount => s_queue.Count;

    /// <summary>
    /// Static fields can outlive a play session in the editor when domain reload is off, so a stale
    /// queue or a stuck uploading flag would block the next session.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset()
    {
        s_queue.Clear();
        s_uploading = false;
        s_nextRetry = 0;
        s_host = null;
        CurrentState = State.Idle;
        CurrentFile = null;
        LastError = null;
    }

    public static string ServerURL
    {
        get => PlayerPrefs.GetString("ReplayServerURL", DEFAULT_URL);
        set { PlayerPrefs.SetString("ReplayServerURL", value); PlayerPrefs.Save(); }
    }

    public static string TesterName
    {
        get
        {
            // The name is read once, then cached; the setter keeps the cache and PlayerPrefs in
            // step.
            if (s_testerName == null)
                s_testerName = PlayerPrefs.GetString("TesterName", System.Environment.UserName ?? "anonymous");
            return s_testerName;
        }
        set { s_testerName = value; PlayerPrefs.SetString("TesterName", value); PlayerPrefs.Save(); }
    }

    /// <summary>Add a file to the upload queue.</summary>
    public static void Enqueue(string sfrPath)
    {
        // Missing files are rejected here, but duplicates are not, so a path queued twice is
        // uploaded twice.
        if (string.IsNullOrEmpty(sfrPath) || !File.Exists(sfrPath)) return;
        s_queue.Enqueue(sfrPath);
        Debug.Log($"[ReplayUploader] Queued: {Path.GetFileName(sfrPath)} ({s_queue.Count} in queue)");
    }

    /// <summary>Call from any MonoBehaviour Update. Processes one file at a time.</summary>
    public static void Tick(MonoBehaviour host)
    {
        // Only one upload runs at a time; the flag stays set until the coroutine finishes, or its
        // host is destroyed, which ends it.
        if (s_uploading && s_host == null) s_uploading = false;
        if (s_queue.Count == 0 || s_uploading) return;
        // A zero retry time means no wait.
        if (Time.realtimeSinceStartup < s_nextRetry) return;

        s_host = host;
        s_uploading = true;
        // Peek, not Dequeue: the file stays at the head until it succeeds, so a failing file holds
        // back everything queued after it.
        CurrentFile = Path.GetFileName(s_queue.Peek());
        CurrentState = State.Uploading;
        host.StartCoroutine(UploadNext());
    }

    /// <summary>Manually retry after error (clears error, resets timer).</summary>
    public static void Retry()
    {
        // Zeroing the timer lets the next Tick start at once instead of waiting out the interval.
        s_nextRetry = 0;
        LastError = null;
        CurrentState = State.Idle;
    }

    private static IEnumerator UploadNext()
    {
        string path = s_queue.Peek();
        string fileName = Path.GetFileName(path);

        // A file deleted after queueing is dropped quietly, with no error state.
        if (!File.Exists(path))
        {
            s_queue.Dequeue(); // File gone — skip
            s_uploading = false;
            yield break;
        }

        byte[] data;
        try { data = File.ReadAllBytes(path); }
        catch (System.Exception e)
        {
            // A file that cannot be read now takes the retry path, as a failed request does.
            Debug.LogWarning($"[ReplayUploader] Failed {fileName}: {e.Message} (will retry in {RETRY_INTERVAL}s)");
            s_nextRetry = Time.realtimeSinceStartup + RETRY_INTERVAL;
            LastError = e.Message;
            CurrentState = State.Error;
            s_uploading = false;
            yield break;
        }

        // Multipart form: file + game index + version + tester name
        var form = new List<IMultipartFormSection>
        {
            new MultipartFormFileSection("file", data, fileName, "application/octet-stream"),
            new MultipartFormDataSection("gameIndex", GameRecorder.s_gameIndex.ToString()),
            new MultipartFormDataSection("compat", Version.Compat),
            new MultipartFormDataSection("displayVersion", Version.Display),
            new MultipartFormDataSection("testerName", TesterName),
            new MultipartFormDataSection("tagCount", GameRecorder.Tags.Count.ToString()),
            new MultipartFormDataSection("machineName", System.Environment.MachineName ?? "unknown"),
            new MultipartFormDataSection("platform", Application.platform.ToString()),
        };

        using (var request = UnityWebRequest.Post(ServerURL, form))
        {
            request.SetRequestHeader("Authorization", $"Bearer {UploadSecret}");
            // Timeouts are in seconds, and a timeout counts as a failure and takes the retry path.
            request.timeout = 30;
            // Integer division, so 1500 bytes is logged as 1 KB.
            Debug.Log($"[ReplayUploader] Uploading {fileName} ({data.Length / 1024} KB) to {ServerURL}");
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"[ReplayUploader] Uploaded {fileName} — server: {request.downloadHandler.text}");
                // This is the only place a file leaves the queue after a request.
                s_queue.Dequeue(); // Success — remove from queue
                CurrentState = State.Success;
            }
            else
            {
                Debug.LogWarning($"[ReplayUploader] Failed {fileName}: {request.error} (will retry in {RETRY_INTERVAL}s)");
                // A failure at 100 s of real time means the next try is at 160 s.
                s_nextRetry = Time.realtimeSinceStartup + RETRY_INTERVAL;
                LastError = request.error;
                CurrentState = State.Error;
            }
        }

        // Cleared after the request is disposed so the next Tick can start the following file.
        s_uploading = false;
    }
}
