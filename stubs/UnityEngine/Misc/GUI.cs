// Stand-in for the Unity engine: IMGUI (styles are held; the texts of a frame's labels are kept for the screen print).
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleRight = 5, LowerRight = 8 }
    public enum FontStyle { Bold = 1 }

    public class GUIStyleState { public Color textColor = Color.black; }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
        }
    }

    public sealed class GUISkin : Object { public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } }; }

    public static class GUI
    {
        static GUISkin s_skin;
        public static GUISkin skin => s_skin ??= new GUISkin();
        internal static readonly System.Collections.Generic.List<string> s_labels = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Draws nothing here: only the text is kept, and position and style are ignored, unlike
        /// Unity, which draws the label.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => s_labels.Add(text);
    }
}
