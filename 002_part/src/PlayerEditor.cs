/*
 * Runs the player customization scene. It spawns a SoccerPlayer preview, lets the user pick a team
 * and one of 11 squad slots through two dropdowns, and hands the choice to a PlayerSkinning
 * instance that reloads settings under a per-slot file name. Start seeds the team and slot from
 * the game's last ball owner when there is one. Update reapplies team colours every frame, starts
 * the editor clip once, and applies and saves skinning whenever its UI reports a change. quit
 * tears the preview down and raises the static finished flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using TMPro;

public class PlayerEditor : MonoBehaviour
{
    string currentAnim;

    // --- EDITOR CONFIGURATION ---
    public string ANIMATION_NAME = "editor";    // Clip played on the preview player

    // --- SCENE REFERENCES ---
    public SoccerPlayer player;
    TMP_Dropdown teamDropdown;
    TMP_Dropdown playerDropdown;

    public TeamSO teamScriptableObject;
    public Canvas canvas;
    public Camera PECamera;
    public PlayerSkinning playerSkinning;
    public Vector3 delta;

    public int currentTeamIndex;
    public int currentPlayerIdx;

    public static PlayerEditor Instance { get; private set; }
    public static bool finished = false;

    void Awake()
    {
        // Only the first instance is kept; a duplicate destroys its own component, not its
        // GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    bool animPlayed = false;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        SoccerPlayer fakePlayer = null;
        if (Game.Instance != null && Game.Instance.m_lastOwner != null)
        {
            fakePlayer = Game.Instance.m_lastOwner;
            currentPlayerIdx = fakePlayer.m_playerIndex;
            currentTeamIndex = fakePlayer.team.index;
        }

        // Making this scene active means the objects instantiated below are created in it.
        SceneManager.SetActiveScene(UnityEngine.SceneManagement.SceneManager.GetSceneByName("PlayerEditor"));

        // 1. Instantiate player

        player = Instantiate(Resources.Load<SoccerPlayer>("3d/player/SoccerPlayer3D"), new Vector3(0f, 100f, 0f), Quaternion.identity);
        player.skipStateUpdate = true;

        // 2. Create UI
        var pos = new Vector2(2, -2);
        teamDropdown = Instantiate(Resources.Load<TMP_Dropdown>("Prefabs/UI/DropDown"));
        List<String> data = new List<string>();
        foreach (var el in SKMain.Instance.playableTeams)
        {
            data.Add(el.teamName);
        }
        teamDropdown.AddOptions(data);
        teamDropdown.transform.SetParent(canvas.transform);
        teamDropdown.gameObject.SetActive(true);
        teamDropdown.GetComponent<RectTransform>().anchoredPosition = pos;
        // The value is set before the listener is added, so the initial selection does not trigger
        // OnTeamChanged.
        teamDropdown.value = currentTeamIndex;

        teamDropdown.onValueChanged.AddListener(OnTeamChanged);

        pos.y -= 20;

        playerDropdown = Instantiate(Resources.Load<TMP_Dropdown>("Prefabs/UI/DropDown"));
        List<String> data2 = new List<string>();
        // Slots run from 0 to 10; slot 0 is labelled ACE and slot 10 GK.
        for (int i = 0; i < 11; i++)
        {
            var value = "Player " + i.ToString() + " ";
            if (i == 0)
                value += " - ACE";
            if (i == 10)
                value += " - GK";
            data2.Add(value);
        }
        playerDropdown.AddOptions(data2);
        playerDropdown.transform.SetParent(canvas.transform);
        playerDropdown.gameObject.SetActive(true);
        playerDropdown.GetComponent<RectTransform>().anchoredPosition = pos;
        playerDropdown.value = currentPlayerIdx;

        playerDropdown.onValueChanged.AddListener(onPlayerChanged);

        pos.y += -60;
        pos.x=0;

        playerSkinning = new PlayerSkinning(player);
        playerSkinning.setFileSuffix(getFileName());

        playerSkinning.generateUI(canvas, pos);
        playerSkinning.switchAndReload(getFileName());

        // 3. Position camera
        PECamera.transform.position = player.transform.position + delta;
        // Turns the preview to face the camera, which sits at the player's position plus delta.
        player.transform.LookAt(PECamera.transform.position);

        if (fakePlayer != null)
            teamScriptableObject = fakePlayer.team.scriptableObject;
    }

    public string getFileName()
    {
        // For example, team 2 and slot 10 give "t2_p10"; both dropdown handlers reload skinning
        // under this name.
        return "t"+currentTeamIndex.ToString() + "_p" + currentPlayerIdx.ToString();
    }

    public void OnTeamChanged(int teamIdx)
    {
        Debug.Log("team selected: " + teamIdx + " -> " + SKMain.Instance.playableTeams[teamIdx]);
        currentTeamIndex = teamIdx;
        teamScriptableObject = SKMain.Instance.playableTeams[currentTeamIndex];
        Debug.Log(teamScriptableObject);
        playerSkinning.switchAndReload(getFileName());
    }

    public void onPlayerChanged(int playerIdx)
    {
        Debug.Log("player selected:" + playerIdx);
        currentPlayerIdx = playerIdx;
        // Re-reads the team asset from the current team index, replacing any asset copied from the
        // last owner in Start.
        teamScriptableObject = SKMain.Instance.playableTeams[currentTeamIndex];
        playerSkinning.switchAndReload(getFileName());
    }

    public void quit()
    {
        Destroy(player.gameObject);
        player = null;

        finished = true;
        // Clearing Instance lets a later PlayerEditor register in Awake, and Update stops working
        // once player is null.
        Instance = null;
    }


    // Update is called once per frame
    void Update()
    {
        if (player == null) return;

        player.applyColorsFromTeamSO(teamScriptableObject,false);

        // Runs on the first frame and again whenever ANIMATION_NAME is changed.
        if(!animPlayed || currentAnim != ANIMATION_NAME)
        {
            player.setAnim(ANIMATION_NAME, false, 1f);
            currentAnim = ANIMATION_NAME;
            animPlayed = true;
        }

        
        if (playerSkinning!=null&&playerSkinning.UIWasTouched())
        {
            playerSkinning.applyToPlayer();

            playerSkinning.save();
            // Flags are cleared after saving, so one UI change produces one save.
            playerSkinning.ResetUIFlags();
        }
    }

}
