using UnityEngine;

/// <summary>
/// Unity-side ball collision detection and resolution.
///
/// Sim owns: ball position, velocity, Magnus curve, trajected ball physics.
/// Unity owns: player body collision, GK dive hand colliders, voluntary ball grab,
///             knockdown reactions, wobble, element impacts.
/// </summary>
public class BallCollisionSystem
{
    // ---- Constants ----

    private const float BALL_RADIUS = 0.22f;
    private const float IMPACT_RADIUS = 1.22f; // BALL_RADIUS + PLAYER_RADIUS(0.6) + ball slack
    private const float GRAB_RADIUS = 1.02f; // BALL_RADIUS + FEET_RADIUS(0.6) + ball slack
    private const float GRAB_MAX_HEIGHT = 0.5f; // feet can trap a ball up to ~mid-shin
    private const float COOLDOWN_AFTER_IMPACT = 0.5f;
    private const float COOLDOWN_AFTER_WOBBLE = 1.5f;
    private const float PLAYER_HEIGHT = 2f; // capsule-equivalent vertical range
    private const float GK_HEIGHT = 2.45f; // goal keepers reach higher

    // Broad-phase range for GK hand-capsule swept tests — 4.5u covers every active dive.
    private const float DIVE_BROADPHASE = 4.5f;
    /// <summary>
    /// Shared scratch buffer, so at most 12 dive capsules are tested per keeper; GetDiveCapsules
    /// returns how many were filled.
    /// </summary>
    private static readonly SoccerPlayer.BodyCapsule[] s_diveCapsules = new SoccerPlayer.BodyCapsule[12];

    /// <summary>
    /// One resolved contact: the nearest qualifying player, the ball velocity at contact, where it
    /// happened and how hard.
    /// </summary>
    private struct ImpactData
    {
        public SoccerPlayer player;
        public Vector3 velocity;
        public Vector3 location;
        public ImpactPower power;
    }

    public enum ImpactPower
    {
        Super,    // big element super shot
        Element,  // element shot
        High,     // speed >= WOBBLE_UNTIL
        Mid,      // speed >= CATCH_UNTIL
        Low       // speed < CATCH_UNTIL
    }

    // ---- Per-frame determinism log (Temp/determ_frames.log) ----
    // Appends ball+RNG state each frame for the first 3 s of a suspect shot.
    // Compare last N frames of two runs to find where paths diverge.
    private static int s_detLogFrames; // frames remaining to log
    public static void StartDetLog()
    {
        // 180 frames is 3 s at 60 fps; the file is truncated first so each capture starts empty.
        // File errors are swallowed so logging never affects play.
        s_detLogFrames = 180; // 3 s × 60 fps
        try
        {
            System.IO.File.WriteAllText("Temp/determ_frames.log", "");
        }
        catch {}
    }

    // ---- Main detection entry point ----

    /// <summary>
    /// Detects player-ball collisions and resolves them.
    /// </summary>
    public void DetectAndProcessCollisions()
    {
        // Frame log (see StartDetLog). Written before detection so we see the
        // state that produced this frame's result.
        if (s_detLogFrames > 0)
        {
            // Counts down before writing, so frame numbers in the log run 1..180.
            s_detLogFrames--;
            try
            {
                var game = Game.Instance;
                string ownerPos = game.m_ballOwner != null ? game.m_ballOwner.transform.position.ToString("F4") : "n/a";
                string line = string.Format("F{0} T={1} RNG={2} ball={3:F4} vel={4:F4} owner={5} ownerPos={6} state={7}\n",
                    180 - s_detLogFrames, Time.frameCount,
                    DeterministicRandom.GetState(),
                    game.getBallPosition(0), game.getBallVelocity(),
                    game.m_ballOwner?.name ?? "none", ownerPos,
                    game.m_ballOwner?.m_state);
                System.IO.File.AppendAllText("Temp/determ_frames.log", line);
            }
            catch {}
        }

        var impact = DetectCollision();
        if (impact != null)
        {
            ProcessImpact(impact.Value);
        }
    }

    /// <summary>
    /// Wobble detection + player separation resolution.
    /// </summary>
    public void UpdateWobbleAndSeparation()
    {
        WobbleCheck();
        ApplyPlayerSeparation();
    }

    // ---- Collision detection ----

