using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The match scene's HUD (HUD4K), through "SKScene" as SKMain starts it.
public class MatchSceneTests
{
    [Fact]
    public void HudShowsTheClockAndLabelsAsTheMatchSetsThem()
    {
        Game game = GameRun.StartMatch(3, Game.GameState.KICKOFF);
        Assert.True(GameRun.StepUntil(() => Boot.Screen().Contains("HUD(Clone)/MainLabel: \"KICK OFF\""), 120));
        Assert.Contains("HUD(Clone)/Timer: \"100\"", Boot.Screen());
        Assert.True(GameRun.StepUntil(() => game.m_state == Game.GameState.INGAME, 120));

        Game.s_remainingTime = game.GAME_TIME * 0.505f;
        Boot.Step();
        Assert.Contains("HUD(Clone)/Timer: \"50\"", Boot.Screen());
    }
}
