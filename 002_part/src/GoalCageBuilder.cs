using UnityEngine;

/// <summary>
/// Creates the goal net / cage with colliders.
/// 4 goalposts, 4 crossbars (2 goal + 2 back), 5 net quads (back + top + bottom + 2 sides).
/// Posts and bars have CapsuleColliders with bouncy material so balls bounce off.
/// Net quads have thin BoxColliders (visual net with soft bounce).
/// </summary>
public static class GoalCageBuilder
{
    /// <summary>
    /// Capsule radius matches the visual cylinder, whose 0.12 X/Z scale on a unit-diameter
    /// primitive gives a 0.06 radius.
    /// </summary>
    const float POST_RADIUS = 0.06f;
    const float NET_THICKNESS = 0.05f;
    /// <summary>
    /// The cage extends along local -X, so the goal face sits at X = 0 and the back curtain at X =
    /// -2.
    /// </summary>
    const float DEPTH = 2f; // back curtain distance from goal face

    /// <summary>
    /// Shared across every cage built; created on the first Build call and reused afterwards.
    /// </summary>
    static PhysicsMaterial postMat;
    static PhysicsMaterial netMat;

    public static GameObject Build(float goalWidth, float goalHeight, Material netMaterial = null)
    {
        // Create physics materials once
        if (postMat == null)
        {
            // Minimum bounce combine means the lower bounciness of ball and post wins, so the ball
            // never rebounds harder than 0.5.
            postMat = new PhysicsMaterial("GoalPost");
            postMat.bounciness = 0.5f;
            postMat.bounceCombine = PhysicsMaterialCombine.Minimum;

            // Net bounciness is far lower than the posts so the ball loses most of its speed
            // against the net.
            netMat = new PhysicsMaterial("GoalNet");
            netMat.bounciness = 0.15f;
            netMat.bounceCombine = PhysicsMaterialCombine.Minimum;
        }

        // Store the visual material for net quads (called before CreateNet calls)
        netVisualMat = netMaterial;

        // The caller owns the returned root and must position and rotate it so local -X points
        // away from the pitch.
        var cage = new GameObject("GoalCage");

        // Posts sit at Z = ±hw, so a 7.32 wide goal puts them at ±3.66.
        float hw = goalWidth / 2f; // half width

        // --- Goalposts (vertical cylinders at 4 corners) ---
        CreatePost(cage, "FrontLeftPost", new Vector3(0f, goalHeight / 2f, -hw), goalHeight);
        // Posts are centred at half height because a capsule is centred on its transform; height
        // 2.44 gives Y = 1.22.
        CreatePost(cage, "FrontRightPost", new Vector3(0f, goalHeight / 2f, hw), goalHeight);
        CreatePost(cage, "BackLeftPost", new Vector3(-DEPTH, goalHeight / 2f, -hw), goalHeight);
        CreatePost(cage, "BackRightPost", new Vector3(-DEPTH, goalHeight / 2f, hw), goalHeight);

        // --- Crossbars ---
        // Goal-face crossbar (horizontal, along Z axis)
        CreateBar(cage, "FrontCrossbar", new Vector3(0f, goalHeight, 0f), goalWidth, 2);
        // Back crossbar
        CreateBar(cage, "BackCrossbar", new Vector3(-DEPTH, goalHeight, 0f), goalWidth, 2);
        // Left side rail (horizontal, along X axis)
        CreateBar(cage, "LeftRail", new Vector3(-DEPTH / 2f, goalHeight, -hw), DEPTH, 0);
        // Right side rail
        CreateBar(cage, "RightRail", new Vector3(-DEPTH / 2f, goalHeight, hw), DEPTH, 0);

        // --- Net quads ---
        // Back net (vertical, at -DEPTH)
        CreateNet(cage, "BackNet", new Vector3(-DEPTH, goalHeight / 2f, 0f), new Vector3(NET_THICKNESS, goalHeight, goalWidth));
        // Top net
        CreateNet(cage, "TopNet", new Vector3(-DEPTH / 2f, goalHeight, 0f), new Vector3(DEPTH, NET_THICKNESS, goalWidth));
        // Bottom net
        CreateNet(cage, "BottomNet", new Vector3(-DEPTH / 2f, 0f, 0f), new Vector3(DEPTH, NET_THICKNESS, goalWidth));
        // Left side net
        CreateNet(cage, "LeftSideNet", new Vector3(-DEPTH / 2f, goalHeight / 2f, -hw), new Vector3(DEPTH, goalHeight, NET_THICKNESS));
        // Right side net
        CreateNet(cage, "RightSideNet", new Vector3(-DEPTH / 2f, goalHeight / 2f, hw), new Vector3(DEPTH, goalHeight, NET_THICKNESS));

        // --- Goal trigger zone ---
        CreateGoalTrigger(cage, goalWidth, goalHeight);

        // --- Goal kick triggers (points 4 and 5 around goal) ---
        CreateGoalKickTriggers(cage, goalWidth, goalHeight);

        // The net visual material stays in the static field until the next Build call replaces it.
        return cage;
    }

