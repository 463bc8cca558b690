using UnityEngine;

/// <summary>
/// Pure static deterministic physics simulation for a soccer ball.
/// No MonoBehaviours, no Rigidbody, no Physics calls.
/// Used by MatchSimulator on pristine copies to replace FixedUpdate-based trajectory extraction.
/// </summary>
public static class DeterministicBallSim
{
    // ── Internal state ──
    // No instance fields — State struct is passed in/out at every step

    public enum BallEvent { None, Goal, GoalKick, ThrowIn }

    // ── Constants (mirrored from BallController) ──

    private const float GRAVITY = -19f;
    private const float BALL_RADIUS = 0.125f;
    private const float LINEAR_DAMPING = 0.03f;       // BallController DEFAULT_LINEAR_DAMPING
    private const float AIR_DRAG = 0.5f;              // BallController UpdateAirDrag base drag

    // Bounce model: e = clamp((verticalSpeed - BOUNCE_FADE) / (BOUNCE_FULL - BOUNCE_FADE), 0, 1)
    private const float BOUNCE_FULL = 2f;
    private const float BOUNCE_FADE = 0.3f;
    private const float COR_GROUND = 0.5f;
    private const float COR_POST = 0.5f;
    private const float COR_NET = 0.15f;              // BallController NET_COR (much deader)

    private const float POST_RADIUS = 0.06f;
    private const float CAGE_DEPTH = 2f;               // from BallController

    private const float CONTACT_RADIUS_POST = 0.185f;  // BALL_RADIUS + POST_RADIUS

    // Ground friction decel — BallController GROUND_FRICTION_DECEL
    private const float GROUND_FRICTION_DECEL = 7f;
    private const float GROUND_CONTACT_Y = 0.135f;     // BALL_RADIUS + margin

    // Ground stop thresholds
    private const float VELOCITY_STOP_THRESHOLD = 0.05f;

    // Max bounces per step to prevent infinite loops
    private const int MAX_BOUNCES_PER_STEP = 4;

    // Nudge distance along ground normal after bounce
    private const float NUDGE = 0.001f;

    // ── Public API ──

    /// <summary>
    /// Build geometry from pitch dimensions and goal config.
    /// </summary>
    public static Geometry BuildGeometry(float halfPitchX, float halfPitchZ, float goalWidth, float goalHeight)
    {
        // Goal 0 sits at -halfPitchX with its net extending further negative, and goal 1 mirrors
        // it at +halfPitchX. The sign of goalLineX identifies the side everywhere else.
        var geo = new Geometry
        {
            halfPitchX = halfPitchX,
            halfPitchZ = halfPitchZ,
            goals = new GoalData[2]
        };

        float halfWidth = goalWidth / 2f;

        // Goal 0: negative X side (home defends -X)
        geo.goals[0] = BuildGoal(-halfPitchX, -halfPitchX - CAGE_DEPTH, goalHeight, halfWidth);

        // Goal 1: positive X side (away defends +X)
        geo.goals[1] = BuildGoal(halfPitchX, halfPitchX + CAGE_DEPTH, goalHeight, halfWidth);

        return geo;
    }

