using UnityEngine;

/// <summary>
/// A menu row holding one of a list of values, kept in PlayerPrefs under its label; Left/Right
/// change the value, which is stored and applied at once.
/// </summary>
public class MenuItemSelect : MenuItemBase
{
    public string[] values;
    public int index;

    private System.Action<string> m_apply;

    public MenuItemSelect(string label, string[] values, string defaultValue, System.Action<string> apply)
        : base(label)
    {
        this.values = values;
        m_apply = apply;
        index = System.Array.IndexOf(values, PlayerPrefs.GetString(label, defaultValue));
        if (index < 0) index = Mathf.Max(0, System.Array.IndexOf(values, defaultValue));
    }

    public override string getText() { return format(values[index]); }

    string format(string value) { return label + "   < " + value + " >"; }

    public override float getMaxWidth()
    {
        float max = 0f;
        foreach (string value in values)
            max = Mathf.Max(max, text.GetPreferredValues(format(value)).x);
        return max;
    }

    public override void previous() { change(-1); }
    public override void next() { change(1); }

    void change(int direction)
    {
        index = (index + direction + values.Length) % values.Length;
        SFSound.play(SFX.CursorOptionChange);
        Apply();
    }

    /// <summary>Stores the value in PlayerPrefs and applies it.</summary>
    public void Apply()
    {
        PlayerPrefs.SetString(label, values[index]);
        PlayerPrefs.Save();
        if (m_apply != null) m_apply(values[index]);
    }
}
