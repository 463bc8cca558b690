using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One side of the match: its eleven players (0 = ace ... 10 = keeper), score and power, and which
/// of its controllers drives which player (inputsMap).
/// </summary>
public class Team
{
    public enum ID
    {
        T1,
        T2,
        none
    }

    public static List<SoccerPlayer> allPlayers;
    /// <summary>
    /// One cursor per controller slot, P1 and P3 on team 1, P2 and P4 on team 2. Rebuilt from the
    /// "Cursor" prefab when set to null.
    /// </summary>
    public static Cursor[] cursors;

    public ID teamID;
    public int index;
    public Vector3 forward;
    public Team opposite;
    public int score;
    public int scoreAdd;
    public int power;
    public TeamSO scriptableObject;
    public List<SoccerPlayer> players = new List<SoccerPlayer>();
    public Dictionary<PlayerController, SoccerPlayer> inputsMap = new Dictionary<PlayerController, SoccerPlayer>();

    private Game m_game;
    private List<SoccerPlayer> m_switchPriority;

    // A free player takes the controller only when this much better placed, so control does not
    // flicker between two players at the same distance.
    private const float SWITCH_MARGIN = 2f;
    // Seconds ahead the ball is looked for while it travels.
    private const float SWITCH_LOOKAHEAD = 0.5f;

    public Team(int teamIndex, Vector3 p_forward, Game game, ID id)
    {
        index = teamIndex;
        forward = p_forward;
        m_game = game;
        teamID = id;
        scriptableObject = SKMain.Instance.playableTeams[teamIndex];
        readSwitchListSetting();

        SoccerPlayer prefab = Resources.Load<SoccerPlayer>("3d/player/SoccerPlayer3D");
        int teamId = id == ID.T1 ? 1 : 2;
        for (int i = 0; i < 11; i++)
        {
            SoccerPlayer p = Object.Instantiate(prefab);
            p.name = "Team" + teamId + " Player" + i;
            p.team = this;
            p.m_teamId = teamId;
            p.m_playerIndex = i;
            p.m_isGoalKeeper = i == 10;
            players.Add(p);
            allPlayers.Add(p);
        }
    }

    // The debug switch list choice is kept in PlayerPrefs (SoccerDebug writes it).
    private static void readSwitchListSetting()
    {
        switch (PlayerPrefs.GetString("Debug Switch List", ""))
        {
            case "Off":             Game.s_switchListDisplay = Game.SwitchListDisplay.Off;   break;
            case "Team 1":          Game.s_switchListDisplay = Game.SwitchListDisplay.Team1; break;
            case "Team 2":          Game.s_switchListDisplay = Game.SwitchListDisplay.Team2; break;
            case "Team 1 + Team 2": Game.s_switchListDisplay = Game.SwitchListDisplay.Both;  break;
        }
    }

    public SoccerPlayer getKickoffPlayer()
    {
        return players[0];
    }

    public SoccerPlayer getHero()
    {
        return players[0];
    }

    public SoccerPlayer getGoalKeeper()
    {
        foreach (SoccerPlayer p in players)
        {
            if (p.m_isGoalKeeper) return p;
        }
        return null;
    }

    public SoccerPlayer getCornerKicker()
    {
        return getClosestPlayerFrom(m_game.getBallPosition(), getGoalKeeper());
    }

    public SoccerPlayer getClosestPlayerFrom(Vector3 position, SoccerPlayer exclude = null)
    {
        SoccerPlayer closest = null;
        float best = float.MaxValue;
        foreach (SoccerPlayer p in players)
        {
            if (p == exclude) continue;
            Vector3 d = p.m_position - position;
            d.y = 0f;
            if (d.sqrMagnitude < best)
            {
                best = d.sqrMagnitude;
                closest = p;
            }
        }
        return closest;
    }

    public SoccerPlayer getAssignedPlayer(PlayerController pc)
    {
        SoccerPlayer p;
        return inputsMap.TryGetValue(pc, out p) ? p : null;
    }

