using UnityEngine;

/// <summary>
/// Handles ball-outside-the-playfield states.
/// Encapsulates per-event ball placement and player forcing.
/// </summary>
public class DeadBall
{
    public enum BoundaryEvent
    {
        None,
        Goal,
        GoalKick,
        ThrowIn
    }

    internal Team throwinTeam;
    internal SoccerPlayer throwinPlayer;
    internal SoccerPlayer throwinPartner;
    internal SoccerPlayer kicker;
    internal bool ballReplaced;
    internal Vector3 cornerKickPosition;
    public DeadBall.BoundaryEvent lastEvent = DeadBall.BoundaryEvent.None;

    private const float BALL_RADIUS = 0.125f;

    // ---- Detection & trigger matrix ----

    /// <summary>
    /// Checks if the ball crossed OUT, stopped, or scored.
    /// </summary>
    public void Detect()
    {
        lastEvent = DeadBall.BoundaryEvent.None;

        var game = Game.Instance;

        // Trajectory-deterministic detection: while a trajectory plays back, the sim
        // events are authoritative and position crossings are not checked.
        var tp = game.m_trajectoryPredictor;
        // Events are read one frame behind playback, so frame 0 is skipped and the index never
        // runs past the event array.
        if (tp != null && tp.isPlayingTrajectory && tp.playbackFrame > 0)
        {
            int evIdx = tp.playbackFrame - 1;
            if (evIdx < tp.ballEvents.Length)
            {
                var ev = tp.ballEvents[evIdx];
                if (ev != DeterministicBallSim.BallEvent.None)
                {
                    // A positive side maps to team "2", anything else to "1"; the event name
                    // suffix is what InitGoalKick reads.
                    string team = tp.ballEventSides[evIdx] > 0 ? "2" : "1";
                    switch (ev)
                    {
                        case DeterministicBallSim.BallEvent.Goal:
                            lastEvent = DeadBall.BoundaryEvent.Goal;
                            game.m_ballEventName = "Goal" + team;
                            break;
                        case DeterministicBallSim.BallEvent.GoalKick:
                            lastEvent = DeadBall.BoundaryEvent.GoalKick;
                            game.m_ballEventName = "GoalKick" + team;
                            break;
                        case DeterministicBallSim.BallEvent.ThrowIn:
                            lastEvent = DeadBall.BoundaryEvent.ThrowIn;
                            break;
                    }
                    game.m_ballEventPosition = game.getBallPosition();
                }
            }
            // Returning here means a trajectory in playback never also runs the position check,
            // even when its event is None.
            return;
        }

        DetectFromPositions(game);
    }

