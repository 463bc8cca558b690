/*
 * Drives seeded matches frame by frame and checks Game's states, ball ownership, scores and the
 * HUD's main label, which is read from the line of Boot.Screen that names it. Some tests let the
 * match play on its own. Others stage a case by placing players with forceTo, setting the ball
 * owner or scores, or calling initState directly, then step frames to see what the game does. Two
 * tests call the ball code directly: DeterministicBallSim on geometry built in the test, and
 * BallPhysics on objects made in the SmartLight scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using State = SoccerPlayer.PlayerState;

// The match from kickoff to results (Game's states as SKMain runs "SKScene"), Super Fury, and the rules
// they rest on: steals, the third goal, the results label.
public class MatchTests
{
    /// <summary>
    /// Returns the first dump line that contains the main label's path; First throws if the HUD
    /// label is missing from the dump.
    /// </summary>
    static string Label() => Boot.Screen().Split('\n').First(l => l.Contains("HUD(Clone)/MainLabel"));

    [Fact]
    public void KickoffPassesBackFromTheCentreThenThePlayerRuns()
    {
        // At kickoff the kicker holds the ball on the centre spot, and each team stands in its own
        // half: team 1 at x ≤ 0 and team 2 at x ≥ 0.
        Game g = GameRun.StartMatch(7, Game.GameState.KICKOFF);
        SoccerPlayer kicker = g.team1.getKickoffPlayer();
        Assert.Same(kicker, g.getBallOwner());
        Assert.Equal(Vector3.zero, kicker.m_position);
        Assert.All(g.team1.players, p => Assert.True(p.m_position.x <= 0f));
        Assert.All(g.team2.players, p => Assert.True(p.m_position.x >= 0f));

        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.INGAME, 200));
        Assert.Null(g.getBallOwner());
        Assert.Same(kicker, g.m_lastToTouch);
        Assert.True(g.getBallVelocity().x < 0f);          // back toward the own half

        // Up on keyboard 1 runs the controlled player up the pitch (+z), whoever he is that frame.
        PlayerController pc = SFInput.getFirstPCForTeam(Team.ID.T1);
        // The controlled player can change between frames, so a frame's z movement is added only
        // when the same player is assigned before and after the step; a frame with a switch adds
        // nothing.
        float run = 0f;
        Keys.Press("UpArrow");
        for (int i = 0; i < 30; i++)
        {
            SoccerPlayer mine = g.team1.getAssignedPlayer(pc);
            float z = mine.m_position.z;
            Boot.Step();
            if (g.team1.getAssignedPlayer(pc) == mine) run += mine.m_position.z - z;
        }
        Keys.ReleaseAll();
        // Over 30 frames the run must total more than 1.5 units along +z.
        Assert.True(run > 1.5f);
    }

    [Fact]
    public void AGoalCountsShowsGoalAndTheConcedingTeamKicksOff()
    {
        Game g = GameRun.StartMatch(7);
        SoccerDebug.Execute("Shoot At Goal");              // team 1's striker alone before an empty net
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.GOAL, 300));
        Assert.Equal(1, g.team1.score);
        Assert.Equal(0, g.team2.score);
        Assert.True(GameRun.StepUntil(() => Label().Contains("\"GOAL\""), 120));
        // After the goal, the HUD dump must show team 2's yellow life bar at a fill of 0.67.
        Assert.Contains("P2/LifeYellow: hud_life_yellow fill 0.67", Boot.Screen());

        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.KICKOFF, 400));
        // After the goal, team 2, the team that conceded, has the ball at the next kickoff.
        Assert.Same(g.team2.getKickoffPlayer(), g.getBallOwner());
    }

    [Fact]
    public void AThirdGoalEndsTheMatch()
    {
        Game g = GameRun.StartMatch(7);
        // Stages a goal with team 1 already on 2 by setting the score by hand, naming the ball
        // event Goal2 and entering GOAL directly; the state that follows GOAL must be RESULTS, not
        // KICKOFF.
        g.team1.score = 2;
        g.m_ballEventName = "Goal2";
        g.initState(Game.GameState.GOAL);
        Assert.True(GameRun.StepUntil(() => g.m_state != Game.GameState.GOAL, 400));
        Assert.Equal(Game.GameState.RESULTS, g.m_state);
    }

    [Fact]
    public void OverTheSideLineTheOtherTeamThrowsInAndOverTheEndLineOffAnAttackerTheKeeperKicks()
    {
        Game g = GameRun.StartMatch(7);
        SoccerPlayer attacker = g.team1.players[0];
        // kickOut puts the attacker one unit behind the ball along the kick direction, frees the
        // ball and kicks it from just above the ground, so the attacker is the one who sends it
        // out.
        void kickOut(Vector3 from, Vector3 velocity)
        {
            attacker.forceTo(from - velocity.normalized);
            g.setBallOwner(null);
            g.setBallPosition(from + Vector3.up * 0.14f);
            g.kickBall(attacker, velocity);
        }
        // From z = 27, moving along +z at 12, the ball crosses the side line, and a player of team
        // 2 must be the one waiting to throw in.
        kickOut(new Vector3(10f, 0f, 27f), new Vector3(0f, 0f, 12f));
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.THROW_IN, 120));
        SoccerPlayer thrower = Team.allPlayers.Find(p => p.m_state == State.THROWIN_IDLE);
        Assert.Same(g.team2, thrower.team);
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.INGAME, 300));   // the CPU throws

        // From x = 46, moving along +x, the ball goes over team 2's end line, since team 2 defends
        // the x ≥ 0 half. Team 2's keeper then waits for the goal kick.
        kickOut(new Vector3(46f, 0f, 15f), new Vector3(12f, 0f, 0f));
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.GOAL_KICK, 120));
        Assert.Equal(State.GOALKICK_IDLE, g.team2.getGoalKeeper().m_state);
    }

    [Fact]
    public void WhenTheClockRunsOutTheMatchEndsAndSKMainGoesBackToTheIntro()
    {
        Game g = GameRun.StartMatch(7);
        // With half a second left, the final whistle must come within 60 frames, followed by GAME
        // SET and then DRAW GAME, before SKMain returns to the intro and the match scene leaves
        // the dump.
        Game.s_remainingTime = 0.5f;
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.FINAL_WHISTLE, 60));
        Assert.True(GameRun.StepUntil(() => Label().Contains("\"GAME SET\""), 60));
        Assert.True(GameRun.StepUntil(() => Label().Contains("\"DRAW GAME\""), 300));
        Assert.True(GameRun.StepUntil(() => SKMain.Instance.m_state == SKMain.State.Intro, 600));
        Assert.True(GameRun.StepUntil(() => Boot.Screen().Contains("splashscreenarcade") && !Boot.Screen().Contains("SKScene"), 300));
        // Unity's overloaded == makes this true once the Game object has been destroyed along with
        // its scene.
        Assert.True(g == null);
    }

    [Fact]
    public void TheResultsLabelNamesTheWinner()
    {
        Game g = GameRun.StartMatch(7);
        // results sets both scores and the match mode, enters RESULTS again and gives the label 40
        // frames to settle, so each call reuses the same Game.
        string results(int s1, int s2, SKMain.MatchMode mode)
        {
            g.team1.score = s1;
            g.team2.score = s2;
            SKMain.s_matchMode = mode;
            g.initState(Game.GameState.RESULTS);
            Boot.Step(40);
            return Label();
        }
        // Against the CPU the label addresses player 1 with YOU WIN or YOU LOSE. In PvP it names
        // the winning team in capitals, followed by WINS.
        Assert.Contains("\"YOU WIN\"", results(2, 1, SKMain.MatchMode.PvCPU));
        Assert.Contains("\"YOU LOSE\"", results(0, 1, SKMain.MatchMode.PvCPU));
        Assert.Contains("\"" + g.team2.scriptableObject.teamName.ToUpper() + " WINS\"", results(0, 2, SKMain.MatchMode.PvP));
    }

    [Fact]
    public void AnOpponentAtTheBallStealsItUnlessTheCarrierDodges()
    {
        Game g = GameRun.StartMatch(7);
        Boot.Step(60);                                      // past the kickoff's grab cooldown
        SoccerPlayer carrier = g.team1.players[3], mate = g.team1.players[4], thief = g.team2.players[3];
        // Each player is parked along z = -28, 2 units apart in list order, starting at x = -40,
        // so only the players moved next are anywhere near the ball.
        foreach (SoccerPlayer p in Team.allPlayers) p.forceTo(new Vector3(-40f + 2f * Team.allPlayers.IndexOf(p), 0f, -28f));
        carrier.forceTo(new Vector3(0f, 0f, 10f));
        carrier.initState(State.MOVE);
        g.setBallOwner(carrier);
        Boot.Step(2);

        mate.forceTo(g.getBallPosition());                 // a teammate on the ball takes nothing
        Boot.Step(2);
        Assert.Same(carrier, g.getBallOwner());

        carrier.initState(State.DODGE);                    // nor does an opponent from a dodging carrier
        thief.forceTo(g.getBallPosition());
        Boot.Step(1);
        Assert.Same(carrier, g.getBallOwner());

        // The steal is tried again only after the dodge has ended back in MOVE.
        Assert.True(GameRun.StepUntil(() => carrier.m_state == State.MOVE, 60));
        thief.forceTo(g.getBallPosition());
        Boot.Step(1);
        Assert.Same(thief, g.getBallOwner());
        Assert.Equal(State.WOBBLE, carrier.m_state);
        Assert.True(carrier.m_ballGrabCooldown > 1f);      // no grabbing it straight back
    }

    [Fact]
    public void AKickedBallMovesAtOnceAndASlowBallRollingAwayFromAPlayerIsNotHis()
    {
        Game g = GameRun.StartMatch(7);
        Boot.Step(60);
        SoccerPlayer kicker = g.team1.players[3], mate = g.team1.players[4];
        foreach (SoccerPlayer p in Team.allPlayers) p.forceTo(new Vector3(-40f + 2f * Team.allPlayers.IndexOf(p), 0f, -28f));
        kicker.forceTo(new Vector3(-1f, 0f, 10f));
        mate.forceTo(new Vector3(0f, 0f, 10f));
        mate.initState(State.MOVE);
        g.setBallOwner(null);
        // The ball starts 0.2 in +x from the mate. It is kicked along +x at 5, so it rolls away
        // from him.
        g.setBallPosition(new Vector3(0.2f, 0.2f, 10f));
        Vector3 pass = new Vector3(5f, 0f, 0f);
        g.kickBall(kicker, pass);
        // The velocity is in place at the kick itself, before any frame runs. Twenty frames later
        // nobody owns the ball, so the mate standing next to it did not take it.
        Assert.Equal(pass, g.getBallVelocity());
        Boot.Step(20);
        Assert.Null(g.getBallOwner());
    }

    // DeterministicBallSim: a goal counts once the whole ball is over the line, not its leading edge.
    [Fact]
    public void TheBallIsInTheGoalOnlyOnceWhollyOverTheLine()
    {
        var geo = DeterministicBallSim.BuildGeometry(50f, 30f, 7f, 2.4f);
        // The ball starts at x = 49.86, moving along +x at 3, stepped at 1/60 s. A goal is
        // expected only once x minus 0.125 passes 50, that is x > 50.125, which takes about six
        // steps of 0.05 if the speed held. The loop stops at the first event or after 30 steps.
        var ball = new DeterministicBallSim.State { position = new Vector3(49.86f, 0.125f, 0f), velocity = new Vector3(3f, 0f, 0f), rotation = Quaternion.identity };
        int steps = 0;
        do { ball = DeterministicBallSim.Step(ball, geo, 1f / 60f); steps++; }
        while (ball.ballEvent == DeterministicBallSim.BallEvent.None && steps < 30);
        Assert.Equal(DeterministicBallSim.BallEvent.Goal, ball.ballEvent);
        Assert.True(ball.position.x - 0.125f > 50f);
    }

    // BallPhysics: a path meets a box on the side it comes from, and past its last point the ball stays there.
    [Fact]
    public void ABallPhysicsPathMeetsABoxOnTheSideItComesFromAndEndsAfterTheStepsAskedFor()
    {
        GameRun.Start("SmartLight");
        GameObject box = new GameObject("Box");
        box.transform.SetParent(new GameObject("Obstacles").transform);
        box.transform.position = new Vector3(0f, 0f, 5f);
        // The box is 0.1 thick and centred at z = 5, and the ball radius is 0.15.
        box.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.1f);
        GameObject ball = new GameObject("Ball");
        ball.AddComponent<SphereCollider>().radius = 0.15f;
        BallPhysics physics = ball.AddComponent<BallPhysics>();
        Boot.Step();
        Vector3 hit(Vector3 from, Vector3 velocity) => physics.ComputeTrajectory(from, velocity, 60).First(p => p.collidedObject == box).position;
        // The recorded hit lies 0.15 short of the box's centre plane on the side the ball comes
        // from: 4.85 going along +z and 5.15 coming back along -z.
        Assert.Equal(4.85f, hit(Vector3.zero, new Vector3(0f, 0f, 10f)).z, 3);
        Assert.Equal(5.15f, hit(new Vector3(0f, 0f, 10f), new Vector3(0f, 0f, -10f)).z, 3);

        // Asked for 3 points, the path holds exactly 3, and interpolating at time 10, past its
        // end, gives the last point.
        var path = physics.ComputeTrajectory(Vector3.zero, new Vector3(0f, 0f, 1f), 3);
        Assert.Equal(3, path.Count);
        Assert.Equal(path[2].position, physics.computeInterpolatedPosition(10f));
    }

    [Fact]
    public void TheHerosShotBecomesASuperFuryOnlyWithAFullMeter()
    {
        Game g = GameRun.StartMatch(7);
        SoccerDebug.Execute("Hero In Range");
        SoccerPlayer hero = g.team1.getHero();
        // One point short of SUPER_FURY_COST, the C press gives a plain fury shot, and the game
        // stays INGAME.
        g.team1.power = Game.SUPER_FURY_COST - 1;
        Keys.Tap("D");                                      // keyboard 1's C
        Boot.Step(2);
        Assert.Equal(Game.GameState.INGAME, g.m_state);
        Assert.Equal("shoot_fury", hero.m_currentAnimName);

        SoccerDebug.Execute("Hero In Range");              // the meter full again
        Keys.Tap("D");
        // With a full meter, the same press must enter SUPER_FURY within 5 frames and spend the
        // whole meter. Back in play, the ball carries SHOOT_SUPER power and must score.
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.SUPER_FURY, 5));
        Assert.Equal(0, g.team1.power);
        Assert.Equal("activation_fury", hero.m_currentAnimName);
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.INGAME, 200));
        Assert.Equal(Ball.PowerLevel.SHOOT_SUPER, g.getBallPowerLevel());
        Assert.True(GameRun.StepUntil(() => g.m_state == Game.GameState.GOAL, 200));
        Assert.Equal(1, g.team1.score);
    }
}
