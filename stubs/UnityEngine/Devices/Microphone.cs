// Stand-in for the Unity engine: one microphone device that records a quiet 440 Hz tone as simulated time passes.
using System.Collections.Generic;
namespace UnityEngine
{
    public static class Microphone
    {
        const string k_Device = "Stand-in Microphone";
        class Recording { public AudioClip clip; public bool loop; public float start; public long written; public bool recording; }
        static readonly Dictionary<string, Recording> s_recordings = new Dictionary<string, Recording>();

        /// <summary>
        /// This stub always lists this one fixed name, unlike Unity, which lists the microphones
        /// the system reports.
        /// </summary>
        public static string[] devices => new[] { k_Device };

        static Recording Find(string deviceName)
        {
            s_recordings.TryGetValue(string.IsNullOrEmpty(deviceName) ? k_Device : deviceName, out Recording r);
            return r;
        }

        // Writes the samples due by now into the clip; a clip that does not loop stops when full.
        static void Fill(Recording r)
        {
            if (!r.recording) return;
            int total = r.clip.samples, freq = r.clip.frequency;
            long due = (long)((Time.realtimeSinceStartup - r.start) * freq);
            if (!r.loop && due >= total) { due = total; r.recording = false; }
            if (due - r.written > total) r.written = due - total;
            while (r.written < due)
            {
                int offset = (int)(r.written % total);
                int n = (int)System.Math.Min(due - r.written, total - offset);
                var chunk = new float[n * r.clip.channels];
                for (int i = 0; i < chunk.Length; i++)
                    chunk[i] = 0.1f * Mathf.Sin(2f * Mathf.PI * 440f * ((r.written + i / r.clip.channels) % freq) / freq);
                r.clip.SetData(chunk, offset);
                r.written += n;
            }
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!string.IsNullOrEmpty(deviceName) && deviceName != k_Device) return null;
            var r = new Recording
            {
                clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false),
                loop = loop, start = Time.realtimeSinceStartup, recording = true,
            };
            s_recordings[k_Device] = r;
            return r.clip;
        }

        public static void End(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r == null) return;
            Fill(r);
            r.recording = false;
        }

        public static int GetPosition(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r == null) return 0;
            Fill(r);
            return !r.loop && r.written >= r.clip.samples ? r.clip.samples : (int)(r.written % r.clip.samples);
        }
    }
}