    private void DetectFromPositions(Game game)
    {
        var pos = game.getBallPosition();
        var lastPos = game.m_lastBallPosition;

        // PITCH_SIZE.x is the length along world X and .y is the width along world Z.
        float halfLength = Game.PITCH_SIZE.x / 2f;
        float halfWidth = Game.PITCH_SIZE.y / 2f;
        float halfGoal = game.GOAL_WIDTH / 2f;
        float goalHeight = game.GOAL_HEIGHT;

        // t parameter for earliest boundary crossing (0 = at lastPos, 1 = at pos)
        float tSideline = float.MaxValue; // position.z crosses ±(halfWidth - BALL_RADIUS)
        float tEndline = float.MaxValue; // position.x crosses ±(halfLength - BALL_RADIUS)
        int endlineSide = 0; // +1 = team2 endline (right), -1 = team1 endline (left)

        // Check sideline (Z axis) — crossing requires movement in Z
        {
            float dz = pos.z - lastPos.z;
            if (Mathf.Abs(dz) > 0.001f)
            {
                // Only the line in the direction of travel is tested; t outside 0..1 means the
                // line was not crossed this step.
                float zLine = dz > 0 ? (halfWidth - BALL_RADIUS) : -(halfWidth - BALL_RADIUS);
                float t = (zLine - lastPos.z) / dz;
                if (t >= 0f && t <= 1f) tSideline = t;
            }
            else if (pos.z + BALL_RADIUS > halfWidth || pos.z - BALL_RADIUS < -halfWidth)
            {
                // Stopped beyond (or within the inset area) the sideline — throw-in
                tSideline = 0f;
            }
        }

        // Check endline (X axis) — crossing requires movement in X
        {
            float xLine = halfLength - BALL_RADIUS;

            float dx = pos.x - lastPos.x;
            if (Mathf.Abs(dx) > 0.001f)
            {
                // The endline crossing is only computed once the ball edge is already past the
                // line, so a step that stops short never sets t.
                if (pos.x + BALL_RADIUS > halfLength)
                {
                    float t = (xLine - lastPos.x) / dx;
                    if (t >= 0f && t <= 1f)
                    {
                        tEndline = t;
                        endlineSide = 1;
                    }
                }
                else if (pos.x - BALL_RADIUS < -halfLength)
                {
                    float t = (-xLine - lastPos.x) / dx;
                    if (t >= 0f && t <= 1f)
                    {
                        tEndline = t;
                        endlineSide = -1;
                    }
                }
            }
            else if (pos.x + BALL_RADIUS > halfLength)
            {
                tEndline = 0f;
                endlineSide = 1;
            }
            else if (pos.x - BALL_RADIUS < -halfLength)
            {
                tEndline = 0f;
                endlineSide = -1;
            }
        }

        // Neither side crossed
        if (tSideline == float.MaxValue && tEndline == float.MaxValue) return;

        // Endline wins ties: a step that crosses both lines at once is judged at the endline.
        if (tEndline <= tSideline && endlineSide != 0)
        {
            // Interpolated Z and height at the endline crossing
            float crossingZ = lastPos.z + tEndline * (pos.z - lastPos.z);
            float crossingY = lastPos.y + tEndline * (pos.y - lastPos.y);
            // Goal needs the interpolated crossing point inside the posts and below the bar;
            // anything else on the endline is a goal kick.
            bool isGoal = crossingZ > -halfGoal && crossingZ < halfGoal && crossingY < goalHeight;

            string side = endlineSide > 0 ? "2" : "1";
            if (isGoal)
            {
                lastEvent = DeadBall.BoundaryEvent.Goal;
                game.m_ballEventName = "Goal" + side;
            }
            else
            {
                lastEvent = DeadBall.BoundaryEvent.GoalKick;
                game.m_ballEventName = "GoalKick" + side;
            }
        }
        else
            lastEvent = DeadBall.BoundaryEvent.ThrowIn;

        // The current position is stored, not the crossing point, so restarts start from where the
        // ball ended up.
        game.m_ballEventPosition = pos;
    }

    // ---- Per-event init ----

    public void InitOutOfBounds()
    {
        // Ball stopped — brief pause then return to menu
        Game.Instance.m_camera.DisableTracking();
        Curtain.Instance.fadeIn(Game.OUT_OF_BOUNDS_DURATION);
    }

    public void InitThrowIn()
    {
        var game = Game.Instance;

        // Camera tracking OFF during the throw-in setup.
        game.m_camera.DisableTracking();

        game.m_hud.setBigLabel("THROW IN");
        SFSound.play(SFX.ThrowIn);

        // The team that did NOT last touch the ball takes the throw-in
        int attackingTeam = (game.m_lastToTouch != null && game.m_lastToTouch.m_teamId == 1) ? 2 : 1;
        throwinTeam = attackingTeam == 1 ? game.team1 : game.team2;

        // Reposition all players
        game.m_ballEventPosition.y = 0;
        game.setBallPosition(game.m_ballEventPosition);

        foreach (var player in Team.allPlayers)
        {
            // Ownership is cleared before forceTo so no player drags the ball while being
            // repositioned.
            game.setBallOwner(null);
            player.forceTo(player.getOptimizedPosition(true, throwinTeam.forward.x));
            player.lookAt(game.m_ballEventPosition);
        }

        // Closest teammate to the throw-in spot gets the ball
        throwinPlayer = throwinTeam.getClosestPlayerFrom(game.m_ballEventPosition, null);
        // Both the logical position and the transform are set, so the thrower is at the ball this
        // frame.
        throwinPlayer.m_position = game.m_ballEventPosition;
        throwinPlayer.transform.position = game.m_ballEventPosition;

        // Second passing option for the thrower — slightly infield
        throwinPartner = FindThrowinPartner();
        var partnerPos = game.m_ballEventPosition;
        // Scaling Z by 0.8 moves the partner 20% of the way toward the centre line, e.g. z 30
        // becomes 24.
        partnerPos.z *= 0.8f;
        throwinPartner.m_position = partnerPos;
        throwinPartner.transform.position = partnerPos;

        game.setBallOwner(throwinPlayer);
        throwinPlayer.initState(SoccerPlayer.PlayerState.THROWIN_IDLE);
        throwinPlayer.assignController();

        // The opposition player closest to the throw-in point gets control
        var defender = throwinTeam.opposite.getClosestPlayerFrom(game.m_ballEventPosition, null);
        defender.assignController();

        game.m_camera.ForceTo(game.m_ballEventPosition);
        game.m_hud.setBigLabel("");
        SoccerPlayer.s_controlsActive = true;

        Curtain.Instance.fadeOut(Game.OUT_OF_BOUNDS_DURATION);
    }

