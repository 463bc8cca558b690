/*
 * Registers the "Boot" scene builder and four effect prefabs under "Prewarm/" keys. Build then
 * makes a canvas with a loading slider and label, plus a hidden root. It hands these to a new
 * GameBootstrap by field name through Inspector.Set, along with the prewarm prefabs loaded by
 * those same keys, a named shader variant collection and the next scene, "MainMenu".
 */
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.VFX;

// Boot scene: the loading screen (GameBootstrap with its bar and label), then "MainMenu".
static class BootScene
{
    static readonly string[] s_fx = { "FX_Aura", "FX_Impact", "FX_Goal", "FX_SuperShot" };

    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("Boot", Build);
        // The effect prefabs the loading screen prewarms (VFX graphs and particle systems).
        for (int i = 0; i < s_fx.Length; i++)
        {
            // These are copied into locals because the lambda runs later and the for loop's i is
            // shared by every iteration; capturing i itself would read s_fx[4] and throw.
            string name = s_fx[i];
            // Even indices get a VisualEffect and odd ones a ParticleSystem, so FX_Aura and
            // FX_Goal are VFX graphs and FX_Impact and FX_SuperShot are particle systems.
            bool vfx = i % 2 == 0;
            AssetRegistry.Resource("Prewarm/" + name, () =>
            {
                var go = new GameObject(name);
                if (vfx) go.AddComponent<VisualEffect>(); else go.AddComponent<ParticleSystem>();
                return go;
            });
        }
    }

    static void Build()
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var bar = new GameObject("LoadingBar").AddComponent<Slider>();
        bar.transform.SetParent(canvas.transform, false);
        var fill = new GameObject("Fill").AddComponent<Image>();
        fill.transform.SetParent(bar.transform, false);
        fill.sprite = Resources.Load<Sprite>("ui/loading_fill");
        fill.fillAmount = 0f;
        // The fill image mirrors the slider's value, starting empty from the 0 set just above.
        bar.onValueChanged.AddListener(v => fill.fillAmount = v);
        var label = new GameObject("LoadingText").AddComponent<TextMeshProUGUI>();
        label.transform.SetParent(canvas.transform, false);
        var hidden = new GameObject("HiddenRoot");
        hidden.transform.position = new Vector3(0f, -1000f, 0f);

        var boot = new GameObject("GameBootstrap").AddComponent<GameBootstrap>();
        Inspector.Set(boot, "loadingBar", bar);
        Inspector.Set(boot, "loadingText", label);
        Inspector.Set(boot, "shaderVariants", new ShaderVariantCollection { name = "GameShaderVariants" });
        Inspector.Set(boot, "fxPrefabsToPrewarm", System.Array.ConvertAll(s_fx, n => Resources.Load<GameObject>("Prewarm/" + n)));
        Inspector.Set(boot, "hiddenRoot", hidden.transform);
        Inspector.Set(boot, "nextScene", "MainMenu");
    }
}
