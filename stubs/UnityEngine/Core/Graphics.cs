// Stand-in for the Unity engine: renderers, canvases and the uGUI/TMP graphics the screen printer reads (plain holders; nothing is drawn).
using UnityEngine.Rendering;
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class Renderer : Component
    {
        Material[] m_mats = new Material[0];
        bool[] m_own = new bool[0];
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool isVisible => enabled && gameObject.activeInHierarchy;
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
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public bool pixelPerfect { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas { get { var c = this; for (var p = transform.parent; p != null; p = p.parent) { var q = p.GetComponent<Canvas>(); if (q != null) c = q; } return c; } }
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
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
        public void SetMaterialDirty() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
    }
    public abstract class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_override ?? sprite; set => m_override = value; }
        Sprite m_override;
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public float fillAmount { get => m_fill; set => m_fill = Mathf.Clamp01(value); }
        float m_fill = 1f;
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => sprite?.texture;
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
    }
}

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}

namespace TMPro
{
    using UnityEngine;
    public class TMP_FontAsset : ScriptableObject { public Material material; }
    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;
        public void SetText(string sourceText, float arg0) => text = string.Format(sourceText.Replace("{0}", "{0:0.##}"), arg0);
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public bool enableWordWrapping { get => textWrappingMode != TextWrappingModes.NoWrap; set => textWrappingMode = value ? TextWrappingModes.Normal : TextWrappingModes.NoWrap; }
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float preferredWidth => GetPreferredValues(text).x;
        public float preferredHeight => GetPreferredValues(text).y;
        public Vector2 GetPreferredValues(string text) => new Vector2(text.Length * fontSize * 0.5f, fontSize * 1.2f * text.Split('\n').Length);
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