    private ImpactData? DetectCollision()
    {
        Game game = Game.Instance;
        var ballPos = game.getBallPosition();
        var lastBallPos = game.m_lastBallPosition;
        var ballVel = game.getBallVelocity();

        // Find the nearest player that qualifies for collision
        SoccerPlayer impactedPlayer = null;
        Vector3 impactLocation = Vector3.zero;
        float impactDist = float.MaxValue;

        // Every player is scanned and only the smallest distance wins; impactDist carries the best
        // so far across all three cases.
        foreach (var player in Team.allPlayers)
        {
            // Skip players in cooldown, or the current ball owner
            if (player.m_ballHitCooldown > 0) continue;
            if (player == game.getBallOwner()) continue;

            // Players and the ball's last-to-current step are flattened to the ground, so the
            // ball's own height is tested separately against the body height.
            Vector3 playerPos = player.m_position; // flat Vector3 position
            playerPos.y = 0; // ground level
            Vector3 ballPosFlat = lastBallPos;
            ballPosFlat.y = 0; // flat position for segment closest-point math
            Vector3 ballTipPos = ballPos;
            ballTipPos.y = 0;
            // Using the segment from last to current ball position catches a fast ball that passed
            // the player between frames.
            Vector3 closestPoint = ClosestPointOnSegment(playerPos, ballPosFlat, ballTipPos);
            float distXZ;
            float verticalDist;

            Vector3 delta = playerPos - closestPoint;
            distXZ = delta.magnitude;
            verticalDist = player.m_isGoalKeeper ? GK_HEIGHT : PLAYER_HEIGHT;

            // A slow low ball that the player can grab is left to case 2, which takes it only when
            // it comes toward him.
            bool grabbable = ballPos.y < GRAB_MAX_HEIGHT && ballVel.magnitude < game.CATCH_UNTIL
                && player.canGrabBall() && game.getBallOwner() == null;

            // Case 1: IMPACT
            if (distXZ < IMPACT_RADIUS && distXZ < impactDist && ballPos.y < verticalDist && !grabbable)
            {
                impactedPlayer = player;
                impactLocation = new Vector3(closestPoint.x, ballPos.y, closestPoint.z);
                impactDist = distXZ;
            }
            // Case 2: GRAB — player near ball and able to grab
            else if (distXZ < GRAB_RADIUS && distXZ < impactDist
                && player.canGrabBall()
                && game.getBallOwner() == null
                && ballPos.y < GRAB_MAX_HEIGHT)
            {
                // Ball must be moving toward the player (positive velocity alignment)
                Vector3 ballVelFlat = new Vector3(ballVel.x, 0, ballVel.z);
                Vector3 toBall = playerPos - ballTipPos;
                float velocityDot = Vector3.Dot(ballVelFlat, toBall);

                if (velocityDot >= 0)
                {
                    impactedPlayer = player;
                    impactLocation = ballPos;
                    impactDist = distXZ;
                }
            }
            // Case 3: HANDS — goalkeeper dive hand colliders while a defense clip plays.
            // Swept: catch when the hand capsules pass within ball radius anywhere
            // along the ball's step, not just near its end.
            else if (player.m_isGoalKeeper && distXZ < DIVE_BROADPHASE && player.IsPlayingAnyDefenseAnims())
            {
                int n = player.GetDiveCapsules(s_diveCapsules);
                for (int i = 0; i < n; i++)
                {
                    float segDist = SegmentSegmentDistance(lastBallPos, ballPos,
                        s_diveCapsules[i].a, s_diveCapsules[i].b, out var onBall);
                    // A hit needs the gap between the ball's path and the capsule axis to be under
                    // the capsule radius plus the ball radius.
                    if (segDist < s_diveCapsules[i].r + BALL_RADIUS && segDist < impactDist)
                    {
                        impactedPlayer = player;
                        impactLocation = onBall;
                        impactDist = segDist;
                    }
                }
            }
        }

        // Power is classified once for the chosen player from the ball velocity, before any branch
        // alters it.
        if (impactedPlayer == null) return null;

        var power = ClassifyImpact(ballVel);
        return new ImpactData
        {
            player = impactedPlayer,
            velocity = ballVel,
            location = impactLocation,
            power = power
        };
    }

    /// <summary>
    /// Closest point on line segment AB to point P.
    /// </summary>
    private static Vector3 ClosestPointOnSegment(Vector3 point, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float t = Vector3.Dot(ab, ab);

        // A near-zero step means the ball did not move; the start point is used to avoid dividing
        // by zero.
        if (t < 0.0001f) // Points are identical (using squared magnitude)
            return a;

        // The projection is clamped to 0..1 so the result stays between a and b.
        float u = Mathf.Clamp01(Vector3.Dot(point - a, ab) / t);
        return a + ab * u;
    }

