using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class SplashTests
{
    // Job 2: the splash prompt blinks on a 0.5 s period; it asks for a coin only under the Arcade BIOS
    // with no credits, else it says PRESS START.
    [Fact]
    public void PromptBlinksEveryHalfSecondAndAsksForACoinOnlyOnArcadeWithoutCredits()
    {
        GameRun.Start();
        SplashScript splash = null;
        Assert.True(GameRun.StepUntil(() => (splash = Object.FindAnyObjectByType<SplashScript>()) != null
            && SceneManager.GetActiveScene().name == "splashscreenarcade", 300));
        Sprite[] hud = Resources.LoadAll<Sprite>("hud");
        SpriteRenderer prompt = splash.rdr_message;

        var flips = new List<int>();
        bool shown = prompt.enabled;
        for (int i = 0; i < 150; i++)
        {
            Boot.Step();
            if (prompt.enabled != shown) { flips.Add(Time.frameCount); shown = prompt.enabled; }
        }
        Assert.True(flips.Count >= 4);
        for (int i = 1; i < flips.Count; i++) Assert.InRange(flips[i] - flips[i - 1], 29, 31);

        Assert.Same(hud[13], prompt.sprite);

        GameRun.Start();                                // as -arcade: INSERT COIN until a credit is in
        SKMain.s_bios = SKMain.BIOS.Arcade;
        GameRun.Reach(SKMain.State.Intro);
        prompt = Object.FindAnyObjectByType<SplashScript>().rdr_message;
        hud = Resources.LoadAll<Sprite>("hud");
        Assert.Same(hud[11], prompt.sprite);
        SKMain.s_credits = 1;
        Boot.Step();
        Assert.Same(hud[13], prompt.sprite);
    }
}
