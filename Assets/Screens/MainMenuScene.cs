using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Scene "MainMenu" (loaded by the boot scene and never unloaded: SKMain loads each screen on top
/// of it): SKMain with the playable teams, SFInput, SFSound, the curtain and the UI event system.
/// Scene "splashscreenarcade": SplashScript with its two sprite renderers. Also the blank art they
/// load: the "hud" sprites and SFSound's clips (Addressables "sfx/<SFX>", "bgm/<BGM>").
/// </summary>
static class MainMenuScene
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("MainMenu", Build);
        SceneRegistry.Register("splashscreenarcade", BuildSplash);
        // SplashScript takes the prompts by index: 11 INSERT COIN, 13 PRESS START.
        for (int i = 0; i < 14; i++)
        {
            string name = i == 11 ? "insert coin" : i == 13 ? "press start" : "hud_" + i;
            AssetRegistry.Resource("hud/" + name, () => Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f)));
        }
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
        GameObject canvas = CanvasRoot("Curtain", 1000);
        Curtain curtain = canvas.AddComponent<Curtain>();
        Image image = UI<Image>("Curtain Image", canvas.transform);
        image.color = Color.black;
        image.rectTransform.anchorMin = Vector2.zero;
        image.rectTransform.anchorMax = Vector2.one;
        image.rectTransform.sizeDelta = Vector2.zero;
        Inspector.Set(curtain, "image", image);
    }

    static void BuildSplash()
    {
        SplashScript splash = new GameObject("Splash").AddComponent<SplashScript>();
        splash.rdr_message = new GameObject("Message").AddComponent<SpriteRenderer>();
    }

    // ---- helpers for the screens' builders ----

    public static GameObject CanvasRoot(string name, int sortingOrder)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        return go;
    }

    public static T UI<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text)
    {
        TextMeshProUGUI t = UI<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    // Covers its parent.
    public static T Stretch<T>(T ui) where T : Component
    {
        RectTransform rect = (RectTransform)ui.transform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;
        return ui;
    }
}
