// Stand-in for the Unity engine: the event system and its input module's pointer:
// the mouse (Input.mousePosition, Mouse0) over the uGUI widgets of Screen Space Overlay canvases.
using UnityEngine.UI;
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class BaseRaycaster : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        public static EventSystem current
        {
            get => s_current != null && s_current.isActiveAndEnabled ? s_current : (s_current = FindFirstObjectByType<EventSystem>());
            set => s_current = value;
        }
        Selectable m_pressed;

        // Mouse0 going down presses the Selectable on (or above) the topmost raycast target under the pointer,
        // held it drags it, going up over the same one clicks it.
        void Update()
        {
            if (current != this) return;
            Vector2 pointer = Input.mousePosition;
            if (Input.GetMouseButtonDown(0)) m_pressed = Raycast(pointer)?.GetComponentInParent<Selectable>();
            if (m_pressed == null || !m_pressed.isActiveAndEnabled) return;
            if (Input.GetMouseButton(0)) m_pressed.OnPointerDrag(pointer);
            else
            {
                if (Raycast(pointer)?.GetComponentInParent<Selectable>() == m_pressed) m_pressed.OnPointerClick();
                m_pressed = null;
            }
        }

        // The topmost raycast target under the pointer, as GraphicRaycaster finds it: graphics of canvases that
        // have a GraphicRaycaster under an enabled Screen Space Overlay root canvas; the highest sorting order,
        // then the last drawn, is on top.
        static Graphic Raycast(Vector2 pointer)
        {
            Graphic top = null;
            int topOrder = int.MinValue;
            void Walk(Transform t, int order)
            {
                if (!t.gameObject.activeSelf) return;
                if (t.GetComponent<Canvas>() is Canvas c && c.overrideSorting) order = c.sortingOrder;
                if (t.GetComponent<Graphic>() is Graphic g && g.enabled && g.raycastTarget && g.canvas.enabled && g.canvas.GetComponent<GraphicRaycaster>() != null
                    && order >= topOrder && ScreenRect(g.rectTransform).Contains(pointer)) { top = g; topOrder = order; }
                foreach (Transform child in t) Walk(child, order);
            }
            foreach (Canvas root in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
                if (root.isRootCanvas && root.isActiveAndEnabled && root.renderMode == RenderMode.ScreenSpaceOverlay) Walk(root.transform, root.sortingOrder);
            return top;
        }

        // Where a RectTransform is on the screen, in pixels from the bottom left: a root canvas covers the screen,
        // each child sits in its parent's rect by its anchors, pivot, anchoredPosition and sizeDelta.
        internal static Rect ScreenRect(RectTransform t)
        {
            if (!(t.parent is RectTransform up) || t.GetComponent<Canvas>() is Canvas c && c.isRootCanvas) return new Rect(0f, 0f, Screen.width, Screen.height);
            Rect parent = ScreenRect(up);
            Vector2 min = parent.position + t.anchorMin * parent.size, max = parent.position + t.anchorMax * parent.size;
            Vector2 size = max - min + t.sizeDelta;
            return new Rect(min + (max - min) * t.pivot + t.anchoredPosition - size * t.pivot, size);
        }
    }
}
