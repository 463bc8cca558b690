using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Scene "MainMenu" (loaded by the boot scene, never unloaded: the screens load on top of it):
/// SKMain with the playable teams, SFInput, SFSound, the curtain and the UI event system. Also
/// SFSound's clips, blank, under the Addressables keys and labels it loads.
/// </summary>
static class MainMenuScene
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("MainMenu", Build);
        foreach (SFX sfx in System.Enum.GetValues(typeof(SFX)))
        {
            string key = "sfx/" + sfx;
            if (sfx != SFX.None) AssetRegistry.Addressable(key, () => AudioClip.Create(key, 22050, 1, 44100, false), "sfx");
        }
        foreach (BGM bgm in System.Enum.GetValues(typeof(BGM)))
        {
            string key = "bgm/" + bgm;
            if (bgm != BGM.None) AssetRegistry.Addressable(key, () => AudioClip.Create(key, 44100 * 60, 1, 44100, false), "bgm");
        }
    }

    static void Build()
    {
        new GameObject("SKMain").AddComponent<SKMain>().playableTeams = PlayableTeams.All;
        new GameObject("SFInput").AddComponent<SFInput>();
        new GameObject("SFSound").AddComponent<SFSound>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // Above the match HUD, below the replay overlays.
        GameObject canvas = ScreenScenes.Canvas("Curtain", 1000);
        Curtain curtain = canvas.AddComponent<Curtain>();
        Image image = ScreenScenes.UI<Image>("Curtain Image", canvas.transform);
        image.color = Color.black;
        ScreenScenes.Stretch(image.rectTransform);
        Inspector.Set(curtain, "image", image);
    }
}
