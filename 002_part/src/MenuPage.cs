/*
 * Builds one page's rows in a container that carries an SFPanel, stacking each row's text one menu
 * spacing below the one before. The selected index and each row's focused flag move together: add
 * focuses the first row, and navigate blurs the old row before focusing the new one. Left, Right
 * and enter go to the selected row. updateRendering redraws texts, colours and the select bar from
 * that state, so changes show only after it runs.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One page of a DynamicMenu: its rows stacked in a container under the menu, one of them selected.
/// </summary>
public class MenuPage
{
    public string name;
    public GameObject container;
    public List<MenuItemBase> elements = new List<MenuItemBase>();
    public int selectedIndex;

    private DynamicMenu m_menu;
    private SFPanel m_panel;

    public MenuPage(DynamicMenu menu, string name)
    {
        this.name = name;
        m_menu = menu;
        container = new GameObject(name, typeof(RectTransform));
        container.transform.SetParent(menu.transform, false);
        m_panel = container.AddComponent<SFPanel>();
    }

    public MenuItemBase add(MenuItemBase item)
    {
        item.setPanel(m_panel);
        ((RectTransform)item.text.transform).anchoredPosition = new Vector2(0f, -elements.Count * m_menu.spacing);
        elements.Add(item);
        // The first row starts focused, matching selectedIndex 0.
        if (elements.Count == 1) item.focus();
        return item;
    }

    // Up/Down wrap around the page.
    public void navigate(int direction)
    {
        if (elements.Count == 0) return;
        elements[selectedIndex].blur();
        // Adding Count before the modulo keeps the index non-negative: with 3 rows, -1 from index
        // 0 gives (0 - 1 + 3) % 3 = 2.
        selectedIndex = (selectedIndex + direction + elements.Count) % elements.Count;
        elements[selectedIndex].focus();
        SFSound.play(SFX.CursorMove);
    }

    public void navigateHorizontal(int direction)
    {
        if (elements.Count == 0) return;
        // A negative direction means previous; zero or positive means next.
        if (direction < 0) elements[selectedIndex].previous();
        else elements[selectedIndex].next();
    }

    public void onSelectedElementEntered()
    {
        if (elements.Count > 0) elements[selectedIndex].clicked();
    }

    public void updateRendering()
    {
        foreach (MenuItemBase e in elements)
        {
            e.text.text = e.getText();
            e.text.color = e.focused ? m_menu.colorHighlighted : m_menu.colorNotHighlighted;
        }
        // The select bar sits behind the selected row.
        Transform bar = m_menu.transform.Find("SelectBar");
        if (bar != null && elements.Count > 0)
            ((RectTransform)bar).anchoredPosition = ((RectTransform)elements[selectedIndex].text.transform).anchoredPosition;
    }
}
