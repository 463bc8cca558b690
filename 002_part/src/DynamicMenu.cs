/*
 * Runs a paged menu driven by one-player arcade input. Each frame, Update sends navigation and
 * confirm presses to the active MenuPage, handles back presses through a stack of page names, and
 * redraws the page. Pages come from a virtual setupMenuPages, which also creates or reuses a
 * select bar. Start builds pages only when the list is empty, and Init does the same for menus
 * that never receive Start, then applies every select row. With autoWidth on, the bar and its
 * container ease toward the widest element plus a margin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DynamicMenu : MonoBehaviour
{
    /// <summary>
    /// An empty list means the pages are not built yet, which is the test Start and Init both use.
    /// </summary>
    [HideInInspector]
    public List<MenuPage> pages = new List<MenuPage>();
    public GameObject tmpTextPrefab;
    public int spacing = 80;

    public Color colorHighlighted = Color.black;
    public Color colorNotHighlighted = Color.white;
    public Color colorSelectBar = new Color(1f, 0.088f, 0f, 0.91f);
    public bool autoWidth = true;

    /// <summary>
    /// Holds the names of pages to return to. When it is empty, a back press resumes from pause or
    /// leaves the title menu instead.
    /// </summary>
    [HideInInspector]
    public Stack<string> history = new Stack<string>();

    /// <summary>
    /// Update indexes pages with this value without a range check, so it must stay valid whenever
    /// pages is rebuilt.
    /// </summary>
    [HideInInspector]
    public int currentPageIndex;

    private RectTransform selectBarRT;

    void Start()
    {
        if (pages.Count == 0)
            setupMenuPages();
    }

    /// <summary>
    /// Call this before drawing a menu that starts without Start() firing (e.g. pause).
    /// </summary>
    public void Init()
    {
        // This guard stops a second Init from rebuilding the pages and applying the selections
        // again.
        if (pages.Count > 0)
            return;
        setupMenuPages();
        ApplyAll();
    }

    /// <summary>Applies the current selection of every select row.</summary>
    public void ApplyAll()
    {
        foreach (MenuPage page in pages)
        {
            foreach (MenuItemBase el in page.elements)
            {
                if (el is MenuItemSelect sel)
                    sel.Apply();
            }
        }
    }

    public virtual void setupMenuPages()
    {
        pages = new List<MenuPage>();

        createSelectBar();
    }

    void createSelectBar()
    {
        // Reusing an existing child keeps a repeated setup from adding a second bar. A reused bar
        // keeps its own color and size.
        Transform existing = transform.Find("SelectBar");
        if (existing != null)
        {
            selectBarRT = existing.GetComponent<RectTransform>();
            return;
        }
        GameObject go = new GameObject("SelectBar");
        go.transform.SetParent(transform, false);
        Image img = go.AddComponent<Image>();
        img.color = colorSelectBar;
        img.raycastTarget = false;
        selectBarRT = go.GetComponent<RectTransform>();
        selectBarRT.anchorMin = new Vector2(0.5f, 0.5f);
        selectBarRT.anchorMax = new Vector2(0.5f, 0.5f);
        selectBarRT.sizeDelta = new Vector2(600f, spacing);
        selectBarRT.anchoredPosition = Vector2.zero;
        // As the first sibling, the bar is drawn behind the item text.
        go.transform.SetAsFirstSibling();
    }

    void Update()
    {
        if (pages == null || pages.Count == 0)
            return;

        MenuPage activePage = pages[currentPageIndex];

        if (SFInput.arcade1P(PlayerController.Mask.Up))
        {
            activePage.navigate(-1);
        }
        if (SFInput.arcade1P(PlayerController.Mask.Down))
        {
            activePage.navigate(1);
        }
        if (SFInput.arcade1P(PlayerController.Mask.Left))
        {
            activePage.navigateHorizontal(-1);
        }
        if (SFInput.arcade1P(PlayerController.Mask.Right))
        {
            activePage.navigateHorizontal(1);
        }

        if (SFInput.arcade1P(PlayerController.Mask.A) || SFInput.arcade1P(PlayerController.Mask.Start))
        {
            activePage.onSelectedElementEntered();
        }

        if (SFInput.arcade1P(PlayerController.Mask.B))
        {
            previousElement();
        }

        activePage.updateRendering();

        if (autoWidth)
        {
            float maxElementWidth = 0f;
            foreach (MenuItemBase e in activePage.elements)
            {
                float w = e.getMaxWidth();
                if (w > maxElementWidth)
                    maxElementWidth = w;
            }

            if (maxElementWidth > 0)
            {
                float buffer = 200f;
                // For example, a widest element of 400 gives a target width of 600.
                float targetParentWidth = maxElementWidth + buffer;

                // Smoothly animate width of internal UI components
                float evalTime = Time.unscaledDeltaTime * 8f;

                // 1. Animate the parent container (which may be masked)
                RectTransform parentRT = (RectTransform)transform.parent;
                // A masked parent is treated as the container to resize; otherwise this object's
                // own RectTransform is used.
                RectTransform pauseContainerRT = (parentRT != null && parentRT.GetComponent<UnityEngine.UI.Mask>() != null) ? parentRT : GetComponent<RectTransform>();

                float parentPercentage = pauseContainerRT.anchorMax.x - pauseContainerRT.anchorMin.x;
                float grandParentCanvasWidth = pauseContainerRT.parent != null ? ((RectTransform)pauseContainerRT.parent).rect.width : 0f;

                // The container's anchored share of its parent's width is subtracted, so its size delta only adds what is missing.
                float maxPauseWidth = targetParentWidth - (grandParentCanvasWidth * parentPercentage);

                // For example, with a 1920-wide grandparent and anchors from 0.25 to 0.75, the
                // anchored share is 960, so a target of 600 drives sizeDelta.x toward -360.
                Vector2 pSz = pauseContainerRT.sizeDelta;
                pSz.x = Mathf.Lerp(pSz.x, maxPauseWidth, evalTime);
                pauseContainerRT.sizeDelta = pSz;

                // 2. Animate SelectBar: It should scale fully up to targetParentWidth!
                if (selectBarRT != null)
                {
                    Vector2 sbSz = selectBarRT.sizeDelta;
                    sbSz.x = Mathf.Lerp(sbSz.x, targetParentWidth, evalTime);
                    selectBarRT.sizeDelta = sbSz;
                }
            }
        }
    }

    public void previousElement()
    {
        if (history.Count > 0)
        {
            // The entry is popped before the null check, so a null name is simply discarded.
            string page = history.Pop();
            if (page != null)
            {
                SFSound.play(SFX.CursorPrevious);
                switchActivePageTo(page);
            }
        }
        else
        {
            // Escape key / B button logic if we are empty: resume game from pause or go back on title
            if (Game.Instance != null && Game.Instance.m_state == Game.GameState.PAUSE)
            {
                Game.Instance.resumeFromPause();
            }
            else if (SKMain.Instance != null && SKMain.Instance.m_state == SKMain.State.TitleScreen)
            {
                SFSound.play(SFX.CursorPrevious);
                SKMain.Instance.OnTitleMenuBackOut();
            }
        }
    }

    /// <summary>
    /// Returns false and leaves the current page shown when no page has the given name.
    /// </summary>
    public bool switchActivePageTo(string targetMenuName)
    {
        int targetIndex = -1;
        // The loop does not stop at the first match, so when names repeat, the last page with that
        // name wins.
        for (int i = 0; i < pages.Count; i++)
        {
            if (pages[i].name == targetMenuName)
                targetIndex = i;
        }

        if (targetIndex == -1)
        {
            Debug.LogError("Page not  found: " + targetMenuName);
            return false;
        }

        // The old page is hidden before the new one is shown, so switching to the current page
        // leaves it active.
        pages[currentPageIndex].container.SetActive(false);
        pages[targetIndex].container.SetActive(true);

        currentPageIndex = targetIndex;
        return true;
    }
}
