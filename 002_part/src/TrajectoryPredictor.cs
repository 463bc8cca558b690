/*
 * Precomputes a ball flight by repeatedly stepping DeterministicBallSim at a fixed timeStep,
 * storing position, velocity, rotation and events per frame, then plays it back by writing one
 * stored frame per Tick onto the tracked Ball. Init must run first; it sizes the buffers and
 * builds visuals. Predict then fills frames until the first ground contact and starts playback,
 * and each Tick extends the prediction by up to maxStepsPerFrame frames. Each Tick also recomputes
 * where the remaining path crosses each goal line and goalkeeper line, and moves the ground-cross
 * marker. Clear stops playback and hides every visual.
 */
using UnityEngine;

public class TrajectoryPredictor : MonoBehaviour
{
    [Header("Prediction")]
    public int frameCount = 500;
    public int maxStepsPerFrame = 120;

    /// <summary>
    /// Seconds per predicted frame, roughly 1/60. It is used both for simulation steps and for
    /// turning frame indices into seconds.
    /// </summary>
    public float timeStep = 0.016666668f;

    [Header("Display")]
    public bool showTrajectory = false;
    public float sphereRadius = 0.06f;
    public Color trajectoryColor = new Color(0.3f, 0.5f, 1f);

    /// <summary>
    /// These are parallel per-frame buffers, and only indices below predictedFrames belong to the
    /// current prediction.
    /// </summary>
    public Vector3[] positions { get; private set; }
    public Vector3[] velocities { get; private set; }
    public Quaternion[] rotations { get; private set; }
    public DeterministicBallSim.BallEvent[] ballEvents { get; private set; }
    public int[] ballEventSides { get; private set; }
    /// <summary>
    /// -1 means no ground contact found yet. Otherwise it is the first frame after frame 0 at or
    /// below height 0.25.
    /// </summary>
    public int groundHitFrame { get; private set; }
    public Vector3 groundHitPosition { get; private set; }

    /// <summary>
    /// Index of the next stored frame to apply to the ball.
    /// </summary>
    internal int playbackFrame;
    public int predictedFrames { get; internal set; }
    internal float streamSpinAngle;
    internal float streamSpinLeft;

    /// <summary>
    /// Carries the simulation state between AdvancePrediction calls, so later steps continue from
    /// the last computed frame.
    /// </summary>
    internal DeterministicBallSim.State simState;
    private DeterministicBallSim.Geometry simGeometry;
    private GameObject[] displaySpheres;
    private Material sphereMaterial;
    /// <summary>
    /// These materials are created at runtime, so they are kept here for OnDestroy to free.
    /// </summary>
    private readonly System.Collections.Generic.List<Material> markerMaterials = new System.Collections.Generic.List<Material>();
    private Ball trackedBall;
    private bool initialized = false;

    public void SetGroundHitState(int frame, Vector3 position)
    {
        groundHitFrame = frame;
        groundHitPosition = position;
    }

    public bool isPlayingTrajectory { get; internal set; } = false;
    /// <summary>
    /// Below this speed at the current frame, the ground cross is hidden.
    /// </summary>
    private const float GROUND_CROSS_MIN_SPEED = 2f;

    /// <summary>
    /// Sets up the per-frame buffers, the collision geometry built from the half pitch size and
    /// goal dimensions, and the scene visuals. Predict does nothing until this has run.
    /// </summary>
    public void Init(Ball sourceBall)
    {
        positions = new Vector3[frameCount];
        velocities = new Vector3[frameCount];
        rotations = new Quaternion[frameCount];
        ballEvents = new DeterministicBallSim.BallEvent[frameCount];
        ballEventSides = new int[frameCount];
        trackedBall = sourceBall;

        float goalWidth = Game.Instance.GOAL_WIDTH;
        float goalHeight = Game.Instance.GOAL_HEIGHT;
        simGeometry = DeterministicBallSim.BuildGeometry(Game.PITCH_SIZE.x / 2f, Game.PITCH_SIZE.y / 2f, goalWidth, goalHeight);

        EnsureGroundMaterial();
        CreateDisplaySpheres();
        CreateIntersectionMarkers();

        initialized = true;
    }

