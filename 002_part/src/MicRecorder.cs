using UnityEngine;

/// <summary>
/// Voice tags for the replay viewer: records the first microphone, mono, until stopped or
/// MAX_SECONDS have passed.
/// </summary>
public static class MicRecorder
{
    // The tag panel finishes a recording at 30 s; the clip holds no more.
    const int MAX_SECONDS = 30;
    const int FREQUENCY = 16000;

    static AudioClip s_clip;
    static string s_device;
    static float s_startTime;

    public static bool IsRecording => s_clip != null;

    /// <summary>Seconds since StartRecording, 0 when not recording.</summary>
    public static float RecordingTime => IsRecording ? Time.realtimeSinceStartup - s_startTime : 0f;

    public static string DeviceName => s_device ?? (Microphone.devices.Length > 0 ? Microphone.devices[0] : "");

    public static void StartRecording()
    {
        if (IsRecording) return;
        if (Microphone.devices.Length == 0) { Debug.LogWarning("[Mic] No microphone"); return; }
        s_device = Microphone.devices[0];
        s_clip = Microphone.Start(s_device, false, MAX_SECONDS, FREQUENCY);
        s_startTime = Time.realtimeSinceStartup;
        Debug.Log($"[Mic] Recording on {s_device}");
    }

    /// <summary>Ends the recording and returns what was captured (null audio when nothing was).</summary>
    public static (float[] audio, int freq, string mic) StopRecording()
    {
        if (!IsRecording) return (null, 0, null);
        // The position is read before End, which resets it.
        int count = Microphone.GetPosition(s_device);
        Microphone.End(s_device);
        var samples = new float[count]; // the microphone clip is mono
        if (count > 0) s_clip.GetData(samples, 0);
        var result = (samples, s_clip.frequency, s_device);
        s_clip = null;
        Debug.Log($"[Mic] Recorded {count} samples at {result.frequency} Hz");
        return result;
    }
}
