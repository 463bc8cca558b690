/// <summary>
/// Field-by-field comparator for GameSnapshotData captures. Walks the
/// per-player snapshots and the CpuAISnapshot[] array after the top-level fields.
/// </summary>
public static class SnapshotDiff
{
    /// <summary>
    /// Returns null if a == b (exact comparison of every checked field),
    /// otherwise a string naming the first differing field with both values.
    /// </summary>
    public static string FirstDifference(GameSnapshotData a, GameSnapshotData b,
                                          bool skipBones = false)
    {
        // Checks run in a fixed order and the first mismatch is returned, so only the earliest
        // differing field is ever reported. Passing two null snapshots still yields ".: null vs
        // null" rather than null.
        if (a == null || b == null) return $".: {(a == null ? "null" : "obj")} vs {(b == null ? "null" : "obj")}";
        // Top-level scalars are compared with plain !=. Their order here decides which field is
        // named when several differ at once.
        if (a.gameState != b.gameState) return $".gameState: {a.gameState} vs {b.gameState}";
        if (a.stateTimer != b.stateTimer) return $".stateTimer: {a.stateTimer} vs {b.stateTimer}";
        // Bit value 0x100 is cleared from both sides before comparing, so snapshots whose
        // dipSwitches differ only in that bit count as equal. For example, 0x105 and 0x005 both
        // mask to 0x005. The message still prints the raw values. The literal is a uint larger
        // than int.MaxValue, so the cast to int needs unchecked to compile.
        int dipMask = unchecked((int)0xFFFFFEFF);
        if ((a.dipSwitches & dipMask) != (b.dipSwitches & dipMask)) return $".dipSwitches: {a.dipSwitches} vs {b.dipSwitches}";
        if (a.remainingTime != b.remainingTime) return $".remainingTime: {a.remainingTime} vs {b.remainingTime}";
        if (a.rngState != b.rngState) return $".rngState: {a.rngState} vs {b.rngState}";
        if (a.ballOwnerIndex != b.ballOwnerIndex) return $".ballOwnerIndex: {a.ballOwnerIndex} vs {b.ballOwnerIndex}";
        if (a.lastToTouchIndex != b.lastToTouchIndex) return $".lastToTouchIndex: {a.lastToTouchIndex} vs {b.lastToTouchIndex}";

        // The ball block is skipped when either side's ball is null. A snapshot with a ball and
        // one without therefore produces no ball message.
        if (a.ball != null && b.ball != null)
        {
            // Vector fields use the vector type's own != operator. For Unity vectors that operator
            // has a tolerance: vectors closer than about 1e-5 count as equal. Quaternions instead
            // go through Qne.
            if (a.ball.position != b.ball.position) return $".ball.position: {F(a.ball.position)} vs {F(b.ball.position)}";
            if (a.ball.velocity != b.ball.velocity) return $".ball.velocity: {F(a.ball.velocity)} vs {F(b.ball.velocity)}";
            if (a.ball.spinDurationLeft != b.ball.spinDurationLeft) return $".ball.spinDurationLeft: {a.ball.spinDurationLeft} vs {b.ball.spinDurationLeft}";
            if (a.ball.spinAngle != b.ball.spinAngle) return $".ball.spinAngle: {a.ball.spinAngle} vs {b.ball.spinAngle}";
            if (a.ball.elementStateName != b.ball.elementStateName) return $".ball.elementStateName: {a.ball.elementStateName} vs {b.ball.elementStateName}";
            if (a.ball.elementTeamId != b.ball.elementTeamId) return $".ball.elementTeamId: {a.ball.elementTeamId} vs {b.ball.elementTeamId}";
        }

        if (a.trajectoryActive != b.trajectoryActive) return $".trajectoryActive: {a.trajectoryActive} vs {b.trajectoryActive}";
        if (a.trajectoryPlaybackFrame != b.trajectoryPlaybackFrame) return $".trajectoryPlaybackFrame: {a.trajectoryPlaybackFrame} vs {b.trajectoryPlaybackFrame}";
        if (a.trajectoryPredictedFrames != b.trajectoryPredictedFrames) return $".trajectoryPredictedFrames: {a.trajectoryPredictedFrames} vs {b.trajectoryPredictedFrames}";
        if (a.trajectoryGroundHitFrame != b.trajectoryGroundHitFrame) return $".trajectoryGroundHitFrame: {a.trajectoryGroundHitFrame} vs {b.trajectoryGroundHitFrame}";
        if (a.trajectoryGroundHitPosition != b.trajectoryGroundHitPosition) return $".trajectoryGroundHitPosition: {F(a.trajectoryGroundHitPosition)} vs {F(b.trajectoryGroundHitPosition)}";
        // The loop reads indices 0 and 1 of trajectoryIntersectsGoal, and of
        // trajectoryGoalIntersectionTime when present. Both arrays must hold at least two elements
        // on both sides, or indexing throws.
        if (a.trajectoryIntersectsGoal != null && b.trajectoryIntersectsGoal != null)
        {
            for (int i = 0; i < 2; i++)
            {
                if (a.trajectoryIntersectsGoal[i] != b.trajectoryIntersectsGoal[i]) return $".trajectoryIntersectsGoal[{i}]: {a.trajectoryIntersectsGoal[i]} vs {b.trajectoryIntersectsGoal[i]}";
                // Intersection times are checked only when both time arrays exist. The checks
                // interleave per goal, so a time mismatch at index 0 is reported before an
                // intersects mismatch at index 1.
                if (a.trajectoryGoalIntersectionTime != null && b.trajectoryGoalIntersectionTime != null && a.trajectoryGoalIntersectionTime[i] != b.trajectoryGoalIntersectionTime[i]) return $".trajectoryGoalIntersectionTime[{i}]: {a.trajectoryGoalIntersectionTime[i]} vs {b.trajectoryGoalIntersectionTime[i]}";
            }
        }
        if (a.directionSelectorCurrentVec != b.directionSelectorCurrentVec) return $".directionSelectorCurrentVec: {F(a.directionSelectorCurrentVec)} vs {F(b.directionSelectorCurrentVec)}";

        // Like the ball block, dead-ball state is compared only when both sides carry it.
        if (a.deadBall != null && b.deadBall != null)
        {
            if (a.deadBall.lastEvent != b.deadBall.lastEvent) return $".deadBall.lastEvent: {a.deadBall.lastEvent} vs {b.deadBall.lastEvent}";
            if (a.deadBall.throwinTeamId != b.deadBall.throwinTeamId) return $".deadBall.throwinTeamId: {a.deadBall.throwinTeamId} vs {b.deadBall.throwinTeamId}";
            if (a.deadBall.throwinPlayerIndex != b.deadBall.throwinPlayerIndex) return $".deadBall.throwinPlayerIndex: {a.deadBall.throwinPlayerIndex} vs {b.deadBall.throwinPlayerIndex}";
            if (a.deadBall.throwinPartnerIndex != b.deadBall.throwinPartnerIndex) return $".deadBall.throwinPartnerIndex: {a.deadBall.throwinPartnerIndex} vs {b.deadBall.throwinPartnerIndex}";
            if (a.deadBall.kickerIndex != b.deadBall.kickerIndex) return $".deadBall.kickerIndex: {a.deadBall.kickerIndex} vs {b.deadBall.kickerIndex}";
            if (a.deadBall.ballReplaced != b.deadBall.ballReplaced) return $".deadBall.ballReplaced: {a.deadBall.ballReplaced} vs {b.deadBall.ballReplaced}";
            if (a.deadBall.cornerKickPosition != b.deadBall.cornerKickPosition) return $".deadBall.cornerKickPosition: {F(a.deadBall.cornerKickPosition)} vs {F(b.deadBall.cornerKickPosition)}";
        }

        // Each team is compared only when both snapshots have it; only score and power are
        // checked.
        if (a.team1 != null && b.team1 != null)
        {
            if (a.team1.score != b.team1.score) return $".team1.score: {a.team1.score} vs {b.team1.score}";
            if (a.team1.power != b.team1.power) return $".team1.power: {a.team1.power} vs {b.team1.power}";
        }
        if (a.team2 != null && b.team2 != null)
        {
            if (a.team2.score != b.team2.score) return $".team2.score: {a.team2.score} vs {b.team2.score}";
            if (a.team2.power != b.team2.power) return $".team2.power: {a.team2.power} vs {b.team2.power}";
        }

        // Unlike the optional blocks above, players is required. A null on either side, or on
        // both, returns a message, so ".players: null vs null" is a reported difference.
        if (a.players == null || b.players == null) return $".players: {(a.players == null ? "null" : "arr")} vs {(b.players == null ? "null" : "arr")}";
        // The length check guarantees b.players[p] is in range for every p that the loop below
        // visits over a.players.
        if (a.players.Length != b.players.Length) return $".players.Length: {a.players.Length} vs {b.players.Length}";
        for (int p = 0; p < a.players.Length; p++)
        {
            var pa = a.players[p];
            var pb = b.players[p];
            if (pa.position != pb.position) return $".players[{p}].position: {F(pa.position)} vs {F(pb.position)}";
            // Rotations use Qne, not the quaternion != operator, so any single component
            // difference is caught. For example, q and -q describe the same rotation but differ
            // here.
            if (Qne(pa.rotation, pb.rotation)) return $".players[{p}].rotation: {Q(pa.rotation)} vs {Q(pb.rotation)}";
            if (pa.state != pb.state) return $".players[{p}].state: {pa.state} vs {pb.state}";
            if (pa.stateTimer != pb.stateTimer) return $".players[{p}].stateTimer: {pa.stateTimer} vs {pb.stateTimer}";
            if (pa.speed != pb.speed) return $".players[{p}].speed: {pa.speed} vs {pb.speed}";
            if (pa.accel != pb.accel) return $".players[{p}].accel: {pa.accel} vs {pb.accel}";
            if (pa.moveDirection != pb.moveDirection) return $".players[{p}].moveDirection: {F(pa.moveDirection)} vs {F(pb.moveDirection)}";
            if (pa.targetPosition != pb.targetPosition) return $".players[{p}].targetPosition: {F(pa.targetPosition)} vs {F(pb.targetPosition)}";
            if (pa.hasToMoveToTarget != pb.hasToMoveToTarget) return $".players[{p}].hasToMoveToTarget: {pa.hasToMoveToTarget} vs {pb.hasToMoveToTarget}";
            if (pa.posAtStateStart != pb.posAtStateStart) return $".players[{p}].posAtStateStart: {F(pa.posAtStateStart)} vs {F(pb.posAtStateStart)}";
            if (Qne(pa.rotAtStateStart, pb.rotAtStateStart)) return $".players[{p}].rotAtStateStart: {Q(pa.rotAtStateStart)} vs {Q(pb.rotAtStateStart)}";
            if (pa.aiRandomTimer != pb.aiRandomTimer) return $".players[{p}].aiRandomTimer: {pa.aiRandomTimer} vs {pb.aiRandomTimer}";
            if (pa.hp != pb.hp) return $".players[{p}].hp: {pa.hp} vs {pb.hp}";
            if (pa.dashTimer != pb.dashTimer) return $".players[{p}].dashTimer: {pa.dashTimer} vs {pb.dashTimer}";
            if (pa.ballGrabCooldown != pb.ballGrabCooldown) return $".players[{p}].ballGrabCooldown: {pa.ballGrabCooldown} vs {pb.ballGrabCooldown}";
            if (pa.ballHitCooldown != pb.ballHitCooldown) return $".players[{p}].ballHitCooldown: {pa.ballHitCooldown} vs {pb.ballHitCooldown}";
            if (pa.ballShot != pb.ballShot) return $".players[{p}].ballShot: {pa.ballShot} vs {pb.ballShot}";
            // Animation state is compared by name and by frame counter. A player on the same clip
            // but one frame apart is reported at animFrameCounter.
            if (pa.currentAnimName != pb.currentAnimName) return $".players[{p}].currentAnimName: {pa.currentAnimName} vs {pb.currentAnimName}";
            if (pa.animFrameCounter != pb.animFrameCounter) return $".players[{p}].animFrameCounter: {pa.animFrameCounter} vs {pb.animFrameCounter}";
            if (pa.diveRight != pb.diveRight) return $".players[{p}].diveRight: {pa.diveRight} vs {pb.diveRight}";
            // savedRotation, rotAtStateStart and startRotation get the same per-component test as
            // rotation.
            if (Qne(pa.savedRotation, pb.savedRotation)) return $".players[{p}].savedRotation: {Q(pa.savedRotation)} vs {Q(pb.savedRotation)}";
            if (pa.savedPosition != pb.savedPosition) return $".players[{p}].savedPosition: {F(pa.savedPosition)} vs {F(pb.savedPosition)}";
            if (pa.directionAfterContrePied != pb.directionAfterContrePied) return $".players[{p}].directionAfterContrePied: {F(pa.directionAfterContrePied)} vs {F(pb.directionAfterContrePied)}";
            if (pa.ballDirection != pb.ballDirection) return $".players[{p}].ballDirection: {F(pa.ballDirection)} vs {F(pb.ballDirection)}";
            if (Qne(pa.startRotation, pb.startRotation)) return $".players[{p}].startRotation: {Q(pa.startRotation)} vs {Q(pb.startRotation)}";
            // This is the last per-player check. If every field of every player matches, control
            // falls through to the CPU AI section.
            if (pa.punchVictimIndex != pb.punchVictimIndex) return $".players[{p}].punchVictimIndex: {pa.punchVictimIndex} vs {pb.punchVictimIndex}";
        }

        // CPU AI state is optional. If either array is null the section is skipped, but when both
        // exist their lengths must match before any element is read.
        if (a.cpuAIs != null && b.cpuAIs != null)
        {
            if (a.cpuAIs.Length != b.cpuAIs.Length) return $".cpuAIs.Length: {a.cpuAIs.Length} vs {b.cpuAIs.Length}";
            for (int k = 0; k < a.cpuAIs.Length; k++)
            {
                var ca = a.cpuAIs[k];
                var cb = b.cpuAIs[k];
                // Fields are checked in declaration order for each AI slot k. The first
                // mismatching field of the lowest differing slot is the one reported.
                if (ca.controllerIndex != cb.controllerIndex) return $".cpuAIs[{k}].controllerIndex: {ca.controllerIndex} vs {cb.controllerIndex}";
                if (ca.target != cb.target) return $".cpuAIs[{k}].target: {F(ca.target)} vs {F(cb.target)}";
                if (ca.nextTargetUpdate != cb.nextTargetUpdate) return $".cpuAIs[{k}].nextTargetUpdate: {ca.nextTargetUpdate} vs {cb.nextTargetUpdate}";
                if (ca.shouldPassTheBall != cb.shouldPassTheBall) return $".cpuAIs[{k}].shouldPassTheBall: {ca.shouldPassTheBall} vs {cb.shouldPassTheBall}";
                if (ca.harassmentTimer != cb.harassmentTimer) return $".cpuAIs[{k}].harassmentTimer: {ca.harassmentTimer} vs {cb.harassmentTimer}";
                if (ca.harrassmentLimit != cb.harrassmentLimit) return $".cpuAIs[{k}].harrassmentLimit: {ca.harrassmentLimit} vs {cb.harrassmentLimit}";
                if (ca.counterCloseToEnemy != cb.counterCloseToEnemy) return $".cpuAIs[{k}].counterCloseToEnemy: {ca.counterCloseToEnemy} vs {cb.counterCloseToEnemy}";
            }
        }

        // Null means every field checked above matched, or was skipped because one side lacked
        // that block.
        return null;
    }

    /// <summary>
    /// Vectors print with four decimals under the current culture, so two vectors that differ can
    /// print identically, such as 1.00001 and 1.00002 both shown as 1.0000. Some locales use a
    /// comma as the decimal separator.
    /// </summary>
    private static string F(UnityEngine.Vector3 v) => string.Format("({0:F4},{1:F4},{2:F4})", v.x, v.y, v.z);
    /// <summary>
    /// The quaternion is printed as x, y, z, w, with the same four-decimal rounding as F.
    /// </summary>
    private static string Q(UnityEngine.Quaternion q) => string.Format("({0:F4},{1:F4},{2:F4},{3:F4})", q.x, q.y, q.z, q.w);
    /// <summary>
    /// Each component is compared with float !=, with no tolerance. A NaN component always counts
    /// as different, while 0 and -0 count as equal.
    /// </summary>
    private static bool Qne(UnityEngine.Quaternion a, UnityEngine.Quaternion b) =>
        a.x != b.x || a.y != b.y || a.z != b.z || a.w != b.w;
}