    /// <summary>
    /// Advance the deterministic simulation by one FixedUpdate timestep.
    /// Mirrors BallController.FixedUpdate() ordering: spin → gravity → airborne checks → drag.
    /// </summary>
    public static State Step(State state, in Geometry geo, float dt)
    {
        // Clear previous tick's event so callers don't see stale state
        state.ballEvent = BallEvent.None;
        state.ballEventSide = 0;

        // 1. In-flight spin (before FixedUpdate gravity, matching BallController)
        if (state.position.y >= BALL_RADIUS + 0.075f && state.spinTimeLeft > 0f)
        {
            var spinDelta = Quaternion.Euler(0f, state.spinAngle * dt, 0f);
            state.velocity = spinDelta * state.velocity;
            state.spinTimeLeft -= dt;
        }

        // 2. Gravity
        state.velocity.y += GRAVITY * dt;

        // 3. Linear damping
        state.velocity *= Mathf.Max(0f, 1f - LINEAR_DAMPING * dt);

        // 4. Air drag
        if (state.position.y > GROUND_CONTACT_Y + 0.09f)
        {
            state.velocity *= Mathf.Max(0f, 1f - AIR_DRAG * dt);
        }

        // 5. Multi-bounce collision detection within timestep
        float remaining = dt;
        // Each pass moves the ball to the earliest contact and then spends the rest of the
        // timestep. The cap of 4 bounds the work when the ball is wedged between surfaces, and any
        // time left after the fourth contact is dropped for this step.
        for (int bounce = 0; remaining > 1e-6f && bounce < MAX_BOUNCES_PER_STEP; bounce++)
        {
            // Starting at the full remainder means any test only reports a hit that comes strictly
            // before the end of the step. Each test lowers earliestT when it finds a sooner hit,
            // so the closest surface across all tests wins.
            float earliestT = remaining;
            Vector3 hitNormal = Vector3.zero;
            HitType hitType = HitType.None;

            // Test ground collision (ball centre resting at y = BALL_RADIUS)
            TestGround(state.position, state.velocity, remaining,
                       ref earliestT, ref hitNormal, ref hitType);

            // Test goals
            for (int g = 0; g < 2; g++)
            {
                ref var goal = ref geo.goals[g];
                float distToGoalLine = Mathf.Abs(state.position.x - goal.goalLineX);
                float maxTravel = Mathf.Abs(state.velocity.x) * remaining;
                // This culls goals the ball cannot reach this step. The 5 m slack covers posts and
                // net planes that lie up to CAGE_DEPTH behind the goal line, plus lateral motion.
                if (distToGoalLine > maxTravel + 5f) continue;

                // Posts (4 cylinders per goal: front and back, left and right)
                for (int p = 0; p < 4; p++)
                {
                    TestPost(state.position, state.velocity, remaining,
                             goal.postXZ[p], goal.goalHeight,
                             ref earliestT, ref hitNormal, ref hitType);
                }

                // Bars: 4 per goal (front, back, left top, right top)
                for (int b = 0; b < 4; b++)
                {
                    TestBar(state.position, state.velocity, remaining,
                            goal.barA[b], goal.barB[b],
                            ref earliestT, ref hitNormal, ref hitType);
                }

                // Net cage planes: 5 per goal (back, top, bottom, left, right)
                for (int n = 0; n < 5; n++)
                {
                    TestNetPlane(state.position, state.velocity, remaining,
                                 goal.nets[n],
                                 ref earliestT, ref hitNormal, ref hitType);
                }
            }

            if (hitType == HitType.None)
            {
                // No contact — advance full remainder
                var prevPos = state.position;
                state.position += state.velocity * remaining;
                // Only the first line crossing in a step is reported. Later sub-steps keep the
                // event already set.
                if (state.ballEvent == BallEvent.None)
                    CheckBoundary(ref state, prevPos, geo);
                break;
            }

            // Advance to contact
            var prevBounceBoundary = state.position;
            state.position += state.velocity * earliestT;
            // The boundary check runs for each sub-segment, so a line crossing before a post or
            // net bounce is still caught on the correct path.
            if (state.ballEvent == BallEvent.None)
                CheckBoundary(ref state, prevBounceBoundary, geo);
            remaining -= earliestT;

            // Compute hit speed (velocity component along normal)
            float hitSpeed = Mathf.Abs(Vector3.Dot(state.velocity, hitNormal));

            // Restitution
            float cor;
            switch (hitType)
            {
                case HitType.Ground: cor = COR_GROUND; break;
                case HitType.Post: cor = COR_POST; break;
                case HitType.Bar: cor = COR_POST; break;  // same as post
                case HitType.Net: cor = COR_NET; break;
                default: cor = 0f; break;
            }

            // Restitution fades in with impact speed along the normal: at or below 0.3 the bounce
            // is fully dead, at 2 or more the full COR applies. Example: a ground hit at 1.15
            // gives fade 0.5 and an effective COR of 0.25.
            float fade = Mathf.Clamp01((hitSpeed - BOUNCE_FADE) / (BOUNCE_FULL - BOUNCE_FADE));
            float effectiveCor = cor * fade;

            // Reflect velocity
            float vDotN = Vector3.Dot(state.velocity, hitNormal);
            // Only the normal component is reflected, scaled by (1 + e). With e = 0 the normal
            // speed is removed and the ball slides along the surface. Tangential speed is kept, so
            // friction comes only from step 6.
            state.velocity -= (1f + effectiveCor) * vDotN * hitNormal;

            // Nudge along normal to prevent re-detection
            state.position += hitNormal * NUDGE;
        }

        // 6. Ground-walk / ground-stop (post-bounce)
        if (state.position.y <= GROUND_CONTACT_Y && state.velocity.y <= 0.1f)
        {
            state.position.y = BALL_RADIUS;
            if (state.velocity.y < 0f)
                state.velocity.y = 0f;

            // Horizontal friction
            var horizontal = new Vector2(state.velocity.x, state.velocity.z);
            float hSpeed = horizontal.magnitude;

            if (hSpeed > VELOCITY_STOP_THRESHOLD)
            {
                // The ball loses a constant 7 units per second of horizontal speed, and the
                // direction is kept. Example: at dt 0.02 a speed of 3 becomes 2.86. Max(0, ...)
                // stops it at zero rather than reversing it.
                float newSpeed = Mathf.Max(0f, hSpeed - GROUND_FRICTION_DECEL * dt);
                float scale = newSpeed / hSpeed;
                state.velocity.x *= scale;
                state.velocity.z *= scale;
            }
            else
            {
                // Below 0.05 the ball is snapped to rest, so tiny residual speeds cannot drift
                // forever.
                state.velocity.x = 0f;
                state.velocity.z = 0f;
            }
        }

        // 7. Visual rotation (rolling)
        var vel2d = new Vector2(state.velocity.x, state.velocity.z);
        float speed = vel2d.magnitude;
        if (speed > 0.01f)
        {
            var horizDir = new Vector3(state.velocity.x, 0f, state.velocity.z).normalized;
            var rollAxis = Vector3.Cross(Vector3.up, horizDir);
            // Rolling without slipping gives an angle of arc length over radius. Example: speed 5
            // with dt 0.02 gives 0.1 / 0.125 = 0.8 rad, about 45.8°.
            float degreesTurned = (speed * dt / BALL_RADIUS) * Mathf.Rad2Deg;
            state.rotation = Quaternion.AngleAxis(degreesTurned, rollAxis) * state.rotation;
        }

        return state;
    }

