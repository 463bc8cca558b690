// Stand-in for the Unity engine: TextMeshPro widgets that hold what the game reads back (input text, dropdown options and value);
// a dropdown clicked shows its options as a list below it, an item clicked sets its value.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine = 0, MultiLineNewline = 2 }
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public LineType lineType;
        public Color caretColor, selectionColor;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); text = m_Text; } }
        // The shown text and the placeholder follow the text, as the field's own redraw does.
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                if (placeholder != null) placeholder.enabled = value.Length == 0;
            }
        }
        public bool isFocused { get; private set; }
        int m_FocusFrame;
        public void ActivateInputField() { if (isActiveAndEnabled) { isFocused = true; m_FocusFrame = Time.frameCount; } }
        public void DeactivateInputField(bool clearSelection = false) { isFocused = false; }
        // Typing: keys going down reach the focused field from the frame after it was activated, as in TMP.
        void LateUpdate()
        {
            if (!isFocused || Time.frameCount == m_FocusFrame) return;
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Only keys from Backspace to Z are read, and every edit happens at the end of the
            // text; there is no caret or selection, unlike TMP, where typed text goes in at the
            // caret and replaces a selection.
            for (KeyCode k = KeyCode.Backspace; k <= KeyCode.Z; k++)
            {
                if (!Input.GetKeyDown(k)) continue;
                // Return in a single-line field does nothing here, where TMP submits and ends the
                // edit; shift with digits, space or period adds the unshifted character, where TMP
                // types what the keyboard layout gives.
                if (k == KeyCode.Backspace) { if (m_Text.Length > 0) text = m_Text.Substring(0, m_Text.Length - 1); }
                else if (k == KeyCode.Return) { if (lineType == LineType.MultiLineNewline) text = m_Text + "\n"; }
                else if (k >= KeyCode.A) text = m_Text + (shift ? char.ToUpperInvariant((char)k) : (char)k);
                else if (k == KeyCode.Minus && shift) text = m_Text + "_";
                else if (k == KeyCode.Space || k == KeyCode.Minus || k == KeyCode.Period || (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9)) text = m_Text + (char)k;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public TMP_Text captionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        // As in TMP: no change and no callback for the same value or while there are no options.
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }
        public void SetValueWithoutNotify(int input)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
        }
        public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text ?? "" : "";
        }

        // As TMP builds it: "Dropdown List", a canvas sorted above the others, with one toggle item an option,
        // as tall as the dropdown, laid out below it.
        GameObject m_List;
        internal override void OnPointerClick() { if (m_List != null) Hide(); else Show(); }
        /// <summary>
        /// No blocker is made behind the list, so a click elsewhere leaves it open, unlike TMP,
        /// whose blocker closes it.
        /// </summary>
        public void Show()
        {
            if (m_List != null || !isActiveAndEnabled || m_Options.Count == 0) return;
            float height = ((RectTransform)transform).rect.height;
            m_List = new GameObject("Dropdown List", typeof(RectTransform));
            m_List.transform.SetParent(transform, false);
            Place(m_List, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, height * m_Options.Count), Vector2.zero);
            Canvas canvas = m_List.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 30000;
            m_List.AddComponent<GraphicRaycaster>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                GameObject item = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(RectTransform));
                item.transform.SetParent(m_List.transform, false);
                Place(item, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, height), new Vector2(0f, -i * height));
                TextMeshProUGUI label = new GameObject("Item Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
                label.transform.SetParent(item.transform, false);
                Place(label.gameObject, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
                label.text = m_Options[i].text;
                Toggle toggle = item.AddComponent<Toggle>();
                toggle.isOn = i == m_Value;
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }
        /// <summary>
        /// The list is destroyed at once here, where TMP fades it out and destroys it after a short
        /// delay.
        /// </summary>
        public void Hide()
        {
            if (m_List != null) Destroy(m_List);
            m_List = null;
        }
        static void Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 sizeDelta, Vector2 anchoredPosition)
        {
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = sizeDelta;
            rt.anchoredPosition = anchoredPosition;
        }
    }
}
