/*
 * Starts seeded matches and checks them through Boot.Screen, a text dump that is matched by
 * substring and shows each HUD label as its path followed by its quoted text, and through objects
 * found in the scene. The field test also rebuilds the play field and checks that the old grid
 * resources are destroyed.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The match scene's HUD (HUD4K) and field (PlayField, SoccerPitch, Assets), through "SKScene" as SKMain starts it.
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

    [Fact]
    public void ThePitchTakesAnySizeAPrefabAddressGivesThePrefabAndARebuiltFieldFreesItsGrid()
    {
        Game game = GameRun.StartMatch(3);
        game.m_playField.pitch.setSize(105, 68);
        // setSize(105, 68) gives a local scale of one tenth of each size in x and z, with y fixed
        // at 0.01.
        Assert.Equal(new Vector3(10.5f, 0.01f, 6.8f), game.m_playField.pitch.transform.localScale);
        Assert.Equal("HUD", Assets.Get<GameObject>("HUD")?.name);

        Material grid = GameObject.Find("GridGround").GetComponent<Renderer>().sharedMaterial;
        Texture texture = grid.mainTexture;
        // Rebuilding the field and stepping one frame must destroy the old grid material and its
        // texture. Unity's overloaded == reports a destroyed object as null.
        PlayField.Create();
        Boot.Step();
        Assert.True(grid == null && texture == null);
    }
}
