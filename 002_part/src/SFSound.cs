using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Singleton that owns every SFX and music AudioSource. Every public member is static, so callers
/// go through the class and not Instance.
/// </summary>
public class SFSound : MonoBehaviour
{
    private static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    public static SFSound Instance { get; private set; }
    /// <summary>
    /// Created in Awake, so a play(SFX) from another component's Start finds them.
    /// </summary>
    private static AudioSource[] channels;
    private static int currentChannel = 0;

    private static AudioSource bgmChannel;
    /// <summary>
    /// Stays set after stopBGM, so Update can replay it; only a successful play(BGM) changes it.
    /// </summary>
    private static BGM lastBgm = BGM.None;
    private static bool bgmAutoReplay = false;

    // Remember what the music volume SHOULD be so ducking can restore it.
    private static float s_bgmUserVolume = 1f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Clips load synchronously here, so every later play call finds its clip already in
            // the dictionary.
            PreloadClips();
            // Eight channels let up to eight overlapping one-shots start without one call competing
            // for another's source.
            channels = new AudioSource[8];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = gameObject.AddComponent<AudioSource>();
            }
            bgmChannel = gameObject.AddComponent<AudioSource>();
        }
        else Destroy(gameObject);
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("SFX Volume"))
        {
            // The setting is saved as a string holding 0..10, so "7" gives 0.7. A non-integer
            // string throws here.
            float sfxVol = int.Parse(PlayerPrefs.GetString("SFX Volume")) / 10.0f;
            setSFXVolume(sfxVol); //loads saved settings
        }

        if (PlayerPrefs.HasKey("BGM Volume"))
        {
            float bgmVol = int.Parse(PlayerPrefs.GetString("BGM Volume")) / 10.0f;
            setBGMVolume(bgmVol); //loads saved settings
        }
    }

    // --- Preloading ---
    private void PreloadClips()
    {
        LoadLabel("sfx");
        LoadLabel("bgm");
    }

    private void LoadLabel(string label)
    {
        try
        {
            var locationsHandle = Addressables.LoadResourceLocationsAsync(label);
            var locations = locationsHandle.WaitForCompletion();
            // Returning here leaves the other label's load unaffected, because each label is
            // loaded by its own call.
            if (locations == null) return;  // nothing with this label — e.g. no 'bgm' group yet

            foreach (var loc in locations)
            {
                var handle = Addressables.LoadAssetAsync<AudioClip>(loc);
                var clip = handle.WaitForCompletion();
                if (clip != null)
                {
                    // Keys are location primary keys such as "sfx/PLAYER_KICK", the exact form
                    // GetClip builds. A duplicate key keeps the last clip loaded.
                    clips[loc.PrimaryKey] = clip;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"SFSound: Failed to load '{label}' clips: {e.Message}");
        }
    }

    // Convert SFX enum to its addressable key
    // e.g., SFX.PLAYER_KICK → "sfx/PLAYER_KICK"
    private static AudioClip GetClip(SFX sfx)
    {
        string adressableKey = $"sfx/{sfx.ToString()}";
        AudioClip clip;
        clips.TryGetValue(adressableKey, out clip);
        return clip;
    }

    private static AudioClip GetClip(BGM bgm)
    {
        string adressableKey = $"bgm/{bgm.ToString()}";
        AudioClip clip;
        clips.TryGetValue(adressableKey, out clip);
        return clip;
    }

    // --- Play Sound Effects ---
    public static void play(SFX sfx)
    {
        if (sfx == SFX.None) return;

        AudioClip clip = GetClip(sfx);
        if (clip == null)
        {
            Debug.LogWarning("No sound for: " + sfx);
            return;
        }

        // Play on next round-robin channel
        channels[currentChannel++].PlayOneShot(clip);
        // Wraps after the post-increment, so the index is always 0..7 before the next play.
        if (currentChannel >= channels.Length) currentChannel = 0;
    }

    // --- Play Background Music (with optional loop) ---
    public static void play(BGM bgm, bool autoReplay = false)
    {
        // stopBGM clears bgmAutoReplay, so the flag must be set after it, not before.
        stopBGM(); // Stop current music before starting new
        bgmAutoReplay = autoReplay;

        // Playing None stops the music. The flag was just set, but with nothing playing Update
        // still replays lastBgm if autoReplay was true.
        if (bgm == BGM.None) return;

        AudioClip clip = GetClip(bgm);
        if (clip == null)
        {
            Debug.LogWarning("No music for: " + bgm);
            return;
        }

        lastBgm = bgm;
        // PlayOneShot does not loop; looping comes from Update seeing isPlaying go false.
        bgmChannel.PlayOneShot(clip);
    }

    // --- Stop Background Music ---
    public static void stopBGM()
    {
        bgmAutoReplay = false;
        if (bgmChannel != null && bgmChannel.isPlaying)
        {
            bgmChannel.Stop();
        }
    }

    public static void setSFXVolume(float newVolume)
    {
        if (channels == null) return;

        foreach (AudioSource src in channels)
        {
            src.volume = newVolume;
        }
    }

    public static void setBGMVolume(float newVolume)
    {
        // Remember the user's intended level (slider / settings). Ducking
        // writes via duckBGMVolume() instead, so it never updates this —
        // which is what lets restoreBGMVolume() know where to go back to.
        s_bgmUserVolume = newVolume;
        if (bgmChannel == null) return;
        bgmChannel.volume = newVolume;
    }

    /// <summary>
    /// Momentarily attenuate the music (scale 0..1 of the user's level)
    /// without disturbing the user's stored setting.
    /// </summary>
    public static void duckBGMVolume(float scale)
    {
        if (bgmChannel == null) return;
        // Scale 0.5 at user volume 0.8 gives 0.4; the stored 0.8 is left unchanged.
        bgmChannel.volume = s_bgmUserVolume * scale;
    }

    /// <summary>Undo a previous duckBGMVolume(), back to the user's level.</summary>
    public static void restoreBGMVolume()
    {
        if (bgmChannel == null) return;
        bgmChannel.volume = s_bgmUserVolume;
    }

    public static bool bgmPlaying()
    {
        return bgmChannel != null && bgmChannel.isPlaying;
    }

    /// <summary>
    /// A clip that ends naturally, or fails to load on replay, is checked again every frame while
    /// auto-replay stays on.
    /// </summary>
    public void Update()
    {
        if (bgmChannel != null)
        {
            if (!bgmChannel.isPlaying)
            {
                if (lastBgm != BGM.None)
                {
                    if (bgmAutoReplay)
                    {
                        // Passing true keeps the flag set, because play() clears it through
                        // stopBGM first.
                        play(lastBgm, true); //starts playing last played music
                    }
                }
            }
        }
    }
}
