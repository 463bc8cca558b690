/*
 * Drives three match rules through a live game from GameRun.StartMatch: a keeper catching a slow
 * ball in his box, a shot that knocks a player down and then ejects him, and a corner that waits
 * for its kicker. Each test moves every player it does not use out of the way with ClearThePitch.
 * It then places the ball and the players it needs by hand, kicks, and steps frames until the
 * expected game or player state appears. Each wait sits inside Assert.True, so a state that does
 * not arrive within its frame budget fails the test.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using State = SoccerPlayer.PlayerState;

// The rules of the match that live in SoccerPlayer: keeper catch, knock-downs, dead balls.
public class PlayersTests
{
    // Everybody but the given players waits far from the play.
    static void ClearThePitch(params SoccerPlayer[] keep)
    {
        // The index counts only cleared players, so they stand two units apart along x at z = -28:
        // the first at -40, the second at -38, and so on.
        int i = 0;
        foreach (SoccerPlayer p in Team.allPlayers)
        {
            // Players listed in keep are skipped and keep whatever position and state the test
            // gives them.
            if (System.Array.IndexOf(keep, p) >= 0) continue;
            p.forceTo(new Vector3(-40f + 2f * i++, 0f, -28f));
            p.initState(State.WAITING);
        }
    }

    [Fact]
    public void KeeperCatchesASlowBallInHisBoxThenClearsItAndPlayGoesOn()
    {
        Game g = GameRun.StartMatch(7);
        SoccerPlayer gk = g.team2.getGoalKeeper();
        SoccerPlayer kicker = g.team1.players[0];
        ClearThePitch(gk, kicker);
        kicker.forceTo(new Vector3(38f, 0f, 0f));
        // With no owner, the kick below sends a free ball, and the keeper's catch is its first
        // touch.
        g.setBallOwner(null);
        g.setBallPosition(new Vector3(40f, 0.14f, 0f));
        // A ground ball at 14 per second along +x from x = 40 runs toward team 2's goal, where
        // their keeper waits.
        g.kickBall(kicker, new Vector3(14f, 0f, 0f));

        // The catch shows as the switch to GOAL_CLEARANCE within 300 frames, and the owner, catch
        // animation and effect are checked at that same moment.
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.GOAL_CLEARANCE, 300));
        Assert.Same(gk, g.getBallOwner());
        Assert.True(gk.isPlayingCatchAnim());
        Assert.Contains(Object.FindObjectsByType<ParticleSystem>(FindObjectsSortMode.None), fx => fx.name.StartsWith("IMPACT_BALL_GK_CATCH"));   // SKFX
        // The CPU keeper throws or punts it back into play.
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.INGAME, 600));
        // Back in INGAME, the keeper has released the ball and nobody owns it.
        Assert.Null(g.getBallOwner());
    }

    [Fact]
    public void AnEnemyElementBallKnocksAPlayerDownHeStandsUpAndTheLastHitPointEjectsHim()
    {
        Game g = GameRun.StartMatch(7);
        SoccerPlayer kicker = g.team1.players[0];
        SoccerPlayer victim = g.team2.players[3];
        ClearThePitch(kicker, victim);
        kicker.forceTo(new Vector3(0f, 0f, 0f));

        // shoot resets the victim to the same spot and state before each kick, so both shots meet
        // him the same way: a SHOOT-power ball from x = 1 at 25 along x and 2 up, toward him 6
        // units away.
        void shoot()
        {
            victim.forceTo(new Vector3(6f, 0f, 0f));
            victim.initState(State.WAITING);
            g.setBallOwner(null);
            g.setBallPosition(new Vector3(1f, 1f, 0f));
            g.kickBall(kicker, new Vector3(25f, 2f, 0f), Ball.PowerLevel.SHOOT, 0f, true);
        }
        shoot();
        Assert.True(GameRun.StepUntil(() => victim.m_state == State.FALL_BACKWARD, 60));
        // The first hit leaves one hit point, and he is invincible while down, so the test waits
        // until he is back in MOVE before the second shot.
        Assert.Equal(1, victim.m_hp);
        Assert.True(victim.isInvincible());
        Assert.True(GameRun.StepUntil(() => victim.m_state == State.STANDUP_BACK, 120));
        Assert.True(GameRun.StepUntil(() => victim.m_state == State.MOVE, 120));

        shoot();
        // With one hit point left, the second hit ejects him instead of knocking him down.
        Assert.True(GameRun.StepUntil(() => victim.m_state == State.EJECTED, 60));
    }

    [Fact]
    public void ACornerWaitsForItsKickerWhoseButtonRestartsPlay()
    {
        Game g = GameRun.StartMatch(7);
        SoccerPlayer defender = g.team2.players[2];
        ClearThePitch(defender);
        // A defender knocks the ball over his own goal line, off target: a corner for team 1.
        defender.forceTo(new Vector3(45f, 0f, 15f));
        g.setBallOwner(null);
        g.setBallPosition(new Vector3(46f, 0.14f, 15f));
        // From x = 46 at z = 15 the ball crosses team 2's goal line beside the goal, so team 1
        // gets the corner.
        g.kickBall(defender, new Vector3(15f, 0f, 0f));
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.CORNER_KICK, 300));

        // The corner's kicker is whichever player entered CORNERKICK_IDLE, and he must belong to
        // team 1.
        SoccerPlayer kicker = Team.allPlayers.Find(p => p.m_state == State.CORNERKICK_IDLE);
        Assert.Same(g.team1, kicker.team);
        // An opponent standing on the dead ball does not take it.
        defender.forceTo(g.getBallPosition() + Vector3.left);
        // After 120 frames with an opponent beside the ball, the state, owner and kicker must all
        // be unchanged.
        Boot.Step(120);
        Assert.Equal(Game.GameState.CORNER_KICK, g.m_state);
        Assert.Null(g.getBallOwner());
        Assert.Equal(State.CORNERKICK_IDLE, kicker.m_state);

        // Only the A tap restarts play, marking the kick as a corner shot and sending the ball
        // faster than 5.
        Keys.Tap("A");
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.INGAME, 60));
        Assert.True(kicker.m_cornerShot);
        Assert.True(g.getBallVelocity().magnitude > 5f);
    }
}