    /// <summary>
    /// Closest points between two 3D segments (P1-Q1, P2-Q2), standard
    /// closest-point-on-segment clamping (Ericson). Returns the distance;
    /// `onSeg1` receives the point on the first segment. Used by the GK capsule
    /// test so a fast ball cannot pass "through" the hands between samples.
    /// </summary>
    private static float SegmentSegmentDistance(Vector3 p1, Vector3 q1,
        Vector3 p2, Vector3 q2, out Vector3 onSeg1)
    {
        Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
        float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2);
        float f = Vector3.Dot(d2, r);
        float s, t;
        // 1e-6 guards against degenerate segments; when both are points the distance is simply
        // between their starts.
        if (a <= 1e-6f && e <= 1e-6f) { s = 0f; t = 0f; }
        else if (a <= 1e-6f) { s = 0f; t = Mathf.Clamp01(f / e); }
        else
        {
            float c = Vector3.Dot(d1, r);
            if (e <= 1e-6f) { t = 0f; s = Mathf.Clamp01(-c / a); }
            else
            {
                float b = Vector3.Dot(d1, d2);
                float denom = a * e - b * b;
                // A near-zero denominator means the segments are parallel; any s works, so 0 is
                // taken and t is clamped afterwards.
                s = denom > 1e-6f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                t = (b * s + f) / e;
                // When t falls outside 0..1 it is clamped and s is recomputed for that end of the
                // second segment.
                if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
            }
        }
        onSeg1 = p1 + d1 * s;
        Vector3 onSeg2 = p2 + d2 * t;
        return (onSeg1 - onSeg2).magnitude;
    }

    /// <summary>
    /// Order matters: element checks come before speed, so an element ball is never classed by
    /// speed.
    /// </summary>
    private ImpactPower ClassifyImpact(Vector3 ballVelocity)
    {
        Game game = Game.Instance;

        if (game.getBallPowerLevel() == Ball.PowerLevel.SHOOT_SUPER && game.getBallElement() != null)
            return ImpactPower.Super;

        if (game.getBallElement() != null)
            return ImpactPower.Element;

        float speed = ballVelocity.magnitude;
        if (speed < game.CATCH_UNTIL)
            return ImpactPower.Low;
        if (speed < game.WOBBLE_UNTIL)
            return ImpactPower.Mid;
        return ImpactPower.High;
    }

    // ---- Player-specific impact processing ----

    private void ProcessImpact(ImpactData impact)
    {
        // Check invincibility
        if (!impact.player.canBeHitByBall()) return;

        bool cooldownActivated = false;

        if (impact.power == ImpactPower.Super)
        {
            // Super impacts always knockdown
            impact.player.processElementImpact(Game.Instance.getBallElement());
            cooldownActivated = true;
        }
        else if (impact.power == ImpactPower.Element && impact.player.team != Game.Instance.getBall().elementTeam)
        {
            // Enemy element hit — bounce ball then knockdown
            var element = Game.Instance.getBallElement();
            RejectBallRegular(impact);
            impact.player.processElementImpact(element);
            cooldownActivated = true;
        }
        else if (impact.power == ImpactPower.Element && impact.player.team == Game.Instance.getBall().elementTeam)
        {
            // Own-team element: treat as a low-power contact
            // (Goalkeeper: catch opportunity; outfielder: grab)
            impact.power = ImpactPower.Low;
            if (impact.player.m_isGoalKeeper)
                cooldownActivated = ProcessForGoalKeeper(impact);
            else
                cooldownActivated = ProcessForRegularPlayer(impact);
        }
        else if (impact.player.m_isGoalKeeper)
        {
            cooldownActivated = ProcessForGoalKeeper(impact);
        }
        else
        {
            cooldownActivated = ProcessForRegularPlayer(impact);
        }

        // Both cooldowns are set together, so this player is skipped by detection and by wobble
        // for 0.5 s.
        if (cooldownActivated)
        {
            impact.player.m_ballGrabCooldown = COOLDOWN_AFTER_IMPACT;
            impact.player.m_ballHitCooldown = COOLDOWN_AFTER_IMPACT;
        }
    }

    private bool ProcessForRegularPlayer(ImpactData impact)
    {
        switch (impact.power)
        {
            case ImpactPower.High:
                RejectBallRegular(impact);
                impact.player.initState(SoccerPlayer.PlayerState.FALL_BACKWARD);
                return true;
            case ImpactPower.Mid:
                RejectBallRegular(impact);
                impact.player.initState(SoccerPlayer.PlayerState.WOBBLE_STOMACH);
                return true;
            case ImpactPower.Low:
                if (impact.player.canGrabBall()
                    && Game.Instance.getBallOwner() == null)
                {
                    impact.player.initState(SoccerPlayer.PlayerState.BALL_CONTROL);
                    Game.Instance.setBallOwner(impact.player);
                    return true;
                }
                // No state change happens, so no cooldown is set and the player can be tested
                // again next frame.
                return false;
            default:
                return false;
        }
    }

    private void RejectBallRegular(ImpactData impact)
    {
        Game.Instance.setBallPosition(impact.location);
        float randomYaw = DeterministicRandom.Range(0f, 360f);
        // Launch vector (5, 10, 0) rotated by a random yaw: speed is about 11.2, always upward, in
        // any horizontal direction.
        Vector3 v = Quaternion.Euler(0f, randomYaw, 0f) * (new Vector3(0.5f, 1f, 0f) * 10f);
        Game.Instance.kickBall(impact.player, v, Ball.PowerLevel.NORMAL);
    }

    private bool ProcessForGoalKeeper(ImpactData impact)
    {
        SoccerPlayer gk = impact.player;

        // Dive-capsule contact: the ball reached a glove collider mid-dive. The
        // catch probability curve + hands geometry gate decide whether the
        // GK holds it; otherwise the hands bat it aside.
        if (gk.IsPlayingAnyDefenseAnims())
        {
            // A defence clip was already playing, so only the catch roll and hands check decide
            // the result.
            GKRejectOrCatch(impact, CatchChance(impact.power));
            return true;
        }

        if (gk.canUseHands())
        {
            // Body contact is a hands catch attempt: slow contact plays a forward
            // catch, faster contact a belly catch. The same catch-% curve applies.
            string animName = impact.power == ImpactPower.Low ? "gk_forward_catch" : "gk_belly_catch";
            gk.m_gkGenericDefenseAnim = animName;
            gk.initState(SoccerPlayer.PlayerState.GK_GENERIC_DEFENSE);
            GKRejectOrCatch(impact, CatchChance(impact.power), skipHandsGate: true);
            return true;
        }

        // Keepers who cannot use hands get no reaction and no cooldown.
        return false;
    }

    /// <summary>True when either baked hand bone is actually near the ball at
    /// the current animation frame.</summary>
    private static bool HandsNearBall(SoccerPlayer gk)
    {
        Vector3 ball = Game.Instance.getBallPosition();
        bool any = false;
        foreach (var bone in new[] { HumanBodyBones.RightHand, HumanBodyBones.LeftHand })
        {
            if (!BakedBoneData.TryGetBoneLocalPosition(gk.m_currentAnimName,
                    gk.animFrameIndex, bone, out Vector3 local))
                return true; // unrecorded clip: assume hands are in the save shape
            Vector3 wp = gk.m_position + gk.m_rotation * local;
            // 0.9 is the largest hand-to-ball distance that still counts as near.
            if ((ball - wp).magnitude < 0.9f) any = true;
        }
        return any;
    }

    /// <summary>
    /// Percentages compared against a 0..100 roll: Low 98, Mid 50, and every faster class 10.
    /// </summary>
    private float CatchChance(ImpactPower power)
    {
        switch (power)
        {
            case ImpactPower.Mid: return 50f;
            case ImpactPower.Low: return 98f;
            default: return 10f;
        }
    }

    // Combined catch/reject logic for both goalkeeper paths
    private void GKRejectOrCatch(ImpactData impact, float catchPct, bool skipHandsGate = false)
    {
        GKShotLog.NoteKeeperContact(impact.player.m_teamId);
        // Determ log (see StartDetLog): capture RNG+ball state BEFORE the catch roll.
        try {
            string line = string.Format("{0:HH:mm:ss.fff} GK RNG={1} catchPct={2:F1} ballPos={3} ballVel={4} gkPos={5} gkState={6}\n",
                System.DateTime.Now,
                DeterministicRandom.GetState(), catchPct,
                Game.Instance.getBallPosition(), Game.Instance.getBallVelocity(),
                impact.player.transform.position,
                impact.player.m_state);
            System.IO.File.AppendAllText("Temp/determ_gk.log", line);
        } catch {}
        // The roll always consumes one random value, even when the hands gate later overrides it,
        // so the random sequence stays aligned between runs.
        bool success = DeterministicRandom.Range(0f, 100f) <= catchPct;
        var ballVel = Game.Instance.getBallVelocity();
        var rotation = Quaternion.LookRotation(ballVel.normalized, Vector3.up);

        // Geometry gate: a baked hand must actually be at the ball, otherwise a
        // successful roll would give a phantom catch while the hands miss it.
        if (success && !skipHandsGate && !HandsNearBall(impact.player))
            success = false;

        // Catch only while a catch clip is playing.
        if (success && impact.player.isPlayingCatchAnim())
        {
            Game.Instance.setBallOwner(impact.player);
            SFSound.play(SFX.GoalCatch);

            SKFX.SHURIKEN fx;
            switch (impact.power)
            {
                case ImpactPower.Mid: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_CATCH_SPEED_MID; break;
                case ImpactPower.Low: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_CATCH_SPEED_LOW; break;
                default: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_CATCH_SPEED_HIGH; break;
            }
            SKFX.addFx(fx, impact.location, rotation);
        }
        else
        {
            // Not catching: kick ball up and to the side, toward the team's forward direction
            var unitZ = new Vector3(DeterministicRandom.Range(10f, 18f), 0f, 0f);
            var rotZ = Quaternion.Euler(
                0f,
                DeterministicRandom.Range(-60f, 60f),
                DeterministicRandom.Range(20f, 70f));
            var v = rotZ * unitZ;
            Vector3 forward = impact.player.team.forward;
            var rotB = Quaternion.FromToRotation(Vector3.right, forward);
            v = rotB * v;
            Game.Instance.kickBall(impact.player, v, Ball.PowerLevel.NORMAL);
            SFSound.play(SFX.GoalBlock);

            SKFX.SHURIKEN fx;
            switch (impact.power)
            {
                case ImpactPower.Mid: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_REJECT_SPEED_MID; break;
                case ImpactPower.Low: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_REJECT_SPEED_LOW; break;
                default: fx = SKFX.SHURIKEN.IMPACT_BALL_GK_REJECT_SPEED_HIGH; break;
            }
            SKFX.addFx(fx, impact.location, rotation);
        }
    }

    // ---- Wobble detection ----

    private void WobbleCheck()
    {
        Game game = Game.Instance;
        SoccerPlayer ballOwner = game.getBallOwner();
        if (ballOwner == null || ballOwner.isInvincible()) return;

        foreach (var player in Team.allPlayers)
        {
            // Only opponents of the owner can steal, and fallen, standing-up, wobbling or
            // grab-cooldown players are skipped.
            if (!player.isOpponent(ballOwner)) continue;
            if (player.m_state == SoccerPlayer.PlayerState.WOBBLE ||
                player.m_state == SoccerPlayer.PlayerState.FALL_BACKWARD ||
                player.m_state == SoccerPlayer.PlayerState.FALL_FORWARD ||
                player.m_state == SoccerPlayer.PlayerState.STANDUP_BACK ||
                player.m_state == SoccerPlayer.PlayerState.STANDUP_STOMACH ||
                player.m_ballGrabCooldown > 0) continue;

            float dist = (player.m_position - game.getBallPosition()).magnitude;
            if (dist < game.WOBBLE_DISTANCE)
            {
                // The first opponent in range takes the ball; the old owner wobbles and cannot
                // grab back for 1.5 s.
                ballOwner.m_ballGrabCooldown = COOLDOWN_AFTER_WOBBLE;
                ballOwner.initState(SoccerPlayer.PlayerState.WOBBLE);
                game.setBallOwner(player);
                break;
            }
        }
    }

    // ---- Player separation ----

    // Simple positional separation — pushes apart players within MINIMUM_DISTANCE
    private void ApplyPlayerSeparation()
    {
        float dist = Game.Instance.MINIMUM_DISTANCE;

        // Each pair is visited twice, so an overlapping pair is pushed twice per call. Two players
        // on the same spot get a zero push direction and are not separated.
        foreach (var playerA in Team.allPlayers)
        {
            foreach (var playerB in Team.allPlayers)
            {
                if (playerA == playerB) continue;
                if (playerA.m_state == SoccerPlayer.PlayerState.DODGE ||
                    playerB.m_state == SoccerPlayer.PlayerState.DODGE) continue;

                Vector3 posA = playerA.m_position;
                Vector3 posB = playerB.m_position;
                Vector3 delta = posB - posA;
                float d = delta.magnitude;

                if (d < dist)
                {
                    float overlap = dist - d;
                    Vector3 pushDir = delta.normalized;
                    // Each side moves half the overlap, so after one visit the pair sits exactly
                    // dist apart.
                    playerA.m_position -= pushDir * overlap / 2f;
                    playerB.m_position += pushDir * overlap / 2f;
                }
            }
        }
    }
}
