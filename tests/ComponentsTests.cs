/*
 * Runs the game's own components inside started matches, lab scenes and objects built by hand,
 * then checks what they leave behind. It looks at material properties on player kits, HUD widgets
 * and the title logo, render settings for the chosen stadium variant, the values and events handed
 * to VisualEffect, and a launched ball's physics. Each test starts the game again through GameRun
 * before looking at anything. The VisualEffect checks read what the stub recorded from the Set
 * calls and SendEvent, not anything drawn.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.VFX;
using Xunit;

// Job 28: the components placed on the game's prefabs and scenes, run where the game runs them.
public class ComponentsTests
{
    /// <summary>
    /// The path must match the player prefab's hierarchy: if any part is missing, Find returns null
    /// and GetComponent throws, failing the test before it asserts.
    /// </summary>
    static Material Top(SoccerPlayer p) => p.transform.Find("Skinning/SGL_Tops/Jersey").GetComponent<Renderer>().material;

    [Fact]
    public void PlayersWearTheirFormationNumberAndFlagKeepTheirSkinsAndStep()
    {
        // The handler is attached only around StartMatch, so the count covers the bindings logged
        // while the match sets up and nothing logged later.
        int bound = 0;
        Application.LogCallback onLog = (msg, trace, type) => { if (msg == "VFX SkinnedMesh bound to: Body") bound++; };
        Application.logMessageReceived += onLog;
        Game game = GameRun.StartMatch(5);
        Application.logMessageReceived -= onLog;
        Assert.Equal(22, bound);
        SoccerPlayer ace = game.team1.players[0], keeper = game.team1.getGoalKeeper();
        // Select passes each property name to GetFloat, so the expected values pair up by
        // position: the first player shows a left number and the flag, while the keeper on the
        // next line shows right and single numbers instead.
        Assert.Equal(new[] { 1f, 0f, 0f, 1f }, new[] { "_LeftNumber", "_RightNumber", "_SingleNumber", "_ShowFlag" }.Select(Top(ace).GetFloat));
        Assert.Equal(new[] { 0f, 1f, 1f }, new[] { "_LeftNumber", "_RightNumber", "_SingleNumber" }.Select(Top(keeper).GetFloat));
        Assert.Same(game.team1.scriptableObject.ingameFlagTexture, Top(keeper).GetTexture("_FlagImage"));
        Assert.Equal(1f, keeper.transform.Find("Skinning/SGL_Pants/Shorts").GetComponent<Renderer>().material.GetFloat("_RightNumber"));

        // Each aura is bound to its body, and the hidden skin variants are still there to switch to.
        SkinningConfig hair = SkinningConfig.createForPlayer(ace, null, Vector2.zero).First(c => c.name == "SGL_Hair");
        // The loaded text names the HairLong variant, and after applyToComponent that child must
        // be active, which proves the inactive variants still exist under the player.
        hair.load(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("HairLong\nDefaultMaterial\n"))));
        hair.applyToComponent();
        Assert.True(ace.transform.Find("Skinning/SGL_Hair/HairLong").gameObject.activeSelf);

        // Running players' feet touch the ground.
        Assert.True(GameRun.StepUntil(() => Team.allPlayers.Any(p => p.transform.Find("FootstepFX").GetComponent<VisualEffect>().sentEvents.Contains("Footstep")), 300));
        // The stepping loop above has already waited up to 300 frames for some footstep effect to
        // record a Footstep event, so First finds a player here.
        SoccerPlayer stepper = Team.allPlayers.First(p => p.transform.Find("FootstepFX").GetComponent<VisualEffect>().sentEvents.Contains("Footstep"));
        // The foot position handed to the effect must sit on the ground plane, y = 0.
        Assert.Equal(0f, stepper.transform.Find("FootstepFX").GetComponent<VisualEffect>().GetVector3("FootPosition").y);
    }

    [Fact]
    public void TheStadiumLightsOneVariantWithItsPresetAndItsSkyFollowsTheCamera()
    {
        Game game = GameRun.StartMatch(5);
        RandomLevelSettings stadium = Object.FindFirstObjectByType<RandomLevelSettings>();
        // Cast<Transform> walks only the direct children of Level Settings, one per stadium
        // variant.
        Transform[] variants = stadium.transform.Find("Level Settings").Cast<Transform>().ToArray();
        // Assert.Single fails unless exactly one variant is active, and it returns that variant.
        Transform on = Assert.Single(variants, v => v.gameObject.activeSelf);
        // A variant whose name ends in Night expects fog on and ambient red 0.25; any other
        // variant expects fog off and 0.8.
        bool night = on.name.EndsWith("Night");
        Assert.Equal(night, RenderSettings.fog);
        Assert.Equal(night ? 0.25f : 0.8f, RenderSettings.ambientLight.r);
        Assert.Equal(on.name, RenderSettings.skybox.name);
        Assert.Equal(on.name, stadium.GetComponentInChildren<Volume>().profile.name);

        // One frame runs first so the sky has followed the camera; it must then sit 10 units above
        // the camera, with the same x and z.
        Boot.Step();
        Vector3 cam = Camera.main.transform.position, sky = stadium.transform.Find("Sky").position;
        Assert.Equal(new Vector3(cam.x, cam.y + 10f, cam.z), sky);
    }

    [Fact]
    public void HudPortraitsPowerGlowFuryBlinksAndTheImpactFrameFollowTheMatch()
    {
        Game game = GameRun.StartMatch(5);
        HUD4K hud = (HUD4K)game.m_hud;
        Material portrait = hud.player1.portrait.material;
        Assert.True(portrait.HasProperty("_Sketch_Effect"));
        Assert.Equal(0f, portrait.GetFloat("_Sketch_Effect"));
        Assert.Equal(new Color(2f, 1.2f, 0.2f), hud.player2.powerSlider.material.GetColor("_GlowColor"));

        // A fury level pops its blink in, then the blink pulses.
        Image blink = hud.player1.furyBlinks[0];
        // Power 100 fills the meter. Three frames later the first blink is shown but still scaling
        // up from below 1, and after 30 more frames it rests at full scale.
        game.team1.power = 100;
        Boot.Step(3);
        Assert.True(blink.gameObject.activeSelf);
        Assert.True(blink.transform.localScale.x < 1f);
        Boot.Step(30);
        Assert.Equal(Vector3.one, blink.transform.localScale);
        // Alpha sampled 10 frames apart must differ, which shows the blink keeps pulsing after the
        // pop-in.
        float a = blink.color.a;
        Boot.Step(10);
        Assert.NotEqual(a, blink.color.a);

        Transform ball = game.getBall().transform;
        // CenterPos is the ball's screen position divided by 1920 by 1080, so a ball at pixel
        // (960, 540) gives (0.5, 0.5). Both axes are compared to two decimal places.
        Vector3 screen = Camera.main.WorldToScreenPoint(ball.position);
        Vector2 center = ball.Find("ImpactFrame").GetComponent<VisualEffect>().GetVector2("CenterPos");
        Assert.Equal(screen.x / 1920f, center.x, 2);
        Assert.Equal(screen.y / 1080f, center.y, 2);
    }

    [Fact]
    public void TheTitleLogoGlitchesAndPopsInAsTheMenuDoes()
    {
        GameRun.Start();
        GameRun.Reach(SKMain.State.Intro, 1200);
        Keys.Tap("Return");
        Assert.True(GameRun.StepUntil(() => TitleScreen.Instance != null, 600));
        RawImage logo = TitleScreen.Instance.transform.Find("Logo").GetComponent<RawImage>();
        // The glitch must start within 6 * 60 + 30 = 390 frames and then settle back to exactly
        // zero within 30 more.
        Assert.True(GameRun.StepUntil(() => logo.material.GetFloat("_GlitchAmount") > 0f, 6 * 60 + 30));
        Assert.True(GameRun.StepUntil(() => logo.material.GetFloat("_GlitchAmount") == 0f, 30));

        Transform menu = TitleScreen.Instance.transform.Find("Main Menu");
        Keys.Tap("Return");
        Assert.True(GameRun.StepUntil(() => menu.gameObject.activeSelf, 60));
        // On the first frame it shows, the menu is still part-way in, smaller than full size and
        // partly transparent.
        Assert.True(menu.localScale.x < 1f && menu.GetComponent<CanvasGroup>().alpha < 1f);
        Boot.Step(30);
        Assert.Equal(Vector3.one, menu.localScale);
        Assert.Equal(1f, menu.GetComponent<CanvasGroup>().alpha);

        // Played out, it keeps its out pose.
        menu.GetComponent<UIGameFeelAnimator>().PlayOut();
        // After PlayOut and 30 frames, the scale stays at 0.7 instead of going back to 1.
        Boot.Step(30);
        Assert.Equal(Vector3.one * 0.7f, menu.localScale);
    }

    [Fact]
    public void ACrtTurnOnOffsetsItsOwnMaterialAndATurnOffFromMidwayEndsAtTheRestingOffset()
    {
        GameRun.Start("SmartLight");
        GameObject screen = new GameObject("CRT");
        screen.SetActive(false);
        Image image = screen.AddComponent<Image>();
        // The offset starts at 0 on this shared material, so any non-zero value read from
        // image.material later must come from the animator's own copy.
        Material shared = new Material(Shader.Find("UI/CRT"));
        shared.SetFloat("_RGB_Offset", 0f);
        image.material = shared;
        // Components are added while the object is inactive, so the animator's enable runs only
        // after crtMode is set and SetActive(true) is called.
        screen.AddComponent<UIGameFeelAnimator>().crtMode = UIGameFeelAnimator.CrtMode.TurnOn;
        screen.SetActive(true);
        Boot.Step(10);
        Assert.NotEqual(0f, image.material.GetFloat("_RGB_Offset"));
        Assert.Equal(0f, shared.GetFloat("_RGB_Offset"));

        // Turning off from part-way through the turn-on must end at offset 0 after 30 frames.
        screen.GetComponent<UIGameFeelAnimator>().PlayOut();
        Boot.Step(30);
        Assert.Equal(0f, image.material.GetFloat("_RGB_Offset"));
    }

    [Fact]
    public void LabScenesPlayTheElementEffectsFeedTheCurveOrbitTheLightAndLaunchTheBall()
    {
        GameRun.Start("testVfx");
        VisualEffect vfx = GameObject.Find("ShaderBall").GetComponent<VisualEffect>();
        // Alpha4 raises the bolt flag. Alpha9 then raises the idle fire flag and lowers the bolt
        // flag, so picking one effect clears the other.
        Keys.Tap("Alpha4");
        Boot.Step(2);
        Assert.True(vfx.GetBool("shootBolt"));
        Keys.Tap("Alpha9");
        Boot.Step(2);
        Assert.True(vfx.GetBool("idleFire"));
        Assert.False(vfx.GetBool("shootBolt"));

        GameRun.Start("VFXCurveBufferSlider");
        vfx = GameObject.Find("Curve VFX").GetComponent<VisualEffect>();
        Boot.Step(60);
        // After 60 frames the curve effect must have a position buffer bound and a read index from
        // 13 to 16 inclusive.
        Assert.True(vfx.HasGraphicsBuffer("PositionHistory"));
        Assert.InRange(vfx.GetInt("ReadIndex"), 13, 16);

        GameRun.Start("SmartLight");
        Boot.Step();
        Vector3 light = GameObject.Find("Smart Light").transform.position;
        // After one frame the light must be 3 units from the target, compared to three decimal
        // places.
        Assert.Equal(3f, Vector3.Distance(light, GameObject.Find("Target").transform.position), 3);

        GameRun.Start("BallLauncher");
        Rigidbody ball = GameObject.Find("Ball").GetComponent<Rigidbody>();
        Boot.Step();
        // The ball waits with gravity off until Space. Two frames later gravity is on, it is
        // moving up at 30, it is moving forward along +z, and it has no x motion.
        Assert.False(ball.useGravity);
        Keys.Tap("Space");
        Boot.Step(2);
        Assert.True(ball.useGravity);
        Assert.Equal(-18f, Physics.gravity.y);            // the gravity the launch is computed for
        Assert.Equal(30f, ball.linearVelocity.y, 3);
        Assert.True(ball.linearVelocity.z > 0f && ball.linearVelocity.x == 0f);
    }
}
