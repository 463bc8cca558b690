using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MainMenuScene;

/// <summary>
/// Scene "PlayerEditor" (SKMain opens it over the match): PlayerEditor with its canvas and camera.
/// Also the UI prefabs it and SkinningConfig instantiate: "Prefabs/UI/DropDown", "Prefabs/UI/Text"
/// and "Prefabs/UI/Toggle" (its second child holds the label), placed by their top-left corner as the
/// editor's code lays them out (rows 19 apart, columns at 120 and 310; toggles 160 apart).
/// </summary>
static class PlayerEditorScene
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("PlayerEditor", Build);
        AssetRegistry.Resource("Prefabs/UI/DropDown", BuildDropDown);
        AssetRegistry.Resource("Prefabs/UI/Text", () => TopLeft(Label("Text", null, "").gameObject, 120f));
        AssetRegistry.Resource("Prefabs/UI/Toggle", BuildToggle);
    }

    static void Build()
    {
        GameObject canvas = CanvasRoot("Player Editor", 200);
        PlayerEditor editor = canvas.AddComponent<PlayerEditor>();
        editor.canvas = canvas.GetComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        editor.PECamera = new GameObject("PECamera").AddComponent<Camera>();
        // The camera stands in front of the preview player, at chest height.
        editor.delta = new Vector3(0f, 1.2f, 3f);
    }

    static GameObject BuildDropDown()
    {
        GameObject go = new GameObject("DropDown", typeof(RectTransform));
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        dropdown.captionText = Stretch(Label("Label", go.transform, ""));
        return TopLeft(go, 180f);
    }

    static GameObject BuildToggle()
    {
        GameObject go = new GameObject("Toggle", typeof(RectTransform));
        go.AddComponent<Toggle>();
        Stretch(UI<Image>("Background", go.transform));
        Stretch(UI<Text>("Label", go.transform));
        return TopLeft(go, 160f);
    }

    static GameObject TopLeft(GameObject go, float width)
    {
        RectTransform rect = (RectTransform)go.transform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.sizeDelta = new Vector2(width, 18f);
        return go;
    }
}