    /// <summary>
    /// Only gives the ground's BoxCollider a friction-0.6, zero-bounce material when it has none,
    /// so an existing material is kept.
    /// </summary>
    private void EnsureGroundMaterial()
    {
        GameObject ground = GameObject.Find("Ground");
        if (ground == null) return;
        BoxCollider groundCol = ground.GetComponent<BoxCollider>();
        if (groundCol == null || groundCol.sharedMaterial != null) return;

        PhysicsMaterial groundMat = new PhysicsMaterial("GroundMaterial");
        groundMat.dynamicFriction = 0.6f;
        groundMat.staticFriction = 0.6f;
        groundMat.bounciness = 0f;
        groundMat.frictionCombine = PhysicsMaterialCombine.Average;
        groundMat.bounceCombine = PhysicsMaterialCombine.Average;
        groundCol.sharedMaterial = groundMat;
    }

    private void CreateDisplaySpheres()
    {
        // This single transparent unlit material, at alpha 0.4, is shared by every sphere.
        sphereMaterial = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        sphereMaterial.SetFloat("_Surface", 1);
        sphereMaterial.SetFloat("_Blend", 0);
        sphereMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        sphereMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        sphereMaterial.SetInt("_ZWrite", 0);
        sphereMaterial.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        sphereMaterial.color = new Color(trajectoryColor.r, trajectoryColor.g, trajectoryColor.b, 0.4f);

        GameObject parentObj = new GameObject("Trajectory");
        parentObj.transform.SetParent(transform, false);
        displaySpheres = new GameObject[frameCount];
        for (int i = 0; i < frameCount; i++)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = $"TrajPoint_{i}";
            go.transform.SetParent(parentObj.transform, false);
            go.transform.localScale = Vector3.one * sphereRadius * 2f;
            // Removes the collider so the markers never take part in physics.
            Destroy(go.GetComponent<Collider>());

            Renderer r = go.GetComponent<Renderer>();
            r.material = sphereMaterial;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;

            // Spheres start hidden; AdvancePrediction reveals one per computed frame when
            // showTrajectory is set.
            go.SetActive(false);
            displaySpheres[i] = go;
        }
    }

    private void CreateIntersectionMarkers()
    {
        // Index 0 serves the negative-x end and team1, and index 1 serves the positive-x end and
        // team2, matching ComputeIntersections.
        for (int i = 0; i < 2; i++)
        {
            goalMarkers[i] = Create3DCross($"GoalIntersection_T{i + 1}", Color.red, 0.4f);
            keeperMarkers[i] = Create3DCross($"KeeperIntersection_T{i + 1}", Color.yellow, 0.3f);
        }
    }

    /// <summary>
    /// Builds an X out of two local-space line renderers along the YZ diagonals, each 2*size long,
    /// so the cross faces along the x axis toward the goal lines.
    /// </summary>
    private GameObject Create3DCross(string name, Color color, float size)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(transform, false);
        obj.SetActive(false);

        Material mat = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
        mat.SetFloat("_Surface", 1);
        mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        mat.SetInt("_ZWrite", 0);
        mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        mat.color = new Color(color.r, color.g, color.b, 0.8f);
        markerMaterials.Add(mat);

        Vector3[] dirs = {
            new Vector3(0, 1, 1).normalized,
            new Vector3(0, 1, -1).normalized
        };

        foreach (var d in dirs)
        {
            GameObject line = new GameObject("Line");
            line.transform.SetParent(obj.transform);
            var lr = line.AddComponent<LineRenderer>();
            lr.material = mat;
            lr.startWidth = lr.endWidth = 0.04f;
            lr.positionCount = 2;
            lr.useWorldSpace = false;
            lr.SetPosition(0, d * -size);
            lr.SetPosition(1, d * size);
        }
        return obj;
    }

    private void ComputeIntersections()
    {
        Game game = Game.Instance;
        if (game == null || game.team1 == null || game.team2 == null) return;

        float pitchHalfX = Game.PITCH_SIZE.x / 2f;
        float goalLineX1 = -pitchHalfX + 0.3f;
        float goalLineX2 = pitchHalfX - 0.3f;

        SoccerPlayer keeper1 = game.team1.getGoalKeeper();
        SoccerPlayer keeper2 = game.team2.getGoalKeeper();
        float kLineX1 = keeper1 != null ? keeper1.transform.position.x : goalLineX1;
        float kLineX2 = keeper2 != null ? keeper2.transform.position.x : goalLineX2;

        float[] goalLines = { goalLineX1, goalLineX2 };
        float[] keeperLines = { kLineX1, kLineX2 };

        for (int t = 0; t < 2; t++)
        {
            intersectsGoal[t] = false;
            intersectsKeeper[t] = false;
        }

        int safeCount = Mathf.Min(predictedFrames, frameCount);
        int startF = Mathf.Max(0, playbackFrame);
        // Frames are taken in pairs f and f+1, so the loop stops one short of the last valid
        // frame.
        for (int f = startF; f < safeCount - 1; f++)
        {
            Vector3 p1 = positions[f];
            Vector3 p2 = positions[f + 1];

            for (int t = 0; t < 2; t++)
            {
                float gLine = goalLines[t];
                float kLine = keeperLines[t];

                bool gCrossed = t == 0 ? (p1.x >= gLine && p2.x <= gLine) : (p1.x <= gLine && p2.x >= gLine);
                bool kCrossed = t == 0 ? (p1.x >= kLine && p2.x <= kLine) : (p1.x <= kLine && p2.x >= kLine);

                // A goal crossing also needs the earlier point at or above height 0; only the
                // first crossing per end is kept.
                if (!intersectsGoal[t] && gCrossed && p1.y >= 0f)
                {
                    float dx = Mathf.Abs(p2.x - p1.x);
                    // Fraction of the step before the line. For example, p1.x=-52, p2.x=-53 and a
                    // line at -52.2 give mu=0.2, so the point lies 20% from p1. Its time,
                    // (f+0.2-playbackFrame)*timeStep, is in seconds from the current playback
                    // frame.
                    float goalMu = Mathf.Abs(p1.x - gLine) / dx;
                    intersectsGoal[t] = true;
                    goalIntersectionPos[t] = Vector3.Lerp(p1, p2, goalMu);
                    goalIntersectionPos[t].x = gLine;
                    goalIntersectionTime[t] = (f + goalMu - playbackFrame) * timeStep;
                }
                if (!intersectsKeeper[t] && kCrossed)
                {
                    float dx = Mathf.Abs(p2.x - p1.x);
                    // Near-vertical steps are skipped to avoid dividing by almost zero; because
                    // this is the last check in the loop body, continue simply moves on to the
                    // next end.
                    if (dx < 0.001f) continue;
                    float kMu = Mathf.Abs(p1.x - kLine) / dx;
                    intersectsKeeper[t] = true;
                    keeperIntersectionPos[t] = Vector3.Lerp(p1, p2, kMu);
                    keeperIntersectionPos[t].x = kLine;
                    keeperIntersectionTime[t] = (f + kMu - playbackFrame) * timeStep;
                }
            }

        }

        for (int t = 0; t < 2; t++)
        {
            // Markers are shown only while showTrajectory is on; otherwise they stay hidden even
            // when a crossing exists.
            if (intersectsGoal[t] && showTrajectory)
            {
                goalMarkers[t].SetActive(true);
                goalMarkers[t].transform.position = goalIntersectionPos[t];
            }
            else
            {
                goalMarkers[t].SetActive(false);
            }

            if (intersectsKeeper[t] && showTrajectory)
            {
                keeperMarkers[t].SetActive(true);
                keeperMarkers[t].transform.position = keeperIntersectionPos[t];
            }
            else
            {
                keeperMarkers[t].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts a fresh prediction from the given position and velocity, keeping the tracked ball's
    /// current rotation. It computes frames until the first ground contact or a full buffer,
    /// whichever comes first, then restarts playback at frame 0. The loop is bounded by frameCount,
    /// and Tick fills in the remaining frames.
    /// </summary>
    public void Predict(Vector3 position, Vector3 velocity, float spinAngle = 0f, float spinDuration = 0f)
    {
        if (!initialized) return;

        simState = new DeterministicBallSim.State
        {
            position = position,
            velocity = velocity,
            rotation = trackedBall != null ? trackedBall.transform.rotation : Quaternion.identity,
            spinAngle = spinAngle,
            spinTimeLeft = spinDuration
        };

        streamSpinAngle = spinAngle;
        streamSpinLeft = spinDuration;

        predictedFrames = 0;
        groundHitFrame = -1;
        groundHitPosition = Vector3.zero;

        for (int i = 0; i < frameCount; i++)
            displaySpheres[i].SetActive(false);

        while (predictedFrames < frameCount && groundHitFrame < 0)
            AdvancePrediction();

        StartPlayback();
    }

    /// <summary>
    /// Does nothing once the buffer is full. Otherwise it writes the next simulated step at index
    /// predictedFrames.
    /// </summary>
    private void AdvancePrediction()
    {
        if (predictedFrames >= frameCount) return;

        int frame = predictedFrames;

        simState = DeterministicBallSim.Step(simState, simGeometry, timeStep);

        positions[frame] = simState.position;
        velocities[frame] = simState.velocity;
        rotations[frame] = simState.rotation;
        ballEvents[frame] = simState.ballEvent;
        ballEventSides[frame] = simState.ballEventSide;

        // Frame 0 never counts as ground contact, even if it starts at or below height 0.25.
        if (groundHitFrame < 0 && frame > 0 && positions[frame].y <= 0.25f)
        {
            groundHitFrame = frame;
            groundHitPosition = new Vector3(positions[frame].x, 0f, positions[frame].z);
        }

        if (showTrajectory)
        {
            displaySpheres[frame].SetActive(true);
            displaySpheres[frame].transform.position = positions[frame];
        }

        predictedFrames++;
    }

    private void StartPlayback()
    {
        playbackFrame = 0;
        isPlayingTrajectory = true;
    }

    public void StopPlayback()
    {
        if (!isPlayingTrajectory) return;
        isPlayingTrajectory = false;
        HideGroundCross();
    }

    /// <summary>
    /// Unlike StopPlayback, this also hides the ground cross when playback was not running.
    /// </summary>
    private void StopPlaybackSilent()
    {
        isPlayingTrajectory = false;
        HideGroundCross();
    }

    private void HideGroundCross()
    {
        if (trackedBall != null && trackedBall.m_groundCross != null)
            trackedBall.m_groundCross.gameObject.SetActive(false);
    }

    /// <summary>
    /// Advances playback by one stored frame per call. While someone owns the ball, it only hides
    /// the ground cross and returns; playback stays active and resumes at the same frame.
    /// </summary>
    public void Tick()
    {
        if (!isPlayingTrajectory || trackedBall == null) return;

        if (Game.Instance.getBallOwner() != null)
        {
            HideGroundCross();
            return;
        }

        {
            // This extends the prediction. For example, if the ground hit fell at frame 40 (41
            // frames), a tick with 120 steps brings the buffer to 161 frames, and
            // AdvancePrediction stops at frameCount.
            for (int s = 0; s < maxStepsPerFrame; s++)
                AdvancePrediction();
        }

        // Runs before playbackFrame moves, so crossing times are measured from the frame about to
        // be applied.
        ComputeIntersections();

        if (playbackFrame < predictedFrames)
        {
            trackedBall.m_position = positions[playbackFrame];
            trackedBall.transform.position = positions[playbackFrame];
            trackedBall.transform.rotation = rotations[playbackFrame];
            trackedBall.m_velocity = velocities[playbackFrame];
            UpdateGroundCrossFromFrame(playbackFrame);
            playbackFrame++;
        }
        // Once every frame of a full buffer has played, the ball stays pinned at the last position
        // with zero velocity on every later tick, while isPlayingTrajectory stays true.
        if (playbackFrame >= predictedFrames && predictedFrames >= frameCount)
        {
            trackedBall.m_position = positions[predictedFrames - 1];
            trackedBall.transform.position = positions[predictedFrames - 1];
            trackedBall.transform.rotation = rotations[predictedFrames - 1];
            trackedBall.m_velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Places the cross at height 0.1 above the first frame, from fromFrame onward, whose height is
    /// at most 0.25. It hides the cross when no such frame exists or when the speed at fromFrame is
    /// below the threshold.
    /// </summary>
    private void UpdateGroundCrossFromFrame(int fromFrame)
    {
        if (trackedBall == null || trackedBall.m_groundCross == null) return;

        if (fromFrame < predictedFrames && velocities[fromFrame].magnitude < GROUND_CROSS_MIN_SPEED)
        {
            HideGroundCross();
            return;
        }

        int safeCount = Mathf.Min(predictedFrames, frameCount);
        for (int f = fromFrame; f < safeCount; f++)
        {
            if (positions[f].y <= 0.25f)
            {
                trackedBall.m_groundCross.gameObject.SetActive(true);
                trackedBall.m_groundCross.transform.position = new Vector3(positions[f].x, 0.1f, positions[f].z);
                return;
            }
        }
        trackedBall.m_groundCross.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting predictedFrames to 0 makes every stored frame invalid, even though the array
    /// contents stay in place.
    /// </summary>
    public void Clear()
    {
        StopPlaybackSilent();
        predictedFrames = 0;

        if (displaySpheres != null)
        {
            for (int i = 0; i < displaySpheres.Length; i++)
                displaySpheres[i].SetActive(false);
        }

        if (trackedBall != null && trackedBall.m_groundCross != null)
            trackedBall.m_groundCross.gameObject.SetActive(false);

        for (int t = 0; t < 2; t++)
        {
            intersectsGoal[t] = false;
            intersectsKeeper[t] = false;
            if (goalMarkers[t] != null) goalMarkers[t].SetActive(false);
            if (keeperMarkers[t] != null) keeperMarkers[t].SetActive(false);
        }
    }

    /// <summary>
    /// Index 0 is the negative-x end and index 1 the positive-x end. Times are seconds from the
    /// playback frame at the moment of the last scan.
    /// </summary>
    public bool[] intersectsGoal { get; private set; } = new bool[2];
    public Vector3[] goalIntersectionPos { get; private set; } = new Vector3[2];
    public float[] goalIntersectionTime { get; private set; } = new float[2];

    public bool[] intersectsKeeper { get; private set; } = new bool[2];
    public Vector3[] keeperIntersectionPos { get; private set; } = new Vector3[2];
    public float[] keeperIntersectionTime { get; private set; } = new float[2];

    private GameObject[] goalMarkers = new GameObject[2];
    private GameObject[] keeperMarkers = new GameObject[2];

    /// <summary>
    /// Team 0 is labelled at the bottom left and team 1 at the bottom right, with the keeper time
    /// drawn one line above the goal time.
    /// </summary>
    private void OnGUI()
    {
        if (!showTrajectory || !isPlayingTrajectory) return;

        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.fontSize = 28;
        style.fontStyle = FontStyle.Bold;

        float labelWidth = 250f;
        float lineHeight = 35f;
        float bottomMargin = 120f;

        for (int t = 0; t < 2; t++)
        {
            bool isRight = t == 1;
            float x = isRight ? Screen.width - labelWidth - 10 : 10;
            style.alignment = isRight ? TextAnchor.MiddleRight : TextAnchor.MiddleLeft;
            float y = Screen.height - bottomMargin;

            if (intersectsGoal[t])
            {
                style.normal.textColor = Color.red;
                GUI.Label(new Rect(x, y - lineHeight, labelWidth, lineHeight), $"GOAL: {goalIntersectionTime[t]:F2}s", style);
            }
            if (intersectsKeeper[t])
            {
                style.normal.textColor = Color.yellow;
                GUI.Label(new Rect(x, y - lineHeight * 2, labelWidth, lineHeight), $"GK: {keeperIntersectionTime[t]:F2}s", style);
            }
        }
    }

    /// <summary>
    /// Out-of-range frames return Vector3.zero, which cannot be told apart from a real position at
    /// the origin.
    /// </summary>
    public Vector3 GetPositionAtFrame(int frame)
    {
        if (positions == null || frame < 0 || frame >= predictedFrames)
            return Vector3.zero;
        return positions[frame];
    }

    /// <summary>
    /// Rounds down to a whole frame; for example, 15.6 frames' worth of time reads frame 15.
    /// </summary>
    public Vector3 GetPositionAtTime(float time)
    {
        return GetPositionAtFrame(Mathf.FloorToInt(time / timeStep));
    }

    /// <summary>
    /// Runtime-created materials are not freed along with the objects that use them, so they are
    /// destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        if (sphereMaterial != null)
            Destroy(sphereMaterial);
        foreach (Material mat in markerMaterials)
            Destroy(mat);
    }
}