    // ---- POST (vertical cylinder) ----
    static void CreatePost(GameObject parent, string name, Vector3 pos, float height)
    {
        var post = new GameObject(name);
        post.transform.SetParent(parent.transform, false);
        post.transform.localPosition = pos;

        // Capsule collider (vertical)
        var cap = post.AddComponent<CapsuleCollider>();
        cap.radius = POST_RADIUS;
        cap.height = height;
        // Direction 1 is the Y axis, matching the upright cylinder.
        cap.direction = 1; // Y axis
        cap.sharedMaterial = postMat;

        // Visual: small white cylinder
        var vis = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        vis.transform.SetParent(post.transform, false);
        // The Unity cylinder primitive is 2 units tall, so Y scale is half the wanted height.
        vis.transform.localScale = new Vector3(0.12f, height / 2f, 0.12f);
        // Only the capsule should collide; the primitive's own collider is removed right away so
        // it takes no part in physics.
        Object.DestroyImmediate(vis.GetComponent<Collider>());
        // Accessing .material creates a per-renderer material instance, one per post.
        vis.GetComponent<Renderer>().material.color = Color.white;
    }

    // ---- CROSSBAR (aligned along axis, no spin) ----
    // axis: 0=X (horizontal along X), 1=Y (vertical up/down), 2=Z (horizontal along Z)
    static void CreateBar(GameObject parent, string name, Vector3 pos, float length, int axis)
    {
        var bar = new GameObject(name);
        bar.transform.SetParent(parent.transform, false);
        bar.transform.localPosition = pos;

        // Align capsule to axis
        switch (axis)
        {
            // Roll 90° about Z turns local Y onto X; case 2 pitches 90° about X so local Y lies
            // along Z. Any other axis keeps Y vertical.
            case 0: bar.transform.localRotation = Quaternion.Euler(0f, 0, 90f); break; // X axis
            case 2: bar.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); break; // Z axis
        }

        var cap = bar.AddComponent<CapsuleCollider>();
        cap.radius = POST_RADIUS;
        cap.height = length;
        // The capsule always runs along local Y; the bar's rotation, not the direction, picks the
        // world axis.
        cap.direction = 1; // Capsule long axis is local Y (= bar direction)
        cap.sharedMaterial = postMat;