    /// <summary>The best placed player to take a controller over, other than exclude.</summary>
    public SoccerPlayer getSwitchReplacement(SoccerPlayer exclude)
    {
        foreach (SoccerPlayer p in getSwitchPriority())
        {
            if (p != exclude) return p;
        }
        return null;
    }

    public Vector3 getOwnGoalPosition()
    {
        return m_game.getOwnGoalPosition(teamID == ID.T1 ? 1 : 2);
    }

    public void InvalidateSwitchPriorityCache()
    {
        m_switchPriority = null;
    }

    /// <summary>
    /// This team's players, best placed first: nearest the ball (where it will be shortly while it
    /// travels), goal side of it when the other team has it; the fallen and the keeper last.
    /// </summary>
    private List<SoccerPlayer> getSwitchPriority()
    {
        if (m_switchPriority != null) return m_switchPriority;
        m_switchPriority = new List<SoccerPlayer>(players);
        Vector3 ball = m_game.getBallPosition(SWITCH_LOOKAHEAD);
        ball.y = 0f;
        Dictionary<SoccerPlayer, float> scores = new Dictionary<SoccerPlayer, float>();
        foreach (SoccerPlayer p in players) scores[p] = switchScore(p, ball);
        // Equal scores keep player order, so the list is the same on every run.
        m_switchPriority.Sort((a, b) => scores[a] != scores[b] ? scores[a].CompareTo(scores[b])
                                                               : a.m_playerIndex.CompareTo(b.m_playerIndex));
        return m_switchPriority;
    }

    private float switchScore(SoccerPlayer p, Vector3 ball)
    {
        Vector3 d = p.m_position - ball;
        d.y = 0f;
        float score = d.magnitude;
        SoccerPlayer owner = m_game.getBallOwner();
        if (owner != null && owner.team != this && Vector3.Dot(getOwnGoalPosition() - ball, d) > 0f)
            score -= SWITCH_MARGIN;
        switch (p.m_state)
        {
            case SoccerPlayer.PlayerState.FALL_BACKWARD:
            case SoccerPlayer.PlayerState.FALL_FORWARD:
            case SoccerPlayer.PlayerState.STANDUP_BACK:
            case SoccerPlayer.PlayerState.STANDUP_STOMACH:
            case SoccerPlayer.PlayerState.WOBBLE:
            case SoccerPlayer.PlayerState.WOBBLE_STOMACH:
            case SoccerPlayer.PlayerState.WOBBLE_WAIST:
            case SoccerPlayer.PlayerState.EJECTED:
                score += 100f;
                break;
        }
        if (p.m_isGoalKeeper) score += 1000f;
        return score;
    }

    /// <summary>
    /// Gives each of the team's active controllers a player; controllers that left the team or were
    /// turned off are dropped, and the others keep their player.
    /// </summary>
    public void reassignAllControllers()
    {
        List<PlayerController> pcs = SFInput.getPlayerControlsForTeam(teamID);
        foreach (PlayerController pc in new List<PlayerController>(inputsMap.Keys))
        {
            if (!pcs.Contains(pc) || pc.driver == PlayerController.Driver.None) inputsMap.Remove(pc);
        }
        InvalidateSwitchPriorityCache();
        foreach (PlayerController pc in pcs)
        {
            if (pc.driver == PlayerController.Driver.None || inputsMap.ContainsKey(pc)) continue;
            // Every team controller gets its AI here, so save states always find it.
            if (pc.team != this || pc.ai == null) pc.ai = new CPUAI(this, pc);
            pc.team = this;
            inputsMap[pc] = getFreePlayer(null);
        }
    }

    // The best placed player no controller of this team holds, other than exclude.
    private SoccerPlayer getFreePlayer(SoccerPlayer exclude)
    {
        foreach (SoccerPlayer p in getSwitchPriority())
        {
            if (p != exclude && !inputsMap.ContainsValue(p)) return p;
        }
        return null;
    }

