/*
 * Lists 16:9 resolution choices and applies saved display choices from PlayerPrefs. Resolution,
 * window mode and VSync are stored as strings, so Apply parses "WIDTHxHEIGHT" text in the same
 * form GetResolutionOptions builds.
 */
using UnityEngine;
using System.Collections.Generic;

public static class DisplaySettings
{
    public static string[] GetResolutionOptions()
    {
        var seen = new HashSet<string>();
        var options = new List<string>();
        foreach (var res in Screen.resolutions)
        {
            // 16:9 only.
            float aspect = (float)res.width / res.height;
            // The 1.7 to 1.8 window keeps 1920x1080 (about 1.78) and drops 16:10 sizes such as
            // 1920x1200 (1.6).
            if (aspect < 1.7f || aspect > 1.8f) continue;
            string key = $"{res.width}x{res.height}";
            // The same size can appear more than once, and the set keeps only its first entry.
            if (!seen.Add(key)) continue;
            options.Add(key);
        }
        options.Sort((a, b) => { // descending by width
            int wa = int.Parse(a.Split('x')[0]), wb = int.Parse(b.Split('x')[0]);
            return wb.CompareTo(wa);
        });
        // With no 16:9 mode found, the current resolution is offered so the list is never empty.
        if (options.Count == 0)
            options.Add($"{Screen.currentResolution.width}x{Screen.currentResolution.height}");
        return options.ToArray();
    }

    public static string GetCurrentResolution() => $"{Screen.width}x{Screen.height}";

    public static string GetCurrentWindowMode() =>
        Screen.fullScreenMode != FullScreenMode.Windowed ? "Fullscreen" : "Windowed";

    public static void Apply()
    {
        var resPref = PlayerPrefs.GetString("Resolution", "");
        if (!string.IsNullOrEmpty(resPref) && resPref.Contains("x")) {
            var parts = resPref.Split('x');
            if (parts.Length == 2
                && int.TryParse(parts[0], out int w)
                && int.TryParse(parts[1], out int h))
                Screen.SetResolution(w, h, GetFullScreenMode());
        }
        // This runs even without a saved resolution, so the window mode still takes effect.
        Screen.fullScreenMode = GetFullScreenMode();
        QualitySettings.vSyncCount = PlayerPrefs.GetString("VSync", "On") == "On" ? 1 : 0;
        Application.targetFrameRate = 60;
    }

    static FullScreenMode GetFullScreenMode()
    {
        var uiMode = PlayerPrefs.GetString("Window Mode", "Fullscreen");
        // Any value other than "Windowed" gives a borderless fullscreen window.
        return uiMode == "Windowed" ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
    }
}