    // ══════════════ GEOMETRY ══════════════

    public struct Geometry
    {
        public float halfPitchX;
        public float halfPitchZ;
        public GoalData[] goals;
    }

    public struct GoalData
    {
        public float goalLineX;      // x position of goal line
        public float backX;          // x of back of net plane
        public float goalHeight;
        public float halfWidth;
        public Vector2[] postXZ;     // [0]=left (-Z) [1]=right (+Z) at goalLineX, [2]=left at backX, [3]=right at backX
        public Vector3[] barA;       // 4 bars: [0]=front bar, [1]=back bar, [2]=left top bar, [3]=right top bar
        public Vector3[] barB;
        public NetPlane[] nets;      // 5 planes: back, top, bottom, left, right
    }

    private enum HitType { None, Ground, Post, Bar, Net }

    public struct NetPlane
    {
        public Vector3 normal;
        public float d;              // plane equation: normal · pos = d
        public Vector3 boundsMin;    // AABB test region min
        public Vector3 boundsMax;    // AABB test region max
    }

    public struct State
    {
        public Vector3 position;
        public Vector3 velocity;
        public Quaternion rotation;
        public float spinAngle;
        public float spinTimeLeft;
        public BallEvent ballEvent;
        public int ballEventSide;
    }

    // ══════════════ BOUNDARY CHECK ══════════════

