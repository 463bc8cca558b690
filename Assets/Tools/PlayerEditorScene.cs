using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MainMenuScene;

/// <summary>
/// Scene "PlayerEditor" (SKMain opens it over the match): PlayerEditor with its canvas and camera.
/// Also the UI prefabs it and SkinningConfig instantiate: "Prefabs/UI/DropDown", "Prefabs/UI/Text"
/// and "Prefabs/UI/Toggle" (its second child holds the label).
/// </summary>
static class PlayerEditorScene
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("PlayerEditor", Build);
        AssetRegistry.Resource("Prefabs/UI/DropDown", BuildDropDown);
        AssetRegistry.Resource("Prefabs/UI/Text", () => Label("Text", null, ""));
        AssetRegistry.Resource("Prefabs/UI/Toggle", BuildToggle);
    }

    static void Build()
    {
        GameObject canvas = CanvasRoot("Player Editor", 200);
        PlayerEditor editor = canvas.AddComponent<PlayerEditor>();
        editor.canvas = canvas.GetComponent<Canvas>();
        editor.PECamera = new GameObject("PECamera").AddComponent<Camera>();
        // The camera stands in front of the preview player, at chest height.
        editor.delta = new Vector3(0f, 1.2f, 3f);
    }

    static GameObject BuildDropDown()
    {
        GameObject go = new GameObject("DropDown", typeof(RectTransform));
        TMP_Dropdown dropdown = go.AddComponent<TMP_Dropdown>();
        dropdown.captionText = Label("Label", go.transform, "");
        return go;
    }

    static GameObject BuildToggle()
    {
        GameObject go = new GameObject("Toggle", typeof(RectTransform));
        go.AddComponent<Toggle>();
        UI<Image>("Background", go.transform);
        UI<Text>("Label", go.transform);
        return go;
    }
}
