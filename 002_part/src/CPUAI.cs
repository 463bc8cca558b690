using UnityEngine;

/// <summary>
/// Plays a CPU controller: every tick it sets the controller's inputs and moveDirection for the
/// player its team gave it, with the stick and buttons a human would use. Its whole memory is the
/// public fields, which save states keep (CpuAISnapshot), so a loaded state plays on the same way.
/// </summary>
public class CPUAI
{
    public Vector3 m_target;            // where the controlled player runs while off the ball
    public float nextTargetUpdate;      // seconds until m_target and the pass choice are renewed
    public bool shouldPassTheBall;      // under pressure: pass (true) or keep dribbling
    public float harassmentTimer;       // seconds spent on the heels of the opposing carrier
    public float harrassmentLimit;      // a tackle is tried after that long
    public float counterCloseToEnemy;   // seconds an opponent has been close to our carrier

    /// <summary>
    /// Set by SKMain for the tick that plays the frame a pause took from the menu: the AI stepped in
    /// that frame already, so it steps by no time, as on the tick a Start resume plays (paused).
    /// </summary>
    public static bool s_holdStep;

    private Team m_team;
    private PlayerController m_pc;

    private const float CLOSE_DISTANCE = 4f;        // an opponent this near puts the carrier under pressure
    private const float PRESSURE_TIME = 0.4f;       // seconds under pressure before a pass
    private const float HARASS_DISTANCE = 2.5f;     // near enough to the carrier to try a tackle
    private const float SET_PIECE_DELAY = 1f;       // seconds before a CPU kicker takes a set piece
    private const float SHOT_RANGE = 18f;           // the CPU shoots from this near the goal, with a clear lane
    private const float CLOSE_SHOT = 12f;           // nearer the goal than this the CPU shoots even into a crowd
    private const float LANE_WIDTH = 1.5f;          // an opponent this near the shot's line blocks it

    public CPUAI(Team team, PlayerController pc)
    {
        m_team = team;
        m_pc = pc;
        harrassmentLimit = 1f;
    }

    public void update()
    {
        m_pc.inputs = 0;
        m_pc.inputsHeld = 0;
        m_pc.moveDirection = Vector3.zero;

        Game game = Game.Instance;
        SoccerPlayer me = m_team.getAssignedPlayer(m_pc);
        if (game == null || me == null) return;

        float dt = s_holdStep ? 0f : Game.DT;
        nextTargetUpdate -= dt;
        bool renew = nextTargetUpdate <= 0f;
        if (renew)
        {
            // The reaction delay and the pass choice come from the match's seeded random source.
            nextTargetUpdate = DeterministicRandom.Range(0.2f, 0.5f);
            shouldPassTheBall = DeterministicRandom.Range(0, 100) < 60;
        }

        Vector3 goal = m_team.opposite.getOwnGoalPosition();

        switch (me.m_state)
        {
            case SoccerPlayer.PlayerState.THROWIN_IDLE:
            case SoccerPlayer.PlayerState.CORNERKICK_IDLE:
            case SoccerPlayer.PlayerState.GOALKICK_IDLE:
            case SoccerPlayer.PlayerState.GK_IDLE_BALL:
                // Aim upfield toward the middle of the pitch, then take the kick after a moment.
                m_pc.moveDirection = flat(new Vector3(goal.x, 0f, 0f) - me.m_position).normalized;
                if (me.m_stateTimer > SET_PIECE_DELAY) press(PlayerController.Mask.A);
                return;
        }

        SoccerPlayer owner = game.getBallOwner();
        if (owner == me)
        {
            playWithBall(me, goal, dt);
            return;
        }
        counterCloseToEnemy = 0f;

        bool opponentHasBall = owner != null && owner.team != m_team;
        if (renew)
        {
            if (opponentHasBall)
            {
                // Goal side of the carrier.
                m_target = owner.m_position + flat(m_team.getOwnGoalPosition() - owner.m_position).normalized * 1.5f;
            }
            else if (owner == null)
            {
                // Run to where the loose ball will be.
                float lead = Mathf.Clamp(flat(game.getBallPosition() - me.m_position).magnitude / game.PLAYER_SPEED, 0f, 1.5f);
                m_target = game.getBallPosition(lead);
            }
            else
            {
                m_target = me.m_position;
            }
            m_target.y = 0f;
        }

        Vector3 toTarget = flat(m_target - me.m_position);
        if (toTarget.magnitude > 0.5f) m_pc.moveDirection = toTarget.normalized;

        if (opponentHasBall && flat(owner.m_position - me.m_position).magnitude < HARASS_DISTANCE)
        {
            m_pc.moveDirection = flat(owner.m_position - me.m_position).normalized;
            harassmentTimer += dt;
            if (harassmentTimer > harrassmentLimit)
            {
                press(PlayerController.Mask.A);     // tackle
                harassmentTimer = 0f;
                harrassmentLimit = DeterministicRandom.Range(0.5f, 1.5f);
            }
        }
        else
        {
            harassmentTimer = 0f;
        }
    }

