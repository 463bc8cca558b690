/*
 * Registers builder functions for the match's "gameplay" Addressables, each of which assembles its
 * object hierarchy in code rather than loading authored art. The HUD builder is the largest: it
 * builds the canvas, then calls BuildPlayerData twice with a side sign of -1 or 1 so player one's
 * layout is mirrored for player two. BuildPlayerData composes the small helpers, where UI makes a
 * positioned RectTransform child, UIImage and Text add a component to it, and Bar sets a fill on a
 * UIImage. Cursor, ball, wall and pitch builders share Mesh, which wraps a Unity primitive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using UnityEngine.VFX;

/// <summary>
/// The Addressables the match loads with label "gameplay" (Assets.Preload).
/// </summary>
static partial class GameplayPrefabs
{
    [AssetRegistration]
    static void Register()
    {
        AssetRegistry.Addressable("HUD", BuildHud, "gameplay");
        AssetRegistry.Addressable("Ball", BuildBall, "gameplay");
        AssetRegistry.Addressable("Direction Selector", BuildDirectionSelector, "gameplay");
        AssetRegistry.Addressable("Ground Cross", BuildGroundCross, "gameplay");
        AssetRegistry.Addressable("Generic Wall", BuildGenericWall, "gameplay");
        AssetRegistry.Addressable("Soccer Pitch", BuildSoccerPitch, "gameplay");
        AssetRegistry.Addressable("Cursor", BuildCursor, "gameplay");
        // The net material is built inline from the URP Lit shader and renamed to match its key.
        AssetRegistry.Addressable("Goal Net Material", () => new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Goal Net Material" }, "gameplay");
    }

    // ---- HUD ----

    static GameObject BuildHud()
    {
        // The RectTransform is added at creation so every child placed by UI can use
        // anchoredPosition.
        GameObject go = new GameObject("HUD", typeof(RectTransform));
        go.AddComponent<Canvas>();
        HUD4K hud = go.AddComponent<HUD4K>();

        // The side sign mirrors each layout: P1's root lands at (-600, 440) and P2's at (600,
        // 440).
        hud.player1 = BuildPlayerData(go.transform, "P1", -1);
        hud.player2 = BuildPlayerData(go.transform, "P2", 1);
        hud.tmpTimer = Text(go.transform, "Timer", new Vector2(0, 480), "100");
        hud.tmpMainLabel = Text(go.transform, "MainLabel", Vector2.zero, "");

        // The radar sits at the bottom centre; its dots and ball are its children, so their
        // positions are relative to the radar rather than the canvas.
        Image radar = UIImage(go.transform, "Radar", "hud_radar", new Vector2(0, -440));
        radar.rectTransform.sizeDelta = new Vector2(300, 180);
        hud.radar = radar.rectTransform;
        hud.radarDotTeam1 = UIImage(radar.transform, "RadarDotT1", "hud_radar_dot_t1", Vector2.zero);
        // Both team dots start hidden, while the ball marker stays visible.
        hud.radarDotTeam1.gameObject.SetActive(false);
        hud.radarDotTeam2 = UIImage(radar.transform, "RadarDotT2", "hud_radar_dot_t2", Vector2.zero);
        hud.radarDotTeam2.gameObject.SetActive(false);
        hud.radarBall = UIImage(radar.transform, "RadarBall", "hud_radar_ball", Vector2.zero);
        return go;
    }

    // side: -1 = left of the screen (player one), 1 = right.
    static HUDPlayerData BuildPlayerData(Transform hud, string name, int side)
    {
        // Child offsets below are relative to this root, so for P1 (side -1) the portrait lands at
        // x -260, on the outer side of the root.
        Transform root = UI(hud, name, new Vector2(side * 600, 440));
        string p = name.ToLower();
        HUDPlayerData data = new HUDPlayerData();
        data.portrait = UIImage(root, "Portrait", "hud_portrait", new Vector2(side * 260, 0));
        data.portrait.gameObject.AddComponent<HUDPortrait>();
        data.flag = UIImage(root, "Flag", "hud_flag", new Vector2(side * 180, 40));
        data.name = Text(root, "Name", new Vector2(side * 60, 40), "");
        // The red and yellow life bars share one position and both start full, so they overlap.
        data.respectRed = Bar(root, "LifeRed", "hud_life_red", new Vector2(0, 0), 1f);
        data.respectYellow = Bar(root, "LifeYellow", "hud_life_yellow", new Vector2(0, 0), 1f);
        // The power bar starts empty, with a fill of 0.
        data.powerSlider = Bar(root, "Power", "hud_power_fill", new Vector2(0, -40), 0f);
        // The bar's glow, written into its material every frame.
        data.powerSlider.material = PowerMaterial();
        // Slot 0 of each name array pairs a shader property with the value in dynamicColor0 or
        // dynamicFloat0, and colour channels above 1 make the glow brighter than plain white.
        AutomaticShaderControl glow = data.powerSlider.gameObject.AddComponent<AutomaticShaderControl>();
        glow.dynamicColorNames[0] = "_GlowColor";
        glow.dynamicColor0 = new Color(2f, 1.2f, 0.2f);
        glow.dynamicFloatNames[0] = "_GlowStrength";
        glow.dynamicFloat0 = 1.5f;
        data.furyLevels = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            // The four fury level images share one position on the opposite side from the
            // portrait, at x 200 for P1 and -200 for P2.
            data.furyLevels[i] = UIImage(root, "FuryLevel" + i, "hud_fury_level" + i, new Vector2(-side * 200, -40));
        }
        data.furyBlinks = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // Blinks step 40 units inward per index: for P2 (side 1) they sit at x -150, -110 and
            // -70, and their names count from 1.
            data.furyBlinks[i] = UIImage(root, "FuryBlink" + (i + 1), "hud_fury_blink" + (i + 1), new Vector2(-side * (150 - i * 40), -70));
            // Pops in when its level is reached, then blinks.
            UIGameFeelAnimator feel = data.furyBlinks[i].gameObject.AddComponent<UIGameFeelAnimator>();
            feel.fadeMode = UIGameFeelAnimator.FadeMode.GraphicColorAlpha;
            feel.idleAlphaPulse = true;
            feel.idleAlphaMin = 0.3f;
            feel.idleAlphaSpeed = 8f;
        }
        // Called only after every field of the data has been filled in.
        data.setPower(0);
        return data;
    }

    static Material PowerMaterial()
    {
        // The glow starts black at strength 0, so the bar shows no glow until the component writes
        // its values.
        Material m = new Material(Shader.Find("UI/Default")) { name = "hud_power" };
        m.SetColor("_GlowColor", Color.black);
        m.SetFloat("_GlowStrength", 0f);
        return m;
    }

    static Transform UI(Transform parent, string name, Vector2 pos)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        // Passing false keeps the new object's local layout instead of preserving a world
        // position.
        go.transform.SetParent(parent, false);
        go.GetComponent<RectTransform>().anchoredPosition = pos;
        return go.transform;
    }

    static Image UIImage(Transform parent, string name, string sprite, Vector2 pos)
    {
        Image img = UI(parent, name, pos).gameObject.AddComponent<Image>();
        // Resources.Load returns null for a missing sprite, which leaves the Image without a
        // sprite rather than failing.
        img.sprite = Resources.Load<Sprite>(sprite);
        return img;
    }

    static Image Bar(Transform parent, string name, string sprite, Vector2 pos, float fill)
    {
        Image img = UIImage(parent, name, sprite, pos);
        img.fillAmount = fill;
        return img;
    }

    static TextMeshProUGUI Text(Transform parent, string name, Vector2 pos, string text)
    {
        TextMeshProUGUI t = UI(parent, name, pos).gameObject.AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // ---- Cursor over a controlled player ----

    static GameObject BuildCursor()
    {
        GameObject go = new GameObject("Cursor");
        Cursor cursor = go.AddComponent<Cursor>();
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.SetParent(go.transform, false);
        // World space lets the cursor's text and arrow hang in the scene above the player rather
        // than on the screen.
        canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        cursor.text = Text(canvas.transform, "Text", Vector2.zero, "");
        cursor.arrow = UIImage(canvas.transform, "Arrow", "cursor_arrow", new Vector2(0, -40));
        // The shoot image is created hidden, and no cursor field refers to it.
        UIImage(canvas.transform, "Shoot", "cursor_shoot", Vector2.zero).gameObject.SetActive(false);
        GameObject arrowMesh = Mesh("ArrowMesh", PrimitiveType.Cube);
        arrowMesh.transform.SetParent(go.transform, false);
        // Scaling the cube to 0.6 by 0.05 by 0.2 flattens it into a thin arrow slab.
        arrowMesh.transform.localScale = new Vector3(0.6f, 0.05f, 0.2f);
        cursor.arrowMesh = arrowMesh.transform;
        // Only the arrow mesh's renderer is listed for colouring.
        cursor.coloredRenderers = new Renderer[] { arrowMesh.GetComponent<Renderer>() };
        return go;
    }

    // ---- Ball and pitch props ----

    static GameObject BuildBall()
    {
        GameObject go = Mesh("Ball", PrimitiveType.Sphere);
        // Unity's sphere primitive is 1 unit across, so this gives a ball 0.27 units in diameter.
        go.transform.localScale = Vector3.one * 0.27f;
        Ball ball = go.AddComponent<Ball>();
        ball.neutralElement = ElementData.Neutral;
        GameObject shaderBall = new GameObject("ShaderBall");
        shaderBall.transform.SetParent(go.transform, false);
        shaderBall.AddComponent<VisualEffect>();
        // The impact frame effect, centred on the ball on screen.
        GameObject impactFrame = new GameObject("ImpactFrame");
        impactFrame.transform.SetParent(go.transform, false);
        // The effect on the same object is handed to ImpactFramePosition as the graph it drives.
        impactFrame.AddComponent<ImpactFramePosition>().vfxGraph = impactFrame.AddComponent<VisualEffect>();
        return go;
    }

    static GameObject BuildDirectionSelector()
    {
        GameObject go = new GameObject("Direction Selector");
        go.AddComponent<DirectionSelector>();
        return go;
    }

    static GameObject BuildGroundCross()
    {
        GameObject go = new GameObject("Ground Cross");
        go.AddComponent<GroundCross>();
        return go;
    }

    static GameObject BuildGenericWall()
    {
        GameObject go = Mesh("Generic Wall", PrimitiveType.Cube);
        go.AddComponent<GenericWall>();
        return go;
    }

    static GameObject BuildSoccerPitch()
    {
        GameObject go = Mesh("Soccer Pitch", PrimitiveType.Plane);
        go.AddComponent<SoccerPitch>();
        return go;
    }

    static GameObject Mesh(string name, PrimitiveType type)
    {
        // CreatePrimitive adds a mesh filter, a renderer and a matching collider, so each prop
        // built here has a collider.
        GameObject go = GameObject.CreatePrimitive(type);
        go.name = name;
        return go;
    }
}
