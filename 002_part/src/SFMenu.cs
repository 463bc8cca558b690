using UnityEngine;

/// <summary>
/// The game's menu pages: the title's main menu with the modes the game has, and the options page;
/// as the match's pause menu (Game.ingamePauseMenu), the pause page and the pages it opens.
/// </summary>
public class SFMenu : DynamicMenu
{
    public override void setupMenuPages()
    {
        base.setupMenuPages();
        currentPageIndex = 0;

        if (Game.Instance != null && Game.Instance.ingamePauseMenu == this)
        {
            setupPausePages();
            return;
        }

        MenuPage main = addPage("Main");
        main.add(new MenuItemBase("1P VS CPU", () => SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, false)));
        main.add(new MenuItemBase("1P VS 2P", () => SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_2P, SKMain.MatchMode.PvP, false)));
        main.add(new MenuItemBase("PRACTICE", () => SKMain.Instance.startMode(SKMain.GameType.PRACTICE_MODE, SKMain.MatchMode.PvCPU, false)));
        main.add(new MenuItemBase("CUP", () => SKMain.Instance.startMode(SKMain.GameType.ARCADE_1P_VS_CPU, SKMain.MatchMode.PvCPU, true)));
        main.add(new MenuItemBase("HOW TO PLAY", () => SKMain.Instance.requestedState = SKMain.State.HowToPlay));
        main.add(new MenuItemBase("OPTIONS", () => openPage("Options")));

        addOptionsPage();
    }

    // Start and B also resume (Game, DynamicMenu); F1 opens the "Load State" page directly.
    void setupPausePages()
    {
        MenuPage pause = addPage("Pause");
        pause.add(new MenuItemBase("RESUME", () => Game.Instance.resumeFromPause()));
        pause.add(new MenuItemBase("OPTIONS", () => openPage("Options")));
        pause.add(new MenuItemBase("LOAD STATE", () => openPage("Load State")));
        pause.add(new MenuItemBase("DEBUG", () => openPage("DEBUG")));
        pause.add(new MenuItemBase("QUIT", () => { Game.Instance.resumeFromPause(); SKMain.Instance.requestedState = SKMain.State.TitleScreen; }));

        addOptionsPage();
        addLoadStatePage();
        addDebugPage();
    }

    // The saved states, to load when play resumes.
    void addLoadStatePage()
    {
        MenuPage page = addPage("Load State");
        page.container.AddComponent<SaveStateList>().page = page;
    }

    // Lists the saves, newest first, each time the Load State page shows; one entered is loaded as play resumes (Game, INGAME).
    class SaveStateList : MonoBehaviour
    {
        public MenuPage page;

        void OnEnable()
        {
            foreach (MenuItemBase e in page.elements) Destroy(e.text.gameObject);
            page.elements.Clear();
            page.selectedIndex = 0;
            foreach (SaveInfo info in SaveStateManager.ListAll())
            {
                string slot = System.IO.Path.GetFileNameWithoutExtension(info.filePath);
                page.add(new MenuItemBase(info.GetDisplayLabel(), () =>
                {
                    PlayerPrefs.SetString("SaveState_PendingLoad", slot);
                    Game.Instance.initState(Game.GameState.INGAME);
                }));
            }
        }
    }

    // The debug commands and settings.
    void addDebugPage()
    {
        MenuPage debug = addPage("DEBUG");
        string[] stadiums = new string[Game.STADIUM_NAMES.Length + 1];
        stadiums[0] = "Off";
        Game.STADIUM_NAMES.CopyTo(stadiums, 1);
        debug.add(new MenuItemSelect("Stadium", stadiums, "Off", v => Game.Instance.applyStadiumOverride(v)));
        // In the order of Game.SwitchListDisplay.
        string[] switchList = { "Off", "Team 1", "Team 2", "Team 1 + Team 2" };
        debug.add(new MenuItemSelect("Debug Switch List", switchList, "Off", v => Game.s_switchListDisplay = (Game.SwitchListDisplay)System.Array.IndexOf(switchList, v)));
        // A on an entry executes it at once on the resumed game, or selects it for SoccerDebug.Run
        // at each straight-to-game kickoff.
        MenuItemSelect action = new MenuItemSelect("Entries", new[] { "Execute", "Select" }, "Execute", null);
        debug.add(action);
        foreach (string name in SoccerDebug.all.Keys)
        {
            string entry = name;
            debug.add(new MenuItemBase(entry, () =>
            {
                if (action.index == 1) { SoccerDebug.Select(entry); return; }
                Game.Instance.resumeFromPause();
                SoccerDebug.Execute(entry);
            }));
        }
    }

    // Each time it shows, the menu opens on its first page.
    void OnEnable()
    {
        if (pages.Count == 0) return;
        history.Clear();
        switchActivePageTo(pages[0].name);
    }

    // The PlayerPrefs settings DisplaySettings.Apply and SFSound read.
    void addOptionsPage()
    {
        string[] volumes = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };
        MenuPage options = addPage("Options");
        options.add(new MenuItemSelect("Resolution", DisplaySettings.GetResolutionOptions(), DisplaySettings.GetCurrentResolution(), v => DisplaySettings.Apply()));
        options.add(new MenuItemSelect("Window Mode", new[] { "Fullscreen", "Windowed" }, DisplaySettings.GetCurrentWindowMode(), v => DisplaySettings.Apply()));
        options.add(new MenuItemSelect("VSync", new[] { "On", "Off" }, "On", v => DisplaySettings.Apply()));
        options.add(new MenuItemSelect("SFX Volume", volumes, "10", v => SFSound.setSFXVolume(int.Parse(v) / 10.0f)));
        options.add(new MenuItemSelect("BGM Volume", volumes, "10", v => SFSound.setBGMVolume(int.Parse(v) / 10.0f)));
    }

    MenuPage addPage(string name)
    {
        MenuPage page = new MenuPage(this, name);
        // Only the first page shows until switchActivePageTo.
        page.container.SetActive(pages.Count == 0);
        pages.Add(page);
        return page;
    }

    void openPage(string name)
    {
        history.Push(pages[currentPageIndex].name);
        switchActivePageTo(name);
    }
}
