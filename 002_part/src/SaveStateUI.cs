/*
 * Builds a modal save dialog entirely in code when the object wakes, then shows it on Open with an
 * auto-filled name and an empty comment. Update moves a selection across four slots (name,
 * comment, Save, Cancel) from keyboard input. It catches mouse clicks on the fields one frame
 * later by checking which input field has focus. UpdateSelection moves input focus, and
 * UpdateHighlights recolors the borders and button labels to match. Save, Cancel and Escape all
 * end in Close, which hides the dialog, writes back the DIP switch value that Open stashed, and
 * fires the completion callback once. Open relies on the widgets that BuildUI creates in Awake.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Save state name/comment entry dialog. Pure uGUI, no input actions.
///     Uses manual keyboard navigation.
/// </summary>
public class SaveStateUI : MonoBehaviour
{
    /// <summary>
    /// The panel, fields and buttons share this palette. HIGHLIGHT_BORDER and TEXT_SELECTED mark
    /// the current slot, and DIM_BORDER and TEXT_UNSELECTED mark the others.
    /// </summary>
    static readonly Color PANEL_COLOR      = new Color(0f, 0.467f, 0.934f, 0.675f);
    static readonly Color FIELD_BG         = new Color(0f, 0.3f, 0.6f, 0.8f);
    static readonly Color BUTTON_BG        = new Color(0f, 0.35f, 0.7f, 0.9f);
    static readonly Color HIGHLIGHT_BORDER = new Color(1f, 0.088f, 0f, 1f);
    static readonly Color DIM_BORDER       = new Color(0f, 0.2f, 0.5f, 0.5f);
    static readonly Color TEXT_SELECTED    = Color.white;
    static readonly Color TEXT_UNSELECTED  = new Color(0f, 0.303f, 0.755f, 1f);

    /// <summary>
    /// BuildUI creates these. The overlay is a half-transparent black image that covers the whole
    /// parent and blocks clicks. It is shown and hidden together with the panel, so IsOpen only has
    /// to check the panel.
    /// </summary>
    GameObject              overlay;
    GameObject              panel;
    TMP_InputField          nameField;
    TMP_InputField          commentField;
    GameObject              saveButtonGO;
    GameObject              cancelButtonGO;

    /// <summary>
    /// These references are kept so UpdateHighlights can recolor the outlines and button labels
    /// directly, without searching the hierarchy.
    /// </summary>
    Outline                 nameOutline;
    Outline                 commentOutline;
    Outline                 saveOutline;
    Outline                 cancelOutline;
    TextMeshProUGUI         saveBtnText;
    TextMeshProUGUI         cancelBtnText;

    /// <summary>
    /// Open sets these, DoSave hands the snapshot to SaveStateManager.Save, and Close clears both.
    /// </summary>
    GameSnapshotData        pendingSnapshot;
    Action                  onDone;
    /// <summary>
    /// Modulo arithmetic in Update keeps this in the range 0..3, matching the slot order noted
    /// below.
    /// </summary>
    int                     selectedIndex;

    // 0=name, 1=comment, 2=save, 3=cancel
    const int FIELD_COUNT = 4;

    /// <summary>
    /// False until BuildUI has created the panel and whenever the panel is hidden. Update does
    /// nothing while this is false.
    /// </summary>
    public bool IsOpen => panel != null && panel.activeSelf;

    // Disable DIP switches while popup is open
    Game.DipSwitch          savedDipSwitches;

    /// <summary>
    /// BuildUI runs here, so the fields exist before any Open call. Both roots start hidden.
    /// </summary>
    void Awake()
    {
        BuildUI();
        overlay.SetActive(false);
        panel.SetActive(false);
    }

    public void Open(GameSnapshotData snapshot, Action onComplete)
    {
        pendingSnapshot = snapshot;
        onDone          = onComplete;

        // Disable DIP switches while popup is open — extra gameplay buttons must not fire
        var g = Game.Instance;

        if (g != null)
        {
            // The current switches are kept here and restored by Close. Clearing them to None
            // stops gameplay buttons from acting while the dialog has the keyboard.
            savedDipSwitches  = g.dipSwitches;
            g.dipSwitches     = Game.DipSwitch.None;
        }

        // Auto-fill name based on current save count
        int count = SaveStateManager.ListAll().Length;
        // With 4 existing saves the default name is "save_005". D3 pads to at least three digits,
        // so 1000 saves give "save_1001".
        nameField.text = $"save_{count + 1:D3}";
        commentField.text = "";

        overlay.SetActive(true);
        panel.SetActive(true);

        // Start on name field
        selectedIndex = 0;
        UpdateSelection();
        nameField.ActivateInputField();
    }

    /// <summary>
    /// Set on a left click and cleared on the next Update, so the click's effect on the fields'
    /// isFocused is read one frame later instead of in the click frame.
    /// </summary>
    bool checkMouseNextFrame;

    void Update()
    {
        if (!IsOpen) return;

        // Check deferred mouse-click focus change
        if (checkMouseNextFrame)
        {
            checkMouseNextFrame = false;

            // Only the two fields are synced from the mouse here. A click on a button runs its
            // onClick directly, without changing selectedIndex. UpdateHighlights is used instead
            // of UpdateSelection so the clicked field keeps its own focus and caret.
            if (nameField.isFocused && selectedIndex != 0)
            {
                selectedIndex = 0;
                UpdateHighlights();
            }
            else if (commentField.isFocused && selectedIndex != 1)
            {
                selectedIndex = 1;
                UpdateHighlights();
            }
        }

        // While a field has focus, arrow keys and Enter belong to the field. Only Escape, Tab, and
        // Enter in the name field are handled here.
        if (nameField.isFocused || commentField.isFocused)
        {
            // Typing in a field — don't navigate with arrows/Enter
            if (Input.GetKeyDown(KeyCode.Escape))
                DoCancel();

            // Tab moves to next field
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Tab from the comment field (1) lands on Save (2). UpdateSelection then unfocuses
                // both fields, so the navigation branch below takes over on the next frame.
                selectedIndex = (selectedIndex + 1) % FIELD_COUNT;
                UpdateSelection();
            }

            // Enter in name field → move to comment field
            if (Input.GetKeyDown(KeyCode.Return) && selectedIndex == 0)
            {
                // Enter in the comment field is not handled here, because its MultiLineNewline
                // line type adds a line break instead.
                selectedIndex = 1;
                UpdateSelection();
            }

            // Keep a deferred check for mouse-based focus changes
            if (Input.GetMouseButtonDown(0))
                checkMouseNextFrame = true;
        }
        else
        {
            // Wraps around, so Down on Cancel (3) goes to name (0).
            if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.Tab))
            {
                selectedIndex = (selectedIndex + 1) % FIELD_COUNT;
                UpdateSelection();
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Adding FIELD_COUNT before the modulo keeps the result non-negative. From name,
                // (0 - 1 + 4) % 4 = 3, which wraps to Cancel.
                selectedIndex = (selectedIndex - 1 + FIELD_COUNT) % FIELD_COUNT;
                UpdateSelection();
            }

            if (Input.GetKeyDown(KeyCode.Return))
            {
                // Enter on slot 0 or 1 falls through to UpdateSelection, which focuses that field
                // again for typing.
                if (selectedIndex == 2) DoSave();
                else if (selectedIndex == 3) DoCancel();
                else UpdateSelection();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
                DoCancel();

            // Deferred: check if mouse-click focused a field
            if (Input.GetMouseButtonDown(0))
                checkMouseNextFrame = true;
        }
    }

    /// <summary>
    /// Both fields lose focus first, then the highlights are refreshed, and only slot 0 or 1 gets
    /// input focus back. Slots 2 and 3 leave no field focused, which sends Update into its
    /// navigation branch.
    /// </summary>
    void UpdateSelection()
    {
        // Deactivate inputs first so caret doesn't stack
        nameField.DeactivateInputField(false);
        commentField.DeactivateInputField(false);

        UpdateHighlights();

        switch (selectedIndex)
        {
            case 0:
                nameField.ActivateInputField();
                break;
            case 1:
                commentField.ActivateInputField();
                break;
        }
    }

    void UpdateHighlights()
    {
        // Exactly one of the four outlines gets the highlight color. The button labels turn white
        // only for the selected button, and the text color of the fields is left unchanged.
        nameOutline.effectColor    = selectedIndex == 0 ? HIGHLIGHT_BORDER : DIM_BORDER;
        commentOutline.effectColor = selectedIndex == 1 ? HIGHLIGHT_BORDER : DIM_BORDER;
        saveOutline.effectColor    = selectedIndex == 2 ? HIGHLIGHT_BORDER : DIM_BORDER;
        cancelOutline.effectColor  = selectedIndex == 3 ? HIGHLIGHT_BORDER : DIM_BORDER;

        saveBtnText.color   = selectedIndex == 2 ? TEXT_SELECTED : TEXT_UNSELECTED;
        cancelBtnText.color = selectedIndex == 3 ? TEXT_SELECTED : TEXT_UNSELECTED;
    }

    void DoSave()
    {
        string saveName;

        // A blank or whitespace-only name falls back to the clock, so at 14:05:09 the save is
        // named "save_140509". Any other text is used exactly as typed, including leading and
        // trailing spaces.
        if (string.IsNullOrWhiteSpace(nameField.text))
        {
            saveName = $"save_{DateTime.Now:HHmmss}";
        }
        else
        {
            saveName = nameField.text;
        }

        // The comment may be an empty string. Close runs only after Save returns, so if Save
        // throws, the dialog stays open.
        SaveStateManager.Save(pendingSnapshot, saveName, commentField.text);

        Close();
    }

    void DoCancel()
    {
        Close();
    }

    void Close()
    {
        // All three exits (Save, Cancel and Escape) come through here.
        overlay.SetActive(false);
        panel.SetActive(false);

        // Restore DIP switches
        var g = Game.Instance;
        // If Game.Instance is null at this point, the stashed switches are not written back.
        if (g != null) g.dipSwitches = savedDipSwitches;

        pendingSnapshot = null;
        // The callback is cleared before the call, so a second Close cannot fire it again and a
        // callback that reopens the dialog keeps the new one.
        Action done = onDone;
        onDone = null;
        done?.Invoke();
    }

    // ===== UI CONSTRUCTION =====

    void BuildUI()
    {
        // The overlay is created first, so it is an earlier sibling and draws behind the panel.
        overlay = CreateFullScreenOverlay();
        panel = CreatePopupPanel();

        // Title
        CreateLabel(
            panel.transform, "SAVE STATE", 28, FontStyles.Bold,
            TextAlignmentOptions.Center,
            new Vector2(0, 120), new Vector2(340, 40)
        );

        // Name label
        CreateLabel(
            panel.transform, "Name", 16, FontStyles.Normal,
            TextAlignmentOptions.Left,
            new Vector2(0, 80), new Vector2(340, 24)
        );

        // Name input field
        nameField = CreateInputField(
            panel.transform, "Enter save name...", false,
            new Vector2(0, 50), new Vector2(340, 42), out nameOutline
        );

        // Comment label
        CreateLabel(
            panel.transform, "Comment (optional)", 16, FontStyles.Normal,
            TextAlignmentOptions.Left,
            new Vector2(0, 14), new Vector2(340, 24)
        );

        // Comment input field (taller, multiline)
        commentField = CreateInputField(
            panel.transform, "Enter comment...", true,
            new Vector2(0, -30), new Vector2(340, 60), out commentOutline
        );

        // Buttons
        CreateButton(
            panel.transform, "SAVE", new Vector2(-90, -100), new Vector2(150, 42),
            DoSave, out saveButtonGO, out saveOutline, out saveBtnText
        );

        // Clicking a button calls the same DoSave and DoCancel that Enter and Escape reach through
        // Update.
        CreateButton(
            panel.transform, "CANCEL", new Vector2(90, -100), new Vector2(150, 42),
            DoCancel, out cancelButtonGO, out cancelOutline, out cancelBtnText
        );
    }

    // ===== UI HELPERS =====

    GameObject CreateFullScreenOverlay()
    {
        var go   = new GameObject("Overlay", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(transform, false);
        var rect = go.GetComponent<RectTransform>();
        // Anchoring from 0 to 1 with zero offsets stretches the overlay over the whole parent
        // rect. Because it is a raycast target, it catches clicks aimed at anything behind the
        // dialog.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        var img = go.GetComponent<Image>();
        img.color = new Color(0f, 0f, 0f, 0.5f);
        img.raycastTarget = true;
        return go;
    }

    GameObject CreatePopupPanel()
    {
        var go   = new GameObject("SaveStatePanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        go.transform.SetParent(transform, false);
        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        // A 420×300 panel, centered. The positions BuildUI passes are offsets from this center,
        // for example the title at y=120 and the buttons at y=-100.
        rect.sizeDelta = new Vector2(420f, 300f);
        rect.anchoredPosition = Vector2.zero;

        var img = go.GetComponent<Image>();
        img.color = PANEL_COLOR;

        // Panel border
        var border = go.AddComponent<Outline>();
        border.effectColor    = new Color(0f, 0.3f, 0.8f, 1f);
        border.effectDistance = new Vector2(3, 3);

        return go;
    }

    void CreateLabel(Transform parent, string text, int fontSize, FontStyles style,
        TextAlignmentOptions align, Vector2 pos, Vector2 size)
    {
        var go   = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
        go.transform.SetParent(parent, false);
        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = size;
        rect.anchoredPosition = pos;

        var tmp   = go.GetComponent<TextMeshProUGUI>();
        tmp.text = text;
        tmp.fontSize = fontSize;
        tmp.fontStyle = style;
        tmp.alignment = align;
        tmp.color = Color.white;
        // With Ellipsis and NoWrap, a label longer than its rect is cut to a single line ending in
        // an ellipsis.
        tmp.overflowMode = TextOverflowModes.Ellipsis;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
    }

    /// <summary>
    /// Builds the hierarchy root (Image, Outline, TMP_InputField), then TextArea (clipped by
    /// RectMask2D), then Placeholder and Text, both stretched to fill the area. It returns the root
    /// outline through border so the caller can highlight it later.
    /// </summary>
    TMP_InputField CreateInputField(Transform parent, string placeholder, bool multiline,
        Vector2 pos, Vector2 size, out Outline border)
    {
        // Root
        var root = new GameObject("InputField", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        root.transform.SetParent(parent, false);
        var rootRect = root.GetComponent<RectTransform>();
        rootRect.anchorMin = new Vector2(0.5f, 0.5f);
        rootRect.anchorMax = new Vector2(0.5f, 0.5f);
        rootRect.sizeDelta = size;
        rootRect.anchoredPosition = pos;

        var bg = root.GetComponent<Image>();
        bg.color = FIELD_BG;

        // Dim border by default — highlight brightens it later
        border = root.AddComponent<Outline>();
        border.effectColor = DIM_BORDER;
        border.effectDistance = new Vector2(2, 2);

        // Text area (masked viewport)
        var textArea = new GameObject("TextArea", typeof(RectTransform), typeof(RectMask2D));
        textArea.transform.SetParent(root.transform, false);
        var taRect = textArea.GetComponent<RectTransform>();
        taRect.anchorMin = Vector2.zero;
        taRect.anchorMax = Vector2.one;
        // Insets the typing area 10px from the left and right edges and 4px from the top and
        // bottom.
        taRect.offsetMin = new Vector2(10, 4);
        taRect.offsetMax = new Vector2(-10, -4);

        // Placeholder
        var phGo = new GameObject("Placeholder", typeof(RectTransform), typeof(TextMeshProUGUI));
        phGo.transform.SetParent(textArea.transform, false);
        var phRect = phGo.GetComponent<RectTransform>();
        phRect.anchorMin = Vector2.zero;
        phRect.anchorMax = Vector2.one;
        phRect.offsetMin = Vector2.zero;
        phRect.offsetMax = Vector2.zero;
        var phText = phGo.GetComponent<TextMeshProUGUI>();
        phText.text = placeholder;
        phText.fontSize = 16;
        phText.color = new Color(0.7f, 0.8f, 1f, 0.4f);
        phText.fontStyle = FontStyles.Italic;
        phText.overflowMode = TextOverflowModes.Ellipsis;
        phText.textWrappingMode = TextWrappingModes.NoWrap;

        // Input text
        var txtGo = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        txtGo.transform.SetParent(textArea.transform, false);
        var txtRect = txtGo.GetComponent<RectTransform>();
        txtRect.anchorMin = Vector2.zero;
        txtRect.anchorMax = Vector2.one;
        txtRect.offsetMin = Vector2.zero;
        txtRect.offsetMax = Vector2.zero;
        var txt = txtGo.GetComponent<TextMeshProUGUI>();
        txt.fontSize = 16;
        txt.color = Color.white;
        txt.overflowMode = TextOverflowModes.Ellipsis;
        // Multiline: let text wrap instead of scrolling
        txt.textWrappingMode = multiline ? TextWrappingModes.Normal : TextWrappingModes.NoWrap;

        // Wire it up
        var field = root.AddComponent<TMP_InputField>();
        // The TMP_InputField is added only after the viewport, text and placeholder exist, so it
        // can be wired to them straight away.
        field.textViewport    = taRect;
        field.textComponent   = txt;
        field.placeholder     = phText;
        field.lineType        = multiline
            ? TMP_InputField.LineType.MultiLineNewline
            : TMP_InputField.LineType.SingleLine;
        // The name is limited to 64 characters and the comment to 256.
        field.characterLimit  = multiline ? 256 : 64;
        field.caretColor      = Color.white;
        field.selectionColor  = new Color(1f, 1f, 1f, 0.2f);

        return field;
    }

    void CreateButton(Transform parent, string label, Vector2 pos, Vector2 size,
        Action onClick, out GameObject buttonGO, out Outline border, out TextMeshProUGUI textRef)
    {
        // Each button's GameObject is named after its label, for example "Btn_SAVE".
        var go   = new GameObject("Btn_" + label, typeof(RectTransform), typeof(CanvasRenderer),
                                  typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        buttonGO = go;

        var rect = go.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = size;
        rect.anchoredPosition = pos;

        var img = go.GetComponent<Image>();
        img.color = BUTTON_BG;
        // Border is the Outline on this GameObject — highlight reuses it
        border = go.AddComponent<Outline>();
        border.effectColor    = DIM_BORDER;
        border.effectDistance = new Vector2(2, 2);

        var txtGo   = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI));
        txtGo.transform.SetParent(go.transform, false);
        var txtRect = txtGo.GetComponent<RectTransform>();
        txtRect.anchorMin = Vector2.zero;
        txtRect.anchorMax = Vector2.one;
        txtRect.offsetMin = Vector2.zero;
        txtRect.offsetMax = Vector2.zero;

        var tmp   = txtGo.GetComponent<TextMeshProUGUI>();
        tmp.text = label;
        tmp.fontSize = 18;
        tmp.fontStyle = FontStyles.Bold;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.color = TEXT_UNSELECTED;
        textRef = tmp;

        var button = go.GetComponent<Button>();
        // The lambda wraps the plain Action in the listener form that Button.onClick expects.
        button.onClick.AddListener(() => onClick());
    }
}
