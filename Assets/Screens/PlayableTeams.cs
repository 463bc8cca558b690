/*
 * Builds the eight TeamSO instances the first time All is read, one per entry in NAMES. Each is
 * filled from Resources under "teams/<name>/" and given a colour, an element and home and away
 * palettes. Later reads return the same cached array.
 */
using UnityEngine;

/// <summary>
/// The playable teams (SKMain.playableTeams), one per team select slot: placeholder names and
/// colours, blank art, two palettes each (home, and away for a mirror match).
/// </summary>
static class PlayableTeams
{
    static readonly string[] NAMES = { "Red", "Blue", "Green", "Yellow", "Orange", "Purple", "White", "Black" };
    static readonly Color[] COLORS = {
        Color.red, Color.blue, Color.green, Color.yellow,
        new Color(1f, 0.5f, 0f), new Color(0.5f, 0f, 0.5f), Color.white, Color.black,
    };

    static TeamSO[] s_teams;

    public static TeamSO[] All => s_teams ??= Build();

    static TeamSO[] Build()
    {
        ElementFXSO[] elements = { ElementData.Fire, ElementData.Ice, ElementData.Bolt, ElementData.Evil };
        TeamSO[] teams = new TeamSO[NAMES.Length];
        for (int i = 0; i < teams.Length; i++)
        {
            string n = NAMES[i];
            TeamSO team = ScriptableObject.CreateInstance<TeamSO>();
            team.name = n;
            // The display name is upper-cased: "Red" gives teamName "RED" and aceName "Red Ace".
            team.teamName = n.ToUpper();
            team.aceName = n + " Ace";
            team.flag = Resources.Load<Sprite>("teams/" + n + "/flag");
            team.heroPortrait = Resources.Load<Sprite>("teams/" + n + "/portrait");
            team.heroCharSelect = Resources.Load<Sprite>("teams/" + n + "/charselect");
            team.heroHUD = Resources.Load<Sprite>("teams/" + n + "/hud");
            team.heroSD = Resources.Load<Sprite>("teams/" + n + "/sd");
            team.ingameFlagTexture = Resources.Load<Texture2D>("teams/" + n + "/flag");
            // Elements cycle every four teams: Red Fire, Blue Ice, Green Bolt, Yellow Evil, then
            // Orange Fire again through to Black Evil.
            team.elementSO = elements[i % elements.Length];
            team.palettes = new Material[] {
                Resources.Load<Material>("teams/" + n + "/palette home"),
                Resources.Load<Material>("teams/" + n + "/palette away"),
            };
            // COLORS is indexed like NAMES, so the two arrays must keep the same length and order.
            team.outfitColor = COLORS[i];
            teams[i] = team;
        }
        return teams;
    }
}
