// Stand-in for the Unity engine: uGUI selectables (Button, Toggle, Slider) that hold values, invoke their events and
// take the event system's pointer (a Button clicked invokes onClick, a Toggle flips, a Slider follows the pointer).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// Does nothing here, while Unity makes this the event system's selected object.
        /// </summary>
        public virtual void Select() { }
        internal virtual void OnPointerClick() { }
        internal virtual void OnPointerDrag(Vector2 pointer) { }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        internal override void OnPointerClick() => m_OnClick.Invoke();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        internal override void OnPointerClick() => isOn = !isOn;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
        public float value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(float input) => m_Value = Mathf.Clamp(input, m_MinValue, m_MaxValue);
        internal override void OnPointerDrag(Vector2 pointer)
        {
            Rect r = EventSystem.ScreenRect((RectTransform)transform);
            // The pointer is always mapped left to right along x, unlike Unity, where the slider's
            // direction decides the axis and which end is the minimum.
            value = Mathf.Lerp(m_MinValue, m_MaxValue, Mathf.InverseLerp(r.xMin, r.xMax, pointer.x));
        }
        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }
}
