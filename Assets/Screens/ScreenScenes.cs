/*
 * Registers five scene builders by name, each building a screen-space canvas with its screen
 * component and child widgets. It uses MainMenuScene's CanvasRoot, UI and Label helpers and loads
 * the art through Resources. Fields are set directly where they are public and through
 * Inspector.Set otherwise. The title menu is built inactive, and the select slots, stage buttons
 * and how-to-play images get their layout or names from the loops here.
 */
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using static MainMenuScene;

/// <summary>
/// The screens around the match, each a scene SKMain loads additively for its state: the title
/// with its menu, team select, stage select, VS and how to play. Blank art.
/// </summary>
static class ScreenScenes
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("titlescreen", BuildTitle);
        SceneRegistry.Register("selectscreen", BuildSelect);
        SceneRegistry.Register("stageselect", BuildStageSelect);
        SceneRegistry.Register("vsscreen", BuildVs);
        SceneRegistry.Register("howtoplay", BuildHowToPlay);
    }

    static void BuildTitle()
    {
        GameObject canvas = CanvasRoot("Title", 0);
        TitleScreen title = canvas.AddComponent<TitleScreen>();
        // The logo glitches now and then and pops in whenever it shows, as the menu does.
        RawImage logo = UI<RawImage>("Logo", canvas.transform);
        logo.texture = Resources.Load<Texture2D>("title/logo");
        logo.material = new Material(Shader.Find("UI/Glitch")) { name = "title/logo glitch" };
        // The glitch properties start at zero, so the logo is shown undistorted until something
        // changes them.
        foreach (string property in new[] { "_GlitchAmount", "_GlitchHeight", "_RGBOffset", "_RGBBleed", "_GlitchStrength" })
            logo.material.SetFloat(property, 0f);
        logo.gameObject.AddComponent<RandomGlitchPulseUI>();
        logo.gameObject.AddComponent<CanvasGroup>();
        // Only the logo turns off the CRT-linked RGB offset; the menu's animator below keeps its
        // default.
        logo.gameObject.AddComponent<UIGameFeelAnimator>().animateRgbOffsetWithCrt = false;
        SFMenu menu = UI<SFMenu>("Main Menu", canvas.transform);
        menu.gameObject.AddComponent<CanvasGroup>();
        menu.gameObject.AddComponent<UIGameFeelAnimator>();
        // The menu starts hidden, and TitleScreen receives it through its mainMenu field.
        menu.gameObject.SetActive(false);
        Inspector.Set(title, "logo", logo.gameObject);
        Inspector.Set(title, "mainMenu", menu.gameObject);
    }

    static void BuildSelect()
    {
        GameObject canvas = CanvasRoot("Select Screen", 0);
        SelectScreen select = canvas.AddComponent<SelectScreen>();
        // Two slots a row, as the cursor moves (Up/Down step two slots).
        for (int i = 0; i < select.positions.Length; i++)
        {
            select.positions[i] = UI<Image>("Slot " + (i + 1), canvas.transform);
            // Column is i % 2 and row is i / 2 (integer division). For example, i = 0 gives (-100,
            // 300), i = 1 gives (100, 300), and i = 5 gives (100, -100).
            select.positions[i].rectTransform.anchoredPosition = new Vector2(-100f + 200f * (i % 2), 300f - 200f * (i / 2));
        }
        select.selector1 = UI<Image>("Selector P1", canvas.transform);
        select.selector2 = UI<Image>("Selector P2", canvas.transform);
        select.player1 = UI<Image>("Portrait P1", canvas.transform);
        select.player2 = UI<Image>("Portrait P2", canvas.transform);
        select.flag1 = UI<Image>("Flag P1", canvas.transform);
        select.flag2 = UI<Image>("Flag P2", canvas.transform);
        select.sdPlayer1 = UI<Image>("SD P1", canvas.transform);
        select.sdPlayer2 = UI<Image>("SD P2", canvas.transform);
        // The labels start empty.
        select.timer = Label("Timer", canvas.transform, "");
        select.player1Name = Label("Ace P1", canvas.transform, "");
        select.player2Name = Label("Ace P2", canvas.transform, "");
        select.player1Team = Label("Team P1", canvas.transform, "");
        select.player2Team = Label("Team P2", canvas.transform, "");
        select.selector1.sprite = Sprite("selectscreen/selector p1");
        select.selector2.sprite = Sprite("selectscreen/selector p2");
    }

    static void BuildStageSelect()
    {
        GameObject canvas = CanvasRoot("Stage Select", 0);
        StageSelect stageSelect = canvas.AddComponent<StageSelect>();
        // SKMain takes the picked button's name as the stadium to load.
        Button[] buttons = new Button[GameplayPrefabs.STADIUMS.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            string stadium = GameplayPrefabs.STADIUMS[i];
            Image image = UI<Image>(stadium, canvas.transform);
            image.sprite = Sprite("stages/" + stadium);
            buttons[i] = image.gameObject.AddComponent<Button>();
        }
        // Fixed indices 0 to 2 mean STADIUMS needs at least three entries, in the order neotokyo,
        // stadium, training field.
        stageSelect.neotokyo = buttons[0];
        stageSelect.stadium = buttons[1];
        stageSelect.trainingField = buttons[2];
    }

    static void BuildVs()
    {
        GameObject canvas = CanvasRoot("VS Screen", 0);
        VsScript vs = canvas.AddComponent<VsScript>();
        // UI<RectTransform> returns the RectTransform the object was created with, instead of
        // adding a second one.
        RectTransform panel = UI<RectTransform>("Panel", canvas.transform);
        Animation animation = panel.gameObject.AddComponent<Animation>();
        // Play looks clips up by these registered names, so they must match the names the VS
        // screen plays.
        animation.AddClip(Clip("vsScreenIn"), "vsScreenIn");
        animation.AddClip(Clip("vsScreenOut"), "vsScreenOut");
        vs.player1 = Card("P1", panel);
        vs.player2 = Card("P2", panel);
        vs.stageName = Label("Stage Name", panel, "");
    }

    /// <summary>
    /// Builds one side's card as three children of the panel, named by side, for example "Team P1",
    /// "Portrait P1" and "Flag P1".
    /// </summary>
    static VSPlayerData Card(string side, Transform panel)
    {
        return new VSPlayerData {
            name = Label("Team " + side, panel, ""),
            portait = UI<Image>("Portrait " + side, panel),
            flag = UI<Image>("Flag " + side, panel),
        };
    }

    // Half a second each way.
    static AnimationClip Clip(string name)
    {
        AnimationClip clip = new AnimationClip { name = name };
        // The empty path targets the animated object itself. Alpha rises linearly from 0 at 0 s to
        // 1 at 0.5 s, for example 0.5 at 0.25 s.
        clip.SetCurve("", typeof(CanvasGroup), "m_Alpha", AnimationCurve.Linear(0f, 0f, 0.5f, 1f));
        return clip;
    }

    static void BuildHowToPlay()
    {
        GameObject canvas = CanvasRoot("How To Play", 0);
        canvas.AddComponent<HowToPlay>();
        // HowToPlay finds each image by name; the stick's are numbered as a keypad, 5 is neutral.
        for (int i = 1; i <= 9; i++)
            UI<Image>("Arcade Stick - " + i, canvas.transform).sprite = Sprite("howtoplay/stick " + i);
        // There are two images per button, eight in all. Every button shares the same released and
        // pressed sprites.
        foreach (string button in new[] { "A", "B", "C", "D" })
        {
            UI<Image>("Arcade Button " + button + " - Released", canvas.transform).sprite = Sprite("howtoplay/button released");
            UI<Image>("Arcade Button " + button + " - Pressed", canvas.transform).sprite = Sprite("howtoplay/button pressed");
        }
    }

    /// <summary>
    /// A shorthand for Resources.Load&lt;Sprite&gt;; Unity returns null when nothing is at the
    /// path.
    /// </summary>
    static Sprite Sprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }
}