    private static void CheckBoundary(ref State state, Vector3 prev, in Geometry geo)
    {
        float halfPitchZ = geo.halfPitchZ;

        // Check goals first (goal lines extend beyond pitch boundaries)
        for (int g = 0; g < 2; g++)
        {
            ref var goal = ref geo.goals[g];
            float frontX = goal.goalLineX;
            // The test uses the ball's trailing edge, so the crossing is flagged only when the
            // whole ball is over, which is the centre moving one radius beyond the line on the
            // outer side.
            bool crossedFront = frontX > 0f
                ? prev.x - BALL_RADIUS <= frontX && state.position.x - BALL_RADIUS > frontX
                : prev.x + BALL_RADIUS >= frontX && state.position.x + BALL_RADIUS < frontX;
            if (!crossedFront) continue;

            float dx = state.position.x - prev.x;
            if (Mathf.Abs(dx) < 1e-6f) continue;
            // This is the fraction of the step where the centre reaches frontX ± BALL_RADIUS. It
            // interpolates linearly between prev and the current position, so height and width are
            // judged at that moment.
            float t = (frontX + (frontX > 0f ? BALL_RADIUS : -BALL_RADIUS) - prev.x) / dx;
            float hitZ = prev.z + t * (state.position.z - prev.z);
            float hitY = prev.y + t * (state.position.y - prev.y);
            int goalSide = frontX > 0f ? 1 : -1;
            // A goal already set this step is never overwritten by the other goal's line or by a
            // goal kick.
            if (state.ballEvent == BallEvent.Goal) return;
            // The posts' inner faces and the crossbar height bound the goal. A crossing outside
            // them is reported as a goal kick for that side.
            bool isGoal = hitZ > -goal.halfWidth && hitZ < goal.halfWidth && hitY < goal.goalHeight;
            state.ballEvent = isGoal ? BallEvent.Goal : BallEvent.GoalKick;
            state.ballEventSide = goalSide;
            // Skip side boundary check — goal lines extend beyond pitch boundaries,
            // so |state.position.z| can exceed halfPitchZ while in-bounds laterally.
            return;
        }

        // The side lines are tested only when no goal line was crossed this step. Each direction
        // needs the ball edge to start inside and end outside, so a ball already out does not fire
        // again.
        bool crossedSidePos = prev.z + BALL_RADIUS <= halfPitchZ && state.position.z + BALL_RADIUS > halfPitchZ;
        bool crossedSideNeg = prev.z - BALL_RADIUS >= -halfPitchZ && state.position.z - BALL_RADIUS < -halfPitchZ;

        if (crossedSidePos || crossedSideNeg)
        {
            state.ballEvent = BallEvent.ThrowIn;
            state.ballEventSide = state.position.z > 0f ? 1 : -1;
        }
    }

    // ══════════════ COLLISION TESTS ══════════════

    private static void TestGround(Vector3 pos, Vector3 vel, float maxT,
                                    ref float tHit, ref Vector3 hitNormal, ref HitType hitType)
    {
        // Ball centre touches the ground at y = BALL_RADIUS
        if (vel.y >= 0f) return; // moving up or horizontal, no collision

        float groundY = BALL_RADIUS;
        float t;
        // A ball at or below resting height while falling is resolved at t = 0, so it cannot sink
        // through the turf.
        if (pos.y <= groundY)
        {
            // Already penetrating or touching — resolve immediately
            t = 0f;
        }
        else
        {
            // Division is safe here because vel.y < 0 is guaranteed by the early return above.
            t = (pos.y - groundY) / (-vel.y);
        }

        if (t >= 0f && t < tHit)
        {
            tHit = t;
            hitNormal = Vector3.up;
            hitType = HitType.Ground;
        }
    }

    private static void TestPost(Vector3 pos, Vector3 vel, float maxT,
                                  Vector2 postXZ, float postHeight,
                                  ref float tHit, ref Vector3 hitNormal, ref HitType hitType)
    {
        // Infinite cylinder: center = (postXZ.x, *, postXZ.y), axis along Y
        // Radius = POST_RADIUS + BALL_RADIUS (inflate post by ball radius for point-cylinder)
        float R = POST_RADIUS + BALL_RADIUS;

        // Project onto XZ plane
        float cx = pos.x - postXZ.x;
        float cz = pos.z - postXZ.y;
        float vx = vel.x;
        float vz = vel.z;

        float a = vx * vx + vz * vz;
        if (a < 1e-10f) return; // not moving horizontally

        float b = 2f * (cx * vx + cz * vz);
        float c = cx * cx + cz * cz - R * R;

        float disc = b * b - 4f * a * c;
        if (disc < 0f) return;

        float sqrtDisc = Mathf.Sqrt(disc);
        // The smaller root is the entry point of the inflated cylinder. If the ball starts inside,
        // this root is negative and the hit is ignored.
        float t = (-b - sqrtDisc) / (2f * a);

        if (t < 0f || t >= tHit) return;

        // Check Y at contact time
        float yAtHit = pos.y + vel.y * t;
        // The post extends one ball radius past both ends, which roughly covers contact at its top
        // and at the ground.
        if (yAtHit < -BALL_RADIUS || yAtHit > postHeight + BALL_RADIUS) return;

        // Compute hit normal (outward from cylinder axis)
        var posAtHit = pos + vel * t;
        Vector3 rel = new Vector3(posAtHit.x - postXZ.x, 0f, posAtHit.z - postXZ.y).normalized;

        tHit = t;
        hitNormal = rel;
        hitType = HitType.Post;
    }

