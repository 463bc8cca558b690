using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// PlayerController (keys and pads into SFInput), Team (controller switching), CPUAI (CPU play).
public class ControlTests
{
    static PlayerController.Mask A = PlayerController.Mask.A, C = PlayerController.Mask.C;

    [Fact]
    public void KeysAndPadsReachTheirPlayerSlotInSFInput()
    {
        GameRun.Start();
        Assert.True(GameRun.StepUntil(() => SKMain.Instance != null, 600));
        PlayerController kb1 = SFInput.getFirstPCForTeam(Team.ID.T1);

        Keys.Press("RightArrow");
        Keys.Press("UpArrow");
        Keys.Press("A");
        Boot.Step();
        Assert.True(SFInput.arcade1P(A));
        Assert.True(SFInput.teamHasInput(Team.ID.T1, PlayerController.Mask.Right));
        Assert.Equal(0.7071f, kb1.moveDirection.x, 3);     // stick up-right is +X +Z on the pitch
        Assert.Equal(0.7071f, kb1.moveDirection.z, 3);
        Boot.Step();
        Assert.False(kb1.hasInput(A));                      // a press counts on its first tick only
        Assert.True(kb1.hasInputHeld(A));
        Keys.ReleaseAll();

        Keys.Tap("G");                                      // keyboard 2's A
        Boot.Step();
        Assert.True(SFInput.arcade2P(A));
        Assert.False(SFInput.arcade1P(A));
        Keys.Tap("pad1.buttonWest");                        // pad 2 plays on player 2's side
        Boot.Step();
        Assert.True(SFInput.teamHasInput(Team.ID.T2, C));
        Assert.True(SFInput.arcade2P(C));
    }

    [Fact]
    public void ControlGoesToTheBestPlacedPlayer()
    {
        Game game = GameRun.StartMatch(7);
        Team team = game.team1;
        PlayerController pc = SFInput.getFirstPCForTeam(Team.ID.T1);
        game.setBallOwner(null);
        game.setBallPosition(new Vector3(20f, 0.1f, 20f));
        foreach (SoccerPlayer p in team.players) p.m_position = new Vector3(-30f, 0f, -20f);
        SoccerPlayer current = team.players[3], near = team.players[5], keeper = team.getGoalKeeper();
        team.inputsMap[pc] = current;
        current.m_position = new Vector3(10f, 0f, 20f);    // 10 m from the ball

        near.m_position = new Vector3(12f, 0f, 20f);       // 8 m: not enough better to take over
        team.Update();
        Assert.Same(current, team.getAssignedPlayer(pc));

        near.m_position = new Vector3(16f, 0f, 20f);       // 4 m: takes over
        keeper.m_position = new Vector3(20f, 0f, 19f);     // the keeper, nearer still, is last in line
        team.Update();
        Assert.Same(near, team.getAssignedPlayer(pc));

        game.setBallOwner(keeper);                         // our ball carrier always has the controller
        team.Update();
        Assert.Same(keeper, team.getAssignedPlayer(pc));
    }

    [Fact]
    public void CpuRunsToALooseBallAndPassesUnderPressure()
    {
        Game game = GameRun.StartMatch(7, mode: SKMain.MatchMode.CPUvCPU);
        Team cpu = game.team2;
        PlayerController pc = SFInput.getFirstPCForTeam(Team.ID.T2);
        game.setBallOwner(null);
        game.setBallPosition(new Vector3(30f, 0.1f, -15f));
        Assert.True(GameRun.StepUntil(() =>
        {
            Vector3 d = game.getBallPosition() - cpu.getAssignedPlayer(pc).m_position;
            return new Vector3(d.x, 0f, d.z).magnitude < 1.5f;  // the player the CPU drives reaches it
        }, 300));

        // Chased from close behind, far from goal, the CPU carrier passes rather than dribbles on.
        SoccerPlayer carrier = cpu.players[2];
        carrier.m_position = new Vector3(0f, 0f, 10f);
        game.setBallOwner(carrier);
        game.team1.players[4].m_position = carrier.m_position - cpu.forward * 3f;
        Assert.True(GameRun.StepUntil(() => game.getBallOwner() != carrier, 180));
        Assert.Same(carrier, game.m_lastToTouch);
    }
}