    public void InitCornerKick()
    {
        var game = Game.Instance;

        game.m_hud.setBigLabel("CORNER KICK");
        ballReplaced = false;

        // Pick the pitch corner nearest the ball
        cornerKickPosition = Vector3.zero;
        // The corner is picked by the sign of each coordinate; zero counts as the positive side.
        cornerKickPosition.x = game.m_ballEventPosition.x < 0 ? -Game.PITCH_SIZE.x / 2f : Game.PITCH_SIZE.x / 2f;
        cornerKickPosition.z = game.m_ballEventPosition.z < 0 ? -Game.PITCH_SIZE.y / 2f : Game.PITCH_SIZE.y / 2f;
        game.setBallPosition(cornerKickPosition);

        // The attacking team is chosen by the side of the corner
        int attackingTeamInt = cornerKickPosition.x < 0 ? 2 : 1;
        Team attackingTeam = attackingTeamInt == 2 ? game.team2 : game.team1;

        // Kicker offset from the corner, mirrored to the actual kick position
        Vector3 delta = game.CORNERKICK_DELTA;
        // The delta is written for the negative-X, negative-Z corner and mirrored onto the others.
        delta.x *= cornerKickPosition.x < 0 ? 1 : -1;
        delta.z *= cornerKickPosition.z < 0 ? 1 : -1;

        // Reposition all players
        foreach (var player in Team.allPlayers)
            player.forceTo(player.getOptimizedPosition(true, attackingTeam.forward.x));

        kicker = game.getTeamByInteger(attackingTeamInt).getCornerKicker();
        kicker.assignController();
        kicker.m_position = cornerKickPosition + delta;
        kicker.transform.position = cornerKickPosition + delta;
        kicker.m_cornerShot = false;
        kicker.initState(SoccerPlayer.PlayerState.CORNERKICK_IDLE);

        // Aim toward the opponent's penalty area, pulled toward midfield
        game.m_lastOwner = kicker;
        game.m_lastToTouch = kicker;
        var target = game.getOpponentPenaltyPosition(attackingTeamInt);
        // Scaling X by 0.6 pulls the aim 40% toward the centre line.
        target.x *= 0.6f;
        game.directionSelector.init(target - cornerKickPosition, 20f, kicker.getPlayerMoveInput);
        game.directionSelector.transform.position = cornerKickPosition;

        game.m_camera.ForceTo(cornerKickPosition);
        Curtain.Instance.fadeOut(Game.OUT_OF_BOUNDS_DURATION);
    }

    public void InitGoalKick()
    {
        var game = Game.Instance;

        game.m_hud.setBigLabel("GOAL KICK");

        // The goal kick side comes from the boundary event
        Team attackingTeam = game.m_ballEventName == "GoalKick1" ? game.team1 : game.team2;
        kicker = attackingTeam.getGoalKeeper();

        // Reposition all players
        foreach (var player in Team.allPlayers)
            player.forceTo(player.getOptimizedPosition(true, kicker.team.forward.x));

        ballReplaced = false;
        var target = game.getGoalKickPosition(attackingTeam);
        game.setBallPosition(target);
        // ballReplaced is set only after the ball is placed; TransitionGoalKick also waits for it.
        ballReplaced = true;

        kicker.assignController();
        kicker.initState(SoccerPlayer.PlayerState.GOALKICK_IDLE);
        // GOALKICK_DELTA is scaled by the team's forward X, so the same offset works from either
        // end.
        kicker.m_position = target + game.GOALKICK_DELTA * attackingTeam.forward.x;
        kicker.transform.position = kicker.m_position;
        kicker.lookAt(Vector3.zero);

        game.directionSelector.init(new Vector3(attackingTeam.forward.x, 0f, 0f), 45f, kicker.getPlayerMoveInput);
        game.directionSelector.transform.position = target;

        game.m_camera.ForceTo(target);
        Curtain.Instance.fadeOut(Game.OUT_OF_BOUNDS_DURATION);
    }

    public void InitGoalClearance()
    {
        var game = Game.Instance;

        // Manual control — the keeper clears the ball
        SoccerPlayer.s_controlsActive = true;

        // The ball stays with the keeper; every other player returns to position.
        SoccerPlayer ballOwner = game.getBallOwner();
        foreach (var player in Team.allPlayers)
        {
            if (player != ballOwner)
                player.moveToInitialPosition();
        }
    }