    private static void TestBar(Vector3 pos, Vector3 vel, float maxT,
                                 Vector3 barA, Vector3 barB,
                                 ref float tHit, ref Vector3 hitNormal, ref HitType hitType)
    {
        // Finite cylinder segment from barA to barB, radius = POST_RADIUS + BALL_RADIUS
        // Test as infinite cylinder, clamp intersection to segment bounds
        Vector3 seg = barB - barA;
        float segLen = seg.magnitude;
        if (segLen < 1e-6f) return;
        Vector3 segDir = seg / segLen;

        // Quadratic test for infinite cylinder first (same as TestPost)
        // Then check if hit point lies within segment
        Vector3 posRel = pos - barA;
        // Project onto cylinder axis
        float axisPos = Vector3.Dot(posRel, segDir);
        float axisVel = Vector3.Dot(vel, segDir);

        // Perpendicular components
        Vector3 posPerp = posRel - axisPos * segDir;
        Vector3 velPerp = vel - axisVel * segDir;

        // This equals POST_RADIUS + BALL_RADIUS, which is 0.185.
        float R = CONTACT_RADIUS_POST;
        float a = Vector3.Dot(velPerp, velPerp);
        if (a < 1e-10f) return;

        float b = 2f * Vector3.Dot(posPerp, velPerp);
        float c = Vector3.Dot(posPerp, posPerp) - R * R;

        float disc = b * b - 4f * a * c;
        if (disc < 0f) return;

        float sqrtDisc = Mathf.Sqrt(disc);
        float t = (-b - sqrtDisc) / (2f * a);

        if (t < 0f || t >= tHit) return;

        // Check if hit point is within segment bounds
        float axisAtHit = axisPos + axisVel * t;
        // Hits up to one radius past the bar ends are accepted. Clamping the closest point then
        // gives those end-cap hits a normal pointing away from the bar's tip.
        if (axisAtHit < -BALL_RADIUS || axisAtHit > segLen + BALL_RADIUS) return;

        // Hit point on segment
        var posAtHit = pos + vel * t;
        float clampedAxis = Mathf.Clamp(axisAtHit, 0f, segLen);
        Vector3 closestOnSeg = barA + segDir * clampedAxis;
        Vector3 normal = (posAtHit - closestOnSeg).normalized;

        tHit = t;
        hitNormal = normal;
        hitType = HitType.Bar;
    }

    private static void TestNetPlane(Vector3 pos, Vector3 vel, float maxT,
                                      in NetPlane net,
                                      ref float tHit, ref Vector3 hitNormal, ref HitType hitType)
    {
        // Ray-plane intersection: plane normal · pos = d, offset by ball radius
        // Hit when: normal · (pos + vel*t) - d <= BALL_RADIUS
        // i.e., normal · vel * t <= BALL_RADIUS - (normal · pos - d)

        float vDotN = Vector3.Dot(vel, net.normal);
        if (vDotN >= 0f) return; // moving away from plane

        float posDotN = Vector3.Dot(pos, net.normal);
        float distToPlane = posDotN - net.d; // positive = in front, negative = behind

        // Ball must be on the interior side or within radius of plane
        if (distToPlane < -BALL_RADIUS) return;

        // Time to reach plane + radius
        float t;
        if (distToPlane <= BALL_RADIUS)
        {
            t = 0f; // already touching
        }
        else
        {
            t = (distToPlane - BALL_RADIUS) / (-vDotN);
        }

        if (t < 0f || t >= tHit) return;

        // Check bounds (AABB of the finite net plane)
        var posAtHit = pos + vel * t;
        // The box bounds turn the infinite plane into a finite panel, padded by collisionMargin on
        // every side.
        if (posAtHit.x < net.boundsMin.x || posAtHit.x > net.boundsMax.x) return;
        if (posAtHit.y < net.boundsMin.y || posAtHit.y > net.boundsMax.y) return;
        if (posAtHit.z < net.boundsMin.z || posAtHit.z > net.boundsMax.z) return;

        tHit = t;
        hitNormal = net.normal;
        hitType = HitType.Net;
    }

    // ══════════════ GOAL GEOMETRY BUILDING ══════════════

