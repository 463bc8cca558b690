// Stand-in for the Unity engine: audio sources play silently; a clip counts as playing for its length in simulated time.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        float m_End = float.NegativeInfinity, m_OneShotEnd = float.NegativeInfinity;
        bool m_Playing;

        static float now => Time.unscaledTime;
        float Length(AudioClip c) => c == null ? 0f : c.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);

        public bool isPlaying => (m_Playing && (loop || now < m_End)) || now < m_OneShotEnd;
        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_End = now + Length(clip);
        }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// This stub ignores volumeScale and plays nothing audible, whereas Unity scales the
        /// one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_OneShotEnd = Mathf.Max(m_OneShotEnd, now + Length(clip));
        }
        public void Stop() { m_Playing = false; m_OneShotEnd = float.NegativeInfinity; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }
}
