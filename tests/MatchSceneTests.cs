using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The match scene's HUD (HUD4K) and effects (SKFX), through "SKScene" as SKMain starts it.
public class MatchSceneTests
{
    [Fact]
    public void HudShowsTheClockLabelsAndScoreAsTheMatchSetsThem()
    {
        Game game = GameRun.StartMatch(3, Game.GameState.KICKOFF);
        Assert.True(GameRun.StepUntil(() => Boot.Screen().Contains("HUD(Clone)/MainLabel: \"KICK OFF\""), 120));
        Assert.Contains("HUD(Clone)/Timer: \"100\"", Boot.Screen());
        Assert.True(GameRun.StepUntil(() => game.m_state == Game.GameState.INGAME, 120));

        game.team1.score = 1;                           // team 2 has a third of its life left to lose
        Game.s_remainingTime = game.GAME_TIME * 0.505f;
        Boot.Step();
        string screen = Boot.Screen();
        Assert.Contains("HUD(Clone)/P2/LifeYellow: hud_life_yellow fill 0.67", screen);
        Assert.DoesNotContain("P1/LifeYellow: hud_life_yellow fill", screen);
        Assert.Contains("HUD(Clone)/Timer: \"50\"", screen);
    }

    [Fact]
    public void AKickRemovesTheEffectsOnTheBallButNotItsOwnParts()
    {
        Game game = GameRun.StartMatch(3, Game.GameState.KICKOFF);
        Ball ball = game.getBall();
        GameObject ground = SKFX.addFx(SKFX.SHURIKEN.BALL_TOUCHES_GROUND, Vector3.zero, Quaternion.identity);
        GameObject impact = SKFX.addFx(SKFX.SHURIKEN.IMPACT_BALL_GK_CATCH_SPEED_LOW, Vector3.zero, Quaternion.identity);
        ground.transform.SetParent(ball.transform);
        impact.transform.SetParent(ball.transform);

        SKFX.removeFX(ball.transform, "BALL_TOUCHES_GROUND");
        Boot.Step();
        Assert.True(ground == null);
        Assert.False(impact == null);

        game.kickBall(game.team1.getKickoffPlayer(), new Vector3(5f, 0f, 0f));  // removes "---all---"
        Boot.Step();
        Assert.True(impact == null);
        Assert.NotNull(ball.transform.Find("ShaderBall"));

        // An effect left alone goes once its particle system's duration has run.
        GameObject left = SKFX.addFx(SKFX.SHURIKEN.IMPACT_BALL_GK_REJECT_SPEED_HIGH, Vector3.zero, Quaternion.identity);
        Boot.Step(60 * 4);
        Assert.False(left == null);
        Boot.Step(60 + 1);
        Assert.True(left == null);
    }
}