    // ---- Per-event update ----

    public void UpdateThrowIn()
    {
        var game = Game.Instance;

        // The receiving teammate keeps inside passing distance of the thrower
        var receiverTarget = throwinPlayer.m_position + throwinPlayer.forward * 8f;
        receiverTarget.y = 0;
        throwinPartner.m_targetPosition = receiverTarget;

        // The opposition player closest to the ball keeps control
        var defender = throwinTeam.opposite.getClosestPlayerFrom(game.getBallPosition(), null);
        defender.assignController();
    }

    public void UpdateCornerKick()
    {
        // Hide text after brief delay
        var game = Game.Instance;
        if (game.m_stateTimer > 1f)
            game.m_hud.setBigLabel("");
    }

    public void UpdateGoalKick()
    {
        // Hide text after brief delay
        var game = Game.Instance;
        if (game.m_stateTimer > 1.5f)
            game.m_hud.setBigLabel("");
    }

    // ---- Transition checks ----

    /// <summary>
    /// Returns true when the pause timer has elapsed.
    /// </summary>
    public bool TransitionOutOfBounds()
    {
        var game = Game.Instance;
        // 36 frames, the same length as the curtain fade started when the ball went out.
        if (game.m_stateTimer >= Game.OUT_OF_BOUNDS_DURATION * Game.DT)
        {
            // Kill the ball fx before entering the next state
            game.getBall().instantKillAllFx();
            game.initState(game.outOfBoundsState);
            return true;
        }
        return false;
    }

    public bool TransitionThrowIn()
    {
        var game = Game.Instance;
        // Play resumes only when the thrower has moved on to RUN and the ball is back inside.
        if (throwinPlayer.m_state == SoccerPlayer.PlayerState.RUN &&
            game.ballInBounds())
        {
            game.initState(Game.GameState.INGAME);
            return true;
        }
        return false;
    }

    public bool TransitionCornerKick()
    {
        if (kicker.m_cornerShot)
        {
            Game.Instance.initState(Game.GameState.INGAME);
            return true;
        }
        return false;
    }

    public bool TransitionGoalKick()
    {
        if (kicker.m_goalkickShot && ballReplaced)
        {
            Game.Instance.initState(Game.GameState.INGAME);
            return true;
        }
        return false;
    }

    /// <summary>
    /// After a goal clearance: stays while either keeper is still clearing, then
    /// restarts play once neither keeper holds the ball.
    /// </summary>
    public bool TransitionGoalClearance()
    {
        var game = Game.Instance;
        var gk1 = game.team1.getGoalKeeper();
        var gk2 = game.team2.getGoalKeeper();
        // A keeper still in a clearing state blocks the change even if the ball has already left.
        if (IsClearing(gk1) || IsClearing(gk2))
            return false;

        // Released (ball kicked away): hand over to INGAME.
        if (!gk1.hasBall() && !gk2.hasBall())
        {
            game.initState(Game.GameState.INGAME);
            return true;
        }
        return false;
    }

    private static bool IsClearing(SoccerPlayer gk)
    {
        return gk.m_state == SoccerPlayer.PlayerState.GK_CLEAR_HAND
            || gk.m_state == SoccerPlayer.PlayerState.GK_CLEAR_FOOT;
    }

    // ---- Cleanup ----

    public void CleanupThrowIn()
    {
        // Syncing the last position stops the first in-play detection from reading the jump to the
        // throw-in spot as a crossing.
        Game.Instance.m_lastBallPosition = Game.Instance.getBallPosition();
    }

    public void CleanupCornerKick()
    {
        var game = Game.Instance;
        var cornerReplacement1 = game.getTeamByInteger(1).getSwitchReplacement(null);
        var cornerReplacement2 = game.getTeamByInteger(2).getSwitchReplacement(null);
        if (cornerReplacement1 != null) cornerReplacement1.assignController();
        if (cornerReplacement2 != null) cornerReplacement2.assignController();
    }

    // ---- Helpers ----

    /// <summary>
    /// Finds a second teammate (not GK, not throw-in player) for the receiving option.
    /// </summary>
    private SoccerPlayer FindThrowinPartner()
    {
        // The first eligible teammate in list order is taken, not the nearest one.
        foreach (var player in throwinPlayer.team.players)
        {
            if (player != throwinPlayer && !player.m_isGoalKeeper)
                return player;
        }
        return null;
    }
}
