using UnityEngine;
using static MainMenuScene;

/// <summary>
/// The developer tools placed in "SKScene" (SKScene.Build calls this): the FPS counter, the
/// FieldMonitorManager with its tab bar and tab panels, and a free-fly camera.
/// </summary>
static class MatchTools
{
    public static void AddToMatch()
    {
        GameObject canvas = CanvasRoot("Tools", 90);
        Label("FPS", canvas.transform, "").gameObject.AddComponent<FPSDisplay>();

        FieldMonitorManager monitor = canvas.AddComponent<FieldMonitorManager>();
        monitor.tabsContainer = UI<RectTransform>("Tabs", canvas.transform).gameObject;
        monitor.tabContentContainer = UI<RectTransform>("Tab Content", canvas.transform).gameObject;

        // Off until a developer switches to it; the arrow keys fly it.
        GameObject freeFly = new GameObject("Scene View Camera");
        freeFly.AddComponent<Camera>().enabled = false;
        freeFly.AddComponent<SceneViewCameraController>();
    }
}
