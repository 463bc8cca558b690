using TMPro;
using UnityEngine;

/// <summary>
/// A menu row: a label that runs its action when entered.
/// </summary>
public class MenuItemBase : IMenuItem
{
    public string label;
    public TextMeshProUGUI text;
    public bool focused;

    private System.Action m_onClicked;

    public MenuItemBase(string label, System.Action onClicked = null)
    {
        this.label = label;
        m_onClicked = onClicked;
    }

    public void setPanel(SFPanel p)
    {
        GameObject go = new GameObject(label, typeof(RectTransform));
        go.transform.SetParent(p.transform, false);
        text = go.AddComponent<TextMeshProUGUI>();
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        text.text = getText();
    }

    public virtual string getText() { return label; }

    /// <summary>Widest the row's text gets, so the select bar fits every value.</summary>
    public virtual float getMaxWidth()
    {
        return text.GetPreferredValues(getText()).x;
    }

    public void focus() { focused = true; }
    public void blur() { focused = false; }
    public virtual void previous() { }
    public virtual void next() { }

    public virtual void clicked()
    {
        if (m_onClicked == null) return;
        SFSound.play(SFX.CursorValidate);
        m_onClicked();
    }
}