        // Visual
        var vis = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
        vis.transform.SetParent(bar.transform, false);
        // Same half-length scale as posts, since the cylinder primitive is 2 units long.
        vis.transform.localScale = new Vector3(0.12f, length / 2f, 0.12f);
        Object.DestroyImmediate(vis.GetComponent<Collider>());
        vis.GetComponent<Renderer>().material.color = Color.white;
    }

    // ---- NET QUAD (thin box with net material) ----
    static void CreateNet(GameObject parent, string name, Vector3 pos, Vector3 size)
    {
        var net = new GameObject(name);
        net.transform.SetParent(parent.transform, false);
        net.transform.localPosition = pos;

        // Box collider for soft bounce
        var box = net.AddComponent<BoxCollider>();
        // Size is in the net's local space; the thin dimension is NET_THICKNESS and decides the
        // visual orientation below.
        box.size = size;
        box.sharedMaterial = netMat;

        // Visual quad (thin plane that faces the direction of the net)
        if (netVisualMat != null)
        {
            // Without a net material only the invisible collider is built.
            var vis = GameObject.CreatePrimitive(PrimitiveType.Quad);
            vis.name = "NetVisual";
            vis.transform.SetParent(net.transform, false);

            // Remove the MeshCollider that Quad primitive adds
            Object.DestroyImmediate(vis.GetComponent<Collider>());

            // Orient quad to face the net plane normal
            // Back net: normal is X (default Quad faces +Z, rotate to face +X)
            // Top/bottom net: normal is Y (rotate to face up/down)
            // Side nets: normal is Z (default Quad already faces +Z)

            // Detect net orientation by size
            if (size.x <= size.y && size.x <= size.z)
            {
                // Back net: thin in X
                vis.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
                // After the 90° Y turn the quad's width runs along Z and its height along Y.
                vis.transform.localScale = new Vector3(size.z, size.y, 1f);
            }
            else if (size.y <= size.x && size.y <= size.z)
            {
                // Top/bottom net: thin in Y
                vis.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
                // After the 90° X pitch the quad's height runs along Z, so size.z goes into the Y
                // scale.
                vis.transform.localScale = new Vector3(size.x, size.z, 1f);
            }
            else
            {
                // Side nets: thin in Z (Quad default orientation)
                vis.transform.localScale = new Vector3(size.x, size.y, 1f);
            }

            // Apply net material
            vis.GetComponent<Renderer>().material = netVisualMat;
            // Shadows off so the thin net quads cast no solid shadow.
            vis.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Create a BackFace quad so the net is visible from both sides
            var backFace = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // A quad renders one side only, so a second quad turned 180° shows the net from inside
            // the cage.
            backFace.name = "NetVisualBack";
            backFace.transform.SetParent(net.transform, false);
            Object.DestroyImmediate(backFace.GetComponent<Collider>());
            // Same orientation as front, but turned 180° around the quad's local Y
            // so the quad faces the opposite direction
            backFace.transform.localRotation = vis.transform.localRotation * Quaternion.Euler(0f, 180f, 0f);
            backFace.transform.localScale = vis.transform.localScale;
            backFace.GetComponent<Renderer>().material = netVisualMat;
            backFace.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    /// <summary>
    /// Must be assigned before any CreateNet call, because CreateNet reads it instead of taking a
    /// parameter.
    /// </summary>
    static Material netVisualMat; // set by Build() before CreateNet calls

    // ---- GOAL TRIGGER ----
    static void CreateGoalTrigger(GameObject parent, float width, float height)
    {
        var trigger = new GameObject("GoalTrigger");
        trigger.transform.SetParent(parent.transform, false);
        // Centred at X = -1 with depth 2, the trigger fills the cage from the goal line to the
        // back net.
        trigger.transform.localPosition = new Vector3(-1f, height / 2f, 0f);
        // Layer 8 must exist in the project's layer setup for goal detection to pick this up.
        trigger.layer = 8; // Goal layer

        var box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // Covers the full mouth, so a ball is inside only after fully crossing X = 0 into the cage
        // depth.
        box.size = new Vector3(2f, height, width);
    }

    // ---- GOAL KICK TRIGGERS (points 4 and 5 around goal) ----
    static void CreateGoalKickTriggers(GameObject parent, float goalWidth, float goalHeight)
    {
        // Each side zone takes half of what remains of the pitch width; for a 68 wide pitch and a
        // 7.32 goal that is 30.34.
        float penaltyAreaHalfWidth = (Game.PITCH_SIZE.y - goalWidth) / 2f;
        float triggerHeight = 10f; // tall enough to catch any free ball
        float hw = goalWidth / 2f;

        // Point 4: left wing of goal area (-Z side)
        var lt = new GameObject("GoalKickTrigger");
        lt.transform.SetParent(parent.transform, false);
        // Centred at hw plus half its width, so the zone starts right at the post and runs
        // outward.
        lt.transform.localPosition = new Vector3(-1f, triggerHeight / 2f, -(hw + penaltyAreaHalfWidth / 2f));
        var ltBox = lt.AddComponent<BoxCollider>();
        ltBox.isTrigger = true;
        ltBox.size = new Vector3(2f, triggerHeight, penaltyAreaHalfWidth);
        // Layer 9 separates goal-kick zones from the goal layer 8.
        lt.layer = 9; // GoalKickZone

        // Point 5: right wing of goal area (+Z side)
        var rt = new GameObject("GoalKickTrigger");
        rt.transform.SetParent(parent.transform, false);
        rt.transform.localPosition = new Vector3(-1f, triggerHeight / 2f, hw + penaltyAreaHalfWidth / 2f);
        var rtBox = rt.AddComponent<BoxCollider>();
        rtBox.isTrigger = true;
        rtBox.size = new Vector3(2f, triggerHeight, penaltyAreaHalfWidth);
        rt.layer = 9; // GoalKickZone

        // Back trigger: spans behind goal above height (corner case)
        var bt = new GameObject("GoalKickTrigger");
        bt.transform.SetParent(parent.transform, false);
        // If goalHeight is 10 or more this height is zero or negative and the box has no volume.
        float backTriggerHeight = triggerHeight - goalHeight;
        // Stacked on the goal trigger, so a ball passing over the crossbar lands in a goal-kick
        // zone instead.
        bt.transform.localPosition = new Vector3(-1f, goalHeight + backTriggerHeight / 2f, 0f);
        var btBox = bt.AddComponent<BoxCollider>();
        btBox.isTrigger = true;
        btBox.size = new Vector3(2f, backTriggerHeight, goalWidth);
        bt.layer = 9; // GoalKickZone
    }
}
