using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MainMenuScene;

/// <summary>
/// Developer lab scenes, started with --scene: "FormationLab" (FormationEditor in display mode,
/// the arrow keys move the ball), "FormationLabEdit" (edit mode with the ball in ATK3, the arrow
/// keys move blue Player9) and "FieldMonitorLab" (FieldMonitor over TestValues). In the editor
/// the ball and markers are dragged by hand; here SceneViewCameraController moves them.
/// </summary>
static class LabScenes
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("FormationLab", () => BuildFormationLab(FormationManager.FormationEditorMode.DisplayMode));
        SceneRegistry.Register("FormationLabEdit", () => BuildFormationLab(FormationManager.FormationEditorMode.EditMode));
        SceneRegistry.Register("FieldMonitorLab", BuildFieldMonitorLab);
        AssetRegistry.Resource("Prefabs/UI/TabButton", BuildTabButton);
        AssetRegistry.Resource("Prefabs/UI/Slider", BuildSlider);
    }

    static void BuildFormationLab(FormationManager.FormationEditorMode mode)
    {
        FormationEditor lab = new GameObject("FormationEditor").AddComponent<FormationEditor>();
        lab.mode = mode;
        lab.ballPos = FormationManager.FieldZone.ATK3;
        lab.ball = new GameObject("Ball");
        lab.blues = Markers("Blue", -1f);
        lab.reds = Markers("Red", 1f);
        Transform moved = mode == FormationManager.FormationEditorMode.EditMode ? lab.blues[9].transform : lab.ball.transform;
        moved.gameObject.AddComponent<SceneViewCameraController>().moveSpeed = 60f;
    }

    // Eleven markers a team, in role order (Goalkeeper first), spread over their half.
    static FLPlayer[] Markers(string team, float side)
    {
        FLPlayer[] markers = new FLPlayer[11];
        for (int i = 0; i < markers.Length; i++)
        {
            markers[i] = new GameObject(team + " " + i).AddComponent<FLPlayer>();
            markers[i].transform.position = new Vector3(side * (380f - 35f * i), 0f, (i % 3 - 1) * 100f);
        }
        return markers;
    }

    static void BuildFieldMonitorLab()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject canvas = CanvasRoot("Field Monitor", 0);
        canvas.AddComponent<GraphicRaycaster>();
        FieldMonitor monitor = canvas.AddComponent<FieldMonitor>();
        monitor.panel = Stretch(UI<RectTransform>("Panel", canvas.transform)).gameObject;
        monitor.buttonPrefab = Resources.Load<GameObject>("Prefabs/UI/TabButton");
        monitor.sliderPrefab = Resources.Load<GameObject>("Prefabs/UI/Slider");
        TestValues values = new GameObject("TestValues").AddComponent<TestValues>();
        values.fieldMonitor = monitor;
        values.speed = 10f;
        values.health = 100f;
        values.distance = 42f;
    }

    static GameObject BuildTabButton()
    {
        GameObject go = new GameObject("TabButton", typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(160f, 30f);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        Stretch(Label("Text", go.transform, ""));
        return go;
    }

    static GameObject BuildSlider()
    {
        GameObject go = new GameObject("Slider", typeof(RectTransform));
        ((RectTransform)go.transform).sizeDelta = new Vector2(300f, 30f);
        go.AddComponent<Slider>();
        Stretch(Label("Label", go.transform, ""));
        return go;
    }
}