    /// <summary>
    /// Our ball carrier always has a controller. Otherwise each controller switches to the best
    /// placed free player, unless its player is taking a set piece or holds the ball as keeper.
    /// </summary>
    public void Update()
    {
        InvalidateSwitchPriorityCache();
        SoccerPlayer owner = m_game.getBallOwner();
        if (owner != null && owner.team == this)
        {
            if (!owner.hasController()) owner.assignController();
            return;
        }

        Vector3 ball = m_game.getBallPosition(SWITCH_LOOKAHEAD);
        ball.y = 0f;
        foreach (PlayerController pc in new List<PlayerController>(inputsMap.Keys))
        {
            SoccerPlayer current = inputsMap[pc];
            if (current != null)
            {
                switch (current.m_state)
                {
                    case SoccerPlayer.PlayerState.THROWIN_IDLE:
                    case SoccerPlayer.PlayerState.CORNERKICK_IDLE:
                    case SoccerPlayer.PlayerState.GOALKICK_IDLE:
                    case SoccerPlayer.PlayerState.GK_IDLE_BALL:
                    case SoccerPlayer.PlayerState.GK_CLEAR_HAND:
                    case SoccerPlayer.PlayerState.GK_CLEAR_FOOT:
                        continue;
                }
            }
            SoccerPlayer candidate = getFreePlayer(current);
            if (candidate == null) continue;
            if (current == null || switchScore(candidate, ball) + SWITCH_MARGIN < switchScore(current, ball))
                inputsMap[pc] = candidate;
        }
    }

    /// <summary>
    /// Places a cursor over each controlled player (Team.hideCursors has hidden them all this
    /// frame), and the switch list ranks when the debug display shows this team.
    /// </summary>
    public void LateUpdate()
    {
        if (cursors == null) cursors = buildCursors();
        int slot = teamID == ID.T1 ? 0 : 1;
        foreach (KeyValuePair<PlayerController, SoccerPlayer> kv in inputsMap)
        {
            SoccerPlayer p = kv.Value;
            if (slot < cursors.Length && cursors[slot] != null && p != null)
            {
                Cursor cursor = cursors[slot];
                cursor.gameObject.SetActive(true);
                cursor.transform.position = p.transform.position + m_game.CURSOR_SHIFT;
                cursor.setPlayerController(kv.Key);
                cursor.setText(kv.Key.driver == PlayerController.Driver.CPU ? "CPU" : (slot + 1) + "P");
                Vector3 toGoal = opposite.getOwnGoalPosition() - p.m_position;
                toGoal.y = 0f;
                cursor.setShootIcon(p.hasBall() && toGoal.magnitude < Game.AUTO_SHOOT_RANGE);
                cursor.SetAttackDirection(forward.x > 0f);
                cursor.setArrowFlip(forward.x > 0f);
            }
            slot += 2;
        }

        Game.SwitchListDisplay show = Game.s_switchListDisplay;
        if (show == Game.SwitchListDisplay.Both
            || (show == Game.SwitchListDisplay.Team1 && teamID == ID.T1)
            || (show == Game.SwitchListDisplay.Team2 && teamID == ID.T2))
        {
            List<SoccerPlayer> list = getSwitchPriority();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].debugCanvas == null || list[i].debugText == null) continue;
                list[i].debugCanvas.gameObject.SetActive(true);
                list[i].debugText.text = (i + 1).ToString();
            }
        }
    }

    private static Cursor[] buildCursors()
    {
        Cursor prefab = Assets.Get<Cursor>("Cursor");
        Cursor[] made = new Cursor[4];
        for (int i = 0; i < made.Length && prefab != null; i++)
        {
            made[i] = Object.Instantiate(prefab);
            made[i].setColor((Cursor.Color)i);
            made[i].gameObject.SetActive(false);
        }
        return made;
    }

    public static void hideCursors()
    {
        if (cursors == null) return;
        foreach (Cursor cursor in cursors)
        {
            if (cursor != null) cursor.gameObject.SetActive(false);
        }
    }
}
