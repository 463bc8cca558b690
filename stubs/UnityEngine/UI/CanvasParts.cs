// Stand-in for the Unity engine: uGUI parts that only draw or lay out (plain holders).
using UnityEngine.EventSystems;
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour { public float alpha = 1f; }
    public sealed class CanvasRenderer : Component { }
}
namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
    public class Outline : Shadow { }
    /// <summary>
    /// Scales nothing here, unlike Unity, which sets the canvas scale from the screen size.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800f, 600f);
        public float matchWidthOrHeight;
    }
    public class GraphicRaycaster : BaseRaycaster { }
    public class Mask : UIBehaviour { }
    public class RectMask2D : UIBehaviour { }
}