    private void playWithBall(SoccerPlayer me, Vector3 goal, float dt)
    {
        harassmentTimer = 0f;
        Vector3 toGoal = flat(goal - me.m_position);
        Vector3 dir = toGoal.normalized;

        SoccerPlayer enemy = m_team.opposite.getClosestPlayerFrom(me.m_position);
        float enemyDistance = enemy != null ? flat(enemy.m_position - me.m_position).magnitude : float.MaxValue;
        if (enemyDistance < CLOSE_DISTANCE)
        {
            // Veer away from the nearest opponent while keeping on toward the goal.
            counterCloseToEnemy += dt;
            dir = (dir + flat(me.m_position - enemy.m_position).normalized * 0.7f).normalized;
        }
        else
        {
            // Pressure fades rather than vanishing, so slipping in and out of reach still adds up.
            counterCloseToEnemy = Mathf.Max(0f, counterCloseToEnemy - dt);
        }
        m_pc.moveDirection = dir;

        // The post away from the keeper.
        SoccerPlayer keeper = m_team.opposite.getGoalKeeper();
        float side = keeper != null && keeper.m_position.z > goal.z ? -1f : 1f;
        Vector3 post = goal + new Vector3(0f, 0f, side * Game.Instance.GOAL_WIDTH * 0.4f);
        // Facing the goal (a shot goes at the goal faced); from range the shot needs a clear lane, close in it goes anyway.
        if (toGoal.magnitude < SHOT_RANGE && Vector3.Dot(me.forward, toGoal) > 0f
            && (toGoal.magnitude < CLOSE_SHOT || laneIsClear(me.m_position, post)))
        {
            // The stick's z moves the shot's aim across the goal mouth, a little toward that post.
            m_pc.moveDirection = new Vector3(m_team.forward.x, 0f, side * 0.3f).normalized;
            press(PlayerController.Mask.C);
        }
        else if (counterCloseToEnemy > PRESSURE_TIME && shouldPassTheBall)
        {
            // The stick picks the receiver: the teammate with most room.
            SoccerPlayer mate = openTeammate(me);
            if (mate != null) m_pc.moveDirection = flat(mate.m_position - me.m_position).normalized;
            press(PlayerController.Mask.A);
            counterCloseToEnemy = 0f;
        }
    }

    /// <summary>
    /// The teammate upfield, 5 to 25 m away, whose nearest opponent is farthest.
    /// </summary>
    private SoccerPlayer openTeammate(SoccerPlayer me)
    {
        SoccerPlayer best = null;
        float bestRoom = float.MinValue;
        foreach (SoccerPlayer p in m_team.players)
        {
            Vector3 to = flat(p.m_position - me.m_position);
            if (p == me || Vector3.Dot(to, m_team.forward) < 0f || to.magnitude < 5f || to.magnitude > 25f) continue;
            SoccerPlayer marker = m_team.opposite.getClosestPlayerFrom(p.m_position);
            float room = flat(marker.m_position - p.m_position).magnitude;
            if (room > bestRoom) { bestRoom = room; best = p; }
        }
        return best;
    }

    /// <summary>
    /// True when no outfield opponent stands within LANE_WIDTH of the line from a to b.
    /// </summary>
    private bool laneIsClear(Vector3 a, Vector3 b)
    {
        Vector3 ab = flat(b - a);
        foreach (SoccerPlayer p in m_team.opposite.players)
        {
            if (p.m_isGoalKeeper) continue;
            Vector3 ap = flat(p.m_position - a);
            float t = Mathf.Clamp01(Vector3.Dot(ap, ab) / ab.sqrMagnitude);
            if ((ap - ab * t).magnitude < LANE_WIDTH) return false;
        }
        return true;
    }

    private void press(PlayerController.Mask mask)
    {
        m_pc.inputs |= (int)mask;
        m_pc.inputsHeld |= (int)mask;
    }

    private static Vector3 flat(Vector3 v)
    {
        v.y = 0f;
        return v;
    }
}
