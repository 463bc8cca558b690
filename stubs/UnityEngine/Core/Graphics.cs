// Stand-in for the Unity engine: renderers, canvases and the uGUI/TMP graphics the screen printer reads (plain holders; nothing is drawn).
using UnityEngine.Rendering;
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, WorldSpace = 2 }

    public class Renderer : Component
    {
        Material[] m_mats = new Material[0];
        bool[] m_own = new bool[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get => m_mats.Length > 0 ? m_mats[0] : null; set { if (m_mats.Length == 0) sharedMaterials = new[] { value }; else { m_mats[0] = value; m_own[0] = false; } } }
        public Material[] sharedMaterials { get => (Material[])m_mats.Clone(); set { m_mats = (Material[])value.Clone(); m_own = new bool[value.Length]; } }
        // As in Unity: reading material(s) gives this renderer its own copies of the shared materials.
        public Material material { get => Own(0); set => sharedMaterial = value; }
        public Material[] materials { get { for (int i = 0; i < m_mats.Length; i++) Own(i); return (Material[])m_mats.Clone(); } set => sharedMaterials = value; }
        Material Own(int i)
        {
            if (i >= m_mats.Length || m_mats[i] == null) return null;
            if (!m_own[i]) { m_mats[i] = new Material(m_mats[i]) { name = m_mats[i].name + " (Instance)" }; m_own[i] = true; }
            return m_mats[i];
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : EventSystems.UIBehaviour
    {
        static Material s_default;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        public static Material defaultGraphicMaterial => s_default != null ? s_default : (s_default = new Material { name = "Default UI Material" });
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Texture mainTexture => null;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }
    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_fill; set => m_fill = Mathf.Clamp01(value); }
        float m_fill = 1f;
        public override Texture mainTexture => sprite?.texture;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
        /// <summary>
        /// The size here is a fixed estimate: half the font size for each character of the whole
        /// string, and 1.2 times the font size for each line. For example, "Hi" at size 36 gives
        /// (36, 43.2). TextMeshPro instead measures the font's real glyphs and wrapping.
        /// </summary>
        public Vector2 GetPreferredValues(string text) => new Vector2(text.Length * fontSize * 0.5f, fontSize * 1.2f * text.Split('\n').Length);
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