    private static GoalData BuildGoal(float frontX, float backX, float goalHeight, float halfWidth)
    {
        var g = new GoalData
        {
            goalLineX = frontX,
            backX = backX,
            goalHeight = goalHeight,
            halfWidth = halfWidth,
            postXZ = new Vector2[4],
            barA = new Vector3[4],
            barB = new Vector3[4],
            nets = new NetPlane[5]
        };

        // Posts: front left/right, back left/right
        g.postXZ[0] = new Vector2(frontX, -halfWidth); // front-left
        g.postXZ[1] = new Vector2(frontX, halfWidth);  // front-right
        g.postXZ[2] = new Vector2(backX, -halfWidth);  // back-left
        g.postXZ[3] = new Vector2(backX, halfWidth);   // back-right

        // Bars: 4 crossbars
        // [0] = front bar (horizontal, at goal line depth)
        g.barA[0] = new Vector3(frontX, goalHeight, -halfWidth);
        g.barB[0] = new Vector3(frontX, goalHeight, halfWidth);
        // [1] = back bar (horizontal, at back depth)
        g.barA[1] = new Vector3(backX, goalHeight, -halfWidth);
        g.barB[1] = new Vector3(backX, goalHeight, halfWidth);
        // [2] = left top bar (connecting front and back on -Z side)
        g.barA[2] = new Vector3(frontX, goalHeight, -halfWidth);
        g.barB[2] = new Vector3(backX, goalHeight, -halfWidth);
        // [3] = right top bar (connecting front and back on +Z side)
        g.barA[3] = new Vector3(frontX, goalHeight, halfWidth);
        g.barB[3] = new Vector3(backX, goalHeight, halfWidth);

        float xMin = Mathf.Min(frontX, backX);
        float xMax = Mathf.Max(frontX, backX);
        // 0.225 matches the air-drag cutoff in Step, which is GROUND_CONTACT_Y + 0.09.
        float collisionMargin = 0.225f; // matches airborne ground-contact threshold

        // 5 net cage planes: back, top, bottom, left, right
        // Back net: at the back-edge post positions — ball bounces back into goal
        float backSign = backX > frontX ? 1f : -1f;
        g.nets[0] = new NetPlane {
            normal = new Vector3(-backSign, 0f, 0f),
            d = Vector3.Dot(new Vector3(-backSign, 0f, 0f), new Vector3(backX, 0f, 0f)),
            boundsMin = new Vector3(backX - collisionMargin, -collisionMargin, -halfWidth - collisionMargin),
            boundsMax = new Vector3(backX + collisionMargin, goalHeight + collisionMargin, halfWidth + collisionMargin)
        };
        // Top net: ball hitting from above — only in goal mouth (bounds match physics box)
        g.nets[1] = new NetPlane {
            normal = Vector3.down,
            d = -goalHeight,
            boundsMin = new Vector3(xMin - collisionMargin, goalHeight - collisionMargin, -halfWidth - collisionMargin),
            boundsMax = new Vector3(xMax + collisionMargin, goalHeight + collisionMargin, halfWidth + collisionMargin)
        };
        // Bottom net: ball sinking through floor
        g.nets[2] = new NetPlane {
            normal = Vector3.up,
            d = 0f,
            boundsMin = new Vector3(xMin - collisionMargin, -collisionMargin, -halfWidth - collisionMargin),
            boundsMax = new Vector3(xMax + collisionMargin, collisionMargin, halfWidth + collisionMargin)
        };
        // Left net: on the -Z side of the goal (ball hits from -Z side)
        g.nets[3] = new NetPlane {
            normal = new Vector3(0f, 0f, 1f),
            d = Vector3.Dot(new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, -halfWidth)),
            boundsMin = new Vector3(xMin - collisionMargin, -collisionMargin, -halfWidth - collisionMargin),
            boundsMax = new Vector3(xMax + collisionMargin, goalHeight + collisionMargin, -halfWidth + collisionMargin)
        };
        // Right net: on the +Z side of the goal (ball hits from +Z side)
        g.nets[4] = new NetPlane {
            normal = new Vector3(0f, 0f, -1f),
            d = Vector3.Dot(new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, halfWidth)),
            boundsMin = new Vector3(xMin - collisionMargin, -collisionMargin, halfWidth - collisionMargin),
            boundsMax = new Vector3(xMax + collisionMargin, goalHeight + collisionMargin, halfWidth + collisionMargin)
        };

        return g;
    }
}
