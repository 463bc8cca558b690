using System.IO;
using UnityEngine;

/// <summary>
/// Has no fields, so all state lives in the writer, reader and stream passed into each call.
/// </summary>
public static class SnapshotSerializer {
    /// <summary>
    /// Writes every field of d in a fixed sequence and returns the stream's bytes. d itself is
    /// dereferenced directly, but its nested objects and arrays may be null and are encoded as
    /// absent or empty.
    /// </summary>
    public static byte[] Serialize(GameSnapshotData d) {
        using (var m = new MemoryStream())
        using (var w = new BinaryWriter(m)) {
            // The version goes first as four little-endian bytes, so it sits at offset zero of
            // every buffer and can be read before anything else.
            w.Write(d.version);
            // Strings go through WS, so a null string is stored as an empty one, and after a round
            // trip these fields come back as "" rather than null.
            WS(w, d.name); WS(w, d.comment); WS(w, d.timestamp);
            w.Write(d.gameState); w.Write(d.stateTimer); w.Write(d.stateTimerUnscaled);
            w.Write(d.dipSwitches);
            // Arrays are written as an Int32 count followed by the elements. A null array writes
            // count 0 and is read back as an empty array, not null.
            WBA(w, d.subStates);
            w.Write(d.remainingTime);
            w.Write(d.kickoffTeamId); w.Write(d.slowMotionEnabled);
            w.Write(d.freezeDuration); w.Write(d.outOfBoundsState);
            WS(w, d.ballEventName); WV3(w, d.ballEventPosition);
            WS(w, d.practiceEventLabel); w.Write(d.practiceEventScored);
            WS(w, d.hudBigLabel);
            w.Write(d.ballOwnerIndex); w.Write(d.lastOwnerIndex); w.Write(d.lastToTouchIndex);
            w.Write(d.ballPowerLevel); WS(w, d.ballElementName);
            // Each nested snapshot begins with a one-byte presence flag, and when the object is
            // null only that flag byte is written.
            WBall(w, d.ball);
            WV3(w, d.lastBallPosition);
            WS(w, d.rngState); w.Write(d.matchSeed);
            WCamera(w, d.camera);
            WCurtain(w, d.curtain);
            WDeadBall(w, d.deadBall);
            WTeam(w, d.team1); WTeam(w, d.team2);
            // The player list comes after both teams. Its count tells the reader how many full
            // player records follow, each with an optional action.
            WPlayers(w, d.players);
            WCpuAIs(w, d.cpuAIs);
            // Team 1's input map entries are written before team 2's, and Deserialize assigns them
            // in that same order, so swapping these calls would swap the teams on load.
            WInputsMaps(w, d.inputsMapsTeam1); WInputsMaps(w, d.inputsMapsTeam2);
            // Trajectory
            WTrajectory(w, d);
            // Direction selector
            WV3(w, d.directionSelectorCurrentVec);
            WV3(w, d.directionSelectorDirBase);
            w.Write(d.directionSelectorMaxRotY);
            w.Write(d.directionSelectorActive);
            w.Write(d.directionSelectorRotationSpeed);
            w.Write(d.directionSelectorKickerIndex);
            // ToArray copies only the bytes written so far, so the result is exactly the encoded
            // length.
            return m.ToArray();
        }
    }

    /// <summary>
    /// Rebuilds a snapshot by reading values in exactly the order Serialize wrote them. If the
    /// input is truncated, BinaryReader throws EndOfStreamException partway through. Any bytes left
    /// after the last direction selector field are never read.
    /// </summary>
    public static GameSnapshotData Deserialize(byte[] data) {
        using (var m = new MemoryStream(data))
        using (var r = new BinaryReader(m)) {
            var d = new GameSnapshotData();
            // The version is stored into the result as read, and the layout that follows is read
            // the same way whatever value it holds.
            d.version = r.ReadInt32();
            d.name = RS(r); d.comment = RS(r); d.timestamp = RS(r);
            d.gameState = r.ReadInt32(); d.stateTimer = r.ReadSingle(); d.stateTimerUnscaled = r.ReadSingle();
            d.dipSwitches = r.ReadInt32();
            // Empty and absent arrays cannot be told apart here, because both arrive as count 0
            // and become a zero-length array.
            d.subStates = RBA(r);
            d.remainingTime = r.ReadSingle();
            d.kickoffTeamId = r.ReadInt32(); d.slowMotionEnabled = r.ReadBoolean();
            d.freezeDuration = r.ReadSingle(); d.outOfBoundsState = r.ReadInt32();
            d.ballEventName = RS(r); d.ballEventPosition = RV3(r);
            d.practiceEventLabel = RS(r); d.practiceEventScored = r.ReadBoolean();
            d.hudBigLabel = RS(r);
            d.ballOwnerIndex = r.ReadInt32(); d.lastOwnerIndex = r.ReadInt32(); d.lastToTouchIndex = r.ReadInt32();
            d.ballPowerLevel = r.ReadInt32(); d.ballElementName = RS(r);
            // Each nested reader returns null when its presence flag byte is false, restoring the
            // nulls Serialize saw.
            d.ball = RBall(r);
            d.lastBallPosition = RV3(r);
            d.rngState = RS(r); d.matchSeed = r.ReadInt32();
            d.camera = RCamera(r);
            d.curtain = RCurtain(r);
            d.deadBall = RDeadBall(r);
            d.team1 = RTeam(r); d.team2 = RTeam(r);
            d.players = RPlayers(r);
            d.cpuAIs = RCpuAIs(r);
            d.inputsMapsTeam1 = RInputsMaps(r); d.inputsMapsTeam2 = RInputsMaps(r);
            // The trajectory helper assigns into d instead of returning a value, because those
            // fields live on GameSnapshotData itself.
            RTrajectory(r, d);
            // Direction selector
            d.directionSelectorCurrentVec = RV3(r);
            d.directionSelectorDirBase = RV3(r);
            d.directionSelectorMaxRotY = r.ReadSingle();
            d.directionSelectorActive = r.ReadBoolean();
            d.directionSelectorRotationSpeed = r.ReadSingle();
            d.directionSelectorKickerIndex = r.ReadInt32();
            return d;
        }
    }

    // === String ===
    static void WS(BinaryWriter w, string s) { w.Write(s ?? ""); }
    /// <summary>
    /// ReadString reads the length prefix written by BinaryWriter.Write(string) and then that many
    /// UTF-8 bytes. An empty string costs just one prefix byte of 0.
    /// </summary>
    static string RS(BinaryReader r) { return r.ReadString(); }

    // === Vector3 ===
    static void WV3(BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
    /// <summary>
    /// A Vector3 is three floats in x, y, z order, 12 bytes in all. RV3 reads them back in that
    /// order because C# evaluates constructor arguments left to right.
    /// </summary>
    static Vector3 RV3(BinaryReader r) { return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }

    // === Quaternion ===
    static void WQ(BinaryWriter w, Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
    /// <summary>
    /// Quaternions are written x, y, z, w (16 bytes), matching the parameter order of the Unity
    /// Quaternion constructor used when reading.
    /// </summary>
    static Quaternion RQ(BinaryReader r) { return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }

    // === bool[] ===
    static void WBA(BinaryWriter w, bool[] a) {
        // For example, {true, false, true} writes count 3 and then bytes 1, 0, 1, seven bytes in
        // total, while null writes only the four-byte count 0.
        int n = a != null ? a.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) w.Write(a[i]);
    }
    static bool[] RBA(BinaryReader r) {
        // The count comes straight from the stream, so a misaligned buffer can yield a huge or
        // negative size here, and a negative value makes the array allocation throw.
        int n = r.ReadInt32();
        var a = new bool[n];
        for (int i = 0; i < n; i++) a[i] = r.ReadBoolean();
        return a;
    }

    // === BallSnapshot ===
    static void WBall(BinaryWriter w, BallSnapshot b) {
        // This presence-flag pattern is shared by the ball, camera, curtain, dead-ball and team
        // helpers: one bool byte, then the fields only when the object exists.
        bool has = b != null;
        w.Write(has);
        if (!has) return;
        // The ball record mixes 12-byte vectors with a 16-byte quaternion, so RBall must read them
        // in this same mixed order.
        WV3(w, b.position); WV3(w, b.velocity); WV3(w, b.angularVelocity); WQ(w, b.rotation);
        w.Write(b.spinDurationLeft); w.Write(b.spinAngle);
        w.Write(b.powerLevel);
        WS(w, b.elementStateName); WS(w, b.previousElementStateName); w.Write(b.fxState);
        w.Write(b.elementTeamId);
        WV3(w, b.previousPosition); w.Write(b.wasAirborne);
    }
    static BallSnapshot RBall(BinaryReader r) {
        bool has = r.ReadBoolean();
        if (!has) return null;
        // Object initializer assignments run top to bottom, so the order listed here is the byte
        // order and must match WBall.
        return new BallSnapshot {
            position = RV3(r), velocity = RV3(r), angularVelocity = RV3(r), rotation = RQ(r),
            spinDurationLeft = r.ReadSingle(), spinAngle = r.ReadSingle(),
            powerLevel = r.ReadInt32(),
            elementStateName = RS(r), previousElementStateName = RS(r), fxState = r.ReadInt32(),
            elementTeamId = r.ReadInt32(),
            previousPosition = RV3(r), wasAirborne = r.ReadBoolean()
        };
    }

    // === CameraSnapshot ===
    static void WCamera(BinaryWriter w, CameraSnapshot c) {
        bool has = c != null;
        w.Write(has);
        if (!has) return;
        // After the flag come the tracking flag and two vectors, then the zoom flag and three
        // position/rotation pairs. The RCamera initializer lists these fields in the same
        // sequence.
        w.Write(c.trackingActive); WV3(w, c.offenseBias); WV3(w, c.trackerPosition);
        w.Write(c.zoomActive);
        WV3(w, c.virtualCamPosition); WQ(w, c.virtualCamRotation);
        WV3(w, c.zoomCamPosition); WQ(w, c.zoomCamRotation);
        WV3(w, c.mainCamPosition); WQ(w, c.mainCamRotation);
    }
    static CameraSnapshot RCamera(BinaryReader r) {
        bool has = r.ReadBoolean();
        if (!has) return null;
        return new CameraSnapshot {
            trackingActive = r.ReadBoolean(), offenseBias = RV3(r), trackerPosition = RV3(r),
            zoomActive = r.ReadBoolean(),
            virtualCamPosition = RV3(r), virtualCamRotation = RQ(r),
            zoomCamPosition = RV3(r), zoomCamRotation = RQ(r),
            mainCamPosition = RV3(r), mainCamRotation = RQ(r)
        };
    }

    // === CurtainSnapshot ===
    static void WCurtain(BinaryWriter w, CurtainSnapshot c) {
        bool has = c != null;
        w.Write(has);
        if (!has) return;
        // The three values are read back as Int32, so a present curtain takes 1 + 3×4 = 13 bytes
        // and a null curtain takes the single flag byte 0.
        w.Write(c.state); w.Write(c.frameTimer); w.Write(c.duration);
    }
    static CurtainSnapshot RCurtain(BinaryReader r) {
        bool has = r.ReadBoolean();
        if (!has) return null;
        return new CurtainSnapshot { state = r.ReadInt32(), frameTimer = r.ReadInt32(), duration = r.ReadInt32() };
    }

    // === DeadBallSnapshot ===
    static void WDeadBall(BinaryWriter w, DeadBallSnapshot d) {
        bool has = d != null;
        w.Write(has);
        if (!has) return;
        w.Write(d.throwinTeamId); w.Write(d.throwinPlayerIndex); w.Write(d.throwinPartnerIndex);
        w.Write(d.kickerIndex); w.Write(d.ballReplaced);
        WV3(w, d.cornerKickPosition);
        w.Write(d.lastEvent);
    }
    static DeadBallSnapshot RDeadBall(BinaryReader r) {
        bool has = r.ReadBoolean();
        if (!has) return null;
        return new DeadBallSnapshot {
            throwinTeamId = r.ReadInt32(), throwinPlayerIndex = r.ReadInt32(), throwinPartnerIndex = r.ReadInt32(),
            kickerIndex = r.ReadInt32(), ballReplaced = r.ReadBoolean(),
            cornerKickPosition = RV3(r), lastEvent = r.ReadInt32()
        };
    }

    // === TeamSnapshot ===
    static void WTeam(BinaryWriter w, TeamSnapshot t) {
        bool has = t != null;
        w.Write(has);
        if (!has) return;
        // Score, scoreAdd and power are read back by RTeam as three Int32 values in this order.
        w.Write(t.score); w.Write(t.scoreAdd); w.Write(t.power);
    }
    static TeamSnapshot RTeam(BinaryReader r) {
        bool has = r.ReadBoolean();
        if (!has) return null;
        return new TeamSnapshot { score = r.ReadInt32(), scoreAdd = r.ReadInt32(), power = r.ReadInt32() };
    }

    // === SPState array ===
    static void WPlayers(BinaryWriter w, SPState[] players) {
        // Unlike the nested snapshots, player entries carry no presence flag, so the count alone
        // tells the reader how many full records follow.
        int n = players != null ? players.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) WPlayer(w, players[i]);
    }
    static SPState[] RPlayers(BinaryReader r) {
        int n = r.ReadInt32();
        var players = new SPState[n];
        for (int i = 0; i < n; i++) players[i] = RPlayer(r);
        return players;
    }

    /// <summary>
    /// Writes one player's state field by field, and RPlayer must read the same sequence. The
    /// action block at the end is optional and controlled by hasAction.
    /// </summary>
    static void WPlayer(BinaryWriter w, SPState p) {
        w.Write(p.teamId);
        w.Write(p.playerIndex);
        w.Write(p.isGoalKeeper);
        WV3(w, p.position); WQ(w, p.rotation);
        // The player state enum is stored as its Int32 value, so renumbering the enum changes the
        // meaning of previously saved buffers.
        w.Write((int)p.state);
        w.Write(p.stateTimer);
        WV3(w, p.posAtStateStart); WQ(w, p.rotAtStateStart);
        w.Write(p.skipStateUpdate);
        WS(w, p.currentAnimName);
        w.Write(p.animFrameCounter); w.Write(p.animTotalFrames); w.Write(p.animLooping);
        w.Write(p.speed); w.Write(p.accel);
        WV3(w, p.lastMove); WV3(w, p.moveDirection); WV3(w, p.lastIntent);
        WV3(w, p.targetPosition); w.Write(p.hasToMoveToTarget);
        WV3(w, p.directionAfterContrePied);
        w.Write(p.diveRight); w.Write(p.autoGotoCross);
        w.Write(p.ballGrabCooldown); w.Write(p.ballHitCooldown);
        WV3(w, p.ballDirection); w.Write(p.ballShot);
        w.Write(p.ballExtraForceDuration); w.Write(p.ballExtraForceScripted);
        w.Write(p.hp); w.Write(p.dashTimer);
        WQ(w, p.startRotation); WQ(w, p.savedRotation); WV3(w, p.savedPosition);
        WV3(w, p.crosshairShift); w.Write(p.rotY);
        w.Write(p.controllerAssignedDuringThisFrame);
        w.Write(p.throwinTop); w.Write(p.cornerShot); w.Write(p.goalkickShot);
        w.Write(p.projectileLaunched);
        w.Write(p.aiRandomTimer);
        WS(w, p.gkGenericDefenseAnim);
        WS(w, p.currentElementName);
        w.Write(p.punchVictimIndex);
        w.Write(p.hasAction);
        // The action follows only when hasAction is true, so record length varies per player, and
        // the reader checks the same flag before reading it.
        if (p.hasAction) WAction(w, p.action);
    }

    static SPState RPlayer(BinaryReader r) {
        var p = new SPState();
        p.teamId = r.ReadInt32();
        p.playerIndex = r.ReadInt32();
        p.isGoalKeeper = r.ReadBoolean();
        p.position = RV3(r); p.rotation = RQ(r);
        // The integer is cast back to the enum without a range check, so an unknown value is kept
        // as a plain numeric enum value.
        p.state = (SoccerPlayer.PlayerState)r.ReadInt32();
        p.stateTimer = r.ReadSingle();
        p.posAtStateStart = RV3(r); p.rotAtStateStart = RQ(r);
        p.skipStateUpdate = r.ReadBoolean();
        p.currentAnimName = RS(r);
        p.animFrameCounter = r.ReadInt32(); p.animTotalFrames = r.ReadInt32(); p.animLooping = r.ReadBoolean();
        p.speed = r.ReadSingle(); p.accel = r.ReadSingle();
        p.lastMove = RV3(r); p.moveDirection = RV3(r); p.lastIntent = RV3(r);
        p.targetPosition = RV3(r); p.hasToMoveToTarget = r.ReadBoolean();
        p.directionAfterContrePied = RV3(r);
        p.diveRight = r.ReadBoolean(); p.autoGotoCross = r.ReadBoolean();
        p.ballGrabCooldown = r.ReadSingle(); p.ballHitCooldown = r.ReadSingle();
        p.ballDirection = RV3(r); p.ballShot = r.ReadBoolean();
        p.ballExtraForceDuration = r.ReadSingle(); p.ballExtraForceScripted = r.ReadSingle();
        p.hp = r.ReadInt32(); p.dashTimer = r.ReadSingle();
        p.startRotation = RQ(r); p.savedRotation = RQ(r); p.savedPosition = RV3(r);
        p.crosshairShift = RV3(r); p.rotY = r.ReadSingle();
        p.controllerAssignedDuringThisFrame = r.ReadBoolean();
        p.throwinTop = r.ReadBoolean(); p.cornerShot = r.ReadBoolean(); p.goalkickShot = r.ReadBoolean();
        p.projectileLaunched = r.ReadBoolean();
        p.aiRandomTimer = r.ReadSingle();
        p.gkGenericDefenseAnim = RS(r);
        p.currentElementName = RS(r);
        p.punchVictimIndex = r.ReadInt32();
        p.hasAction = r.ReadBoolean();
        // When hasAction is false, p.action keeps the value it got from new SPState().
        if (p.hasAction) p.action = RAction(r);
        return p;
    }

    /// <summary>
    /// Writes an action record with no presence flag of its own, because the hasAction byte in
    /// WPlayer decides whether it appears.
    /// </summary>
    static void WAction(BinaryWriter w, ActionState a) {
        w.Write(a.rotateTowardsTarget);
        w.Write(a.speedRotationToTarget);
        WS(w, a.anim); WS(w, a.animMirrored);
        w.Write(a.lookAtGoal); w.Write(a.lookAtBall); w.Write(a.applyFlipZ);
        w.Write(a.soundStart); w.Write(a.soundImpact); w.Write(a.soundWhif);
        w.Write(a.impactBone); w.Write(a.impactMaxDistance);
        WV3(w, a.impactBaseVel); WV3(w, a.impactExtraVel);
        w.Write(a.invincibleToTackle); w.Write(a.invincibleToPunch);
        w.Write(a.target);
        w.Write(a.applyCorridorToReceiver); w.Write(a.transitTo);
        w.Write(a.spinAngle);
        w.Write(a.releaseBall);
        w.Write(a.randomYRotation);
        WQ(w, a.savedRotation);
        WV3(w, a.savedJoyDirection);
        w.Write(a.savedTargetPlayerIndex);
        w.Write(a.powerLevel);
        w.Write(a.airGlide); w.Write(a.airGlideSpeed); w.Write(a.slowmotionUntilImpact);
        w.Write(a.fxBoneName);
        w.Write(a.fxBone); w.Write(a.powerBonus); w.Write(a.imbueElement);
        w.Write(a.ignoreCrosshair);
    }

    /// <summary>
    /// Builds the action through an object initializer whose assignments run top to bottom, so the
    /// listed order is the read order and must match WAction.
    /// </summary>
    static ActionState RAction(BinaryReader r) {
        return new ActionState {
            rotateTowardsTarget = r.ReadBoolean(),
            speedRotationToTarget = r.ReadSingle(),
            anim = RS(r), animMirrored = RS(r),
            lookAtGoal = r.ReadBoolean(), lookAtBall = r.ReadBoolean(), applyFlipZ = r.ReadBoolean(),
            soundStart = r.ReadInt32(), soundImpact = r.ReadInt32(), soundWhif = r.ReadInt32(),
            impactBone = r.ReadInt32(), impactMaxDistance = r.ReadSingle(),
            impactBaseVel = RV3(r), impactExtraVel = RV3(r),
            invincibleToTackle = r.ReadBoolean(), invincibleToPunch = r.ReadBoolean(),
            target = r.ReadInt32(),
            applyCorridorToReceiver = r.ReadBoolean(), transitTo = r.ReadInt32(),
            spinAngle = r.ReadSingle(),
            releaseBall = r.ReadBoolean(),
            randomYRotation = r.ReadSingle(),
            savedRotation = RQ(r), savedJoyDirection = RV3(r), savedTargetPlayerIndex = r.ReadInt32(),
            powerLevel = r.ReadInt32(),
            airGlide = r.ReadBoolean(), airGlideSpeed = r.ReadSingle(), slowmotionUntilImpact = r.ReadBoolean(),
            fxBoneName = r.ReadInt32(),
            fxBone = r.ReadInt32(), powerBonus = r.ReadInt32(), imbueElement = r.ReadBoolean(),
            ignoreCrosshair = r.ReadBoolean()
        };
    }

    // === CPU AI snapshots ===
    static void WCpuAIs(BinaryWriter w, CpuAISnapshot[] ais) {
        int n = ais != null ? ais.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) {
            // The reader takes an Int32, a 12-byte vector, a float, a bool and three floats per
            // entry, which is 4 + 12 + 4 + 1 + 12 = 33 bytes each.
            w.Write(ais[i].controllerIndex);
            WV3(w, ais[i].target);
            w.Write(ais[i].nextTargetUpdate);
            w.Write(ais[i].shouldPassTheBall);
            w.Write(ais[i].harassmentTimer);
            w.Write(ais[i].harrassmentLimit);
            w.Write(ais[i].counterCloseToEnemy);
        }
    }
    static CpuAISnapshot[] RCpuAIs(BinaryReader r) {
        int n = r.ReadInt32();
        var ais = new CpuAISnapshot[n];
        for (int i = 0; i < n; i++) {
            // Each element gets a fresh CpuAISnapshot built in write order, and a count of 0
            // returns an empty array.
            ais[i] = new CpuAISnapshot {
                controllerIndex = r.ReadInt32(),
                target = RV3(r),
                nextTargetUpdate = r.ReadSingle(),
                shouldPassTheBall = r.ReadBoolean(),
                harassmentTimer = r.ReadSingle(),
                harrassmentLimit = r.ReadSingle(),
                counterCloseToEnemy = r.ReadSingle()
            };
        }
        return ais;
    }

    // === Inputs maps ===
    static void WInputsMaps(BinaryWriter w, InputsMapEntry[] entries) {
        int n = entries != null ? entries.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) {
            // Each entry is four values read back as Int32 (16 bytes), so for example two entries
            // take 4 + 2×16 = 36 bytes including the count.
            w.Write(entries[i].controllerIndex);
            w.Write(entries[i].playerAllIndex);
            w.Write(entries[i].driver);
            w.Write(entries[i].controlsMode);
        }
    }
    static InputsMapEntry[] RInputsMaps(BinaryReader r) {
        int n = r.ReadInt32();
        var entries = new InputsMapEntry[n];
        for (int i = 0; i < n; i++) {
            entries[i] = new InputsMapEntry {
                controllerIndex = r.ReadInt32(),
                playerAllIndex = r.ReadInt32(),
                driver = r.ReadInt32(),
                controlsMode = r.ReadInt32()
            };
        }
        return entries;
    }

    // === Trajectory (inside GameSnapshotData) ===
    static void WTrajectory(BinaryWriter w, GameSnapshotData d) {
        // The trajectory arrays are each written with their own count, so positions, velocities
        // and rotations are stored independently, whatever their lengths.
        w.Write(d.trajectoryActive);
        w.Write(d.trajectoryPlaybackFrame);
        w.Write(d.trajectoryPredictedFrames);
        WV3A(w, d.trajectoryPositions);
        WV3A(w, d.trajectoryVelocities);
        WQA(w, d.trajectoryRotations);
        w.Write(d.trajectorySpinAngle); w.Write(d.trajectorySpinLeft);
        w.Write(d.trajectoryGroundHitFrame);
        WV3(w, d.trajectoryGroundHitPosition);
        // The goal and keeper hit flags reuse the same bool-array format as subStates.
        WBA(w, d.trajectoryIntersectsGoal);
        WBA(w, d.trajectoryIntersectsKeeper);
        WV3A(w, d.trajectoryGoalIntersectionPos);
        WFA(w, d.trajectoryGoalIntersectionTime);
        WV3A(w, d.trajectoryKeeperIntersectionPos);
        WFA(w, d.trajectoryKeeperIntersectionTime);
    }
    /// <summary>
    /// Fills the trajectory fields of an existing d in place, in WTrajectory's order, at the same
    /// point in Deserialize where WTrajectory runs in Serialize.
    /// </summary>
    static void RTrajectory(BinaryReader r, GameSnapshotData d) {
        d.trajectoryActive = r.ReadBoolean();
        d.trajectoryPlaybackFrame = r.ReadInt32();
        d.trajectoryPredictedFrames = r.ReadInt32();
        d.trajectoryPositions = RV3A(r);
        d.trajectoryVelocities = RV3A(r);
        d.trajectoryRotations = RQA(r);
        d.trajectorySpinAngle = r.ReadSingle(); d.trajectorySpinLeft = r.ReadSingle();
        d.trajectoryGroundHitFrame = r.ReadInt32();
        d.trajectoryGroundHitPosition = RV3(r);
        d.trajectoryIntersectsGoal = RBA(r);
        d.trajectoryIntersectsKeeper = RBA(r);
        d.trajectoryGoalIntersectionPos = RV3A(r);
        d.trajectoryGoalIntersectionTime = RFA(r);
        d.trajectoryKeeperIntersectionPos = RV3A(r);
        d.trajectoryKeeperIntersectionTime = RFA(r);
    }

    /// <summary>
    /// Vector3 arrays use an Int32 count and then 12 bytes per element, so three positions take 4 +
    /// 36 = 40 bytes, and a null array becomes an empty one on read.
    /// </summary>
    static void WV3A(BinaryWriter w, Vector3[] a) {
        int n = a != null ? a.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) WV3(w, a[i]);
    }
    static Vector3[] RV3A(BinaryReader r) {
        int n = r.ReadInt32();
        var a = new Vector3[n];
        for (int i = 0; i < n; i++) a[i] = RV3(r);
        return a;
    }
    /// <summary>
    /// Uses the same count-prefixed layout with 16 bytes per quaternion, so one rotation takes 4 +
    /// 16 = 20 bytes.
    /// </summary>
    static void WQA(BinaryWriter w, Quaternion[] a) {
        int n = a != null ? a.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) WQ(w, a[i]);
    }
    static Quaternion[] RQA(BinaryReader r) {
        int n = r.ReadInt32();
        var a = new Quaternion[n];
        for (int i = 0; i < n; i++) a[i] = RQ(r);
        return a;
    }
    /// <summary>
    /// Float arrays store 4 bytes per element after the count, so for example {0.5, 1.2} takes 4 +
    /// 8 = 12 bytes.
    /// </summary>
    static void WFA(BinaryWriter w, float[] a) {
        int n = a != null ? a.Length : 0;
        w.Write(n);
        for (int i = 0; i < n; i++) w.Write(a[i]);
    }
    static float[] RFA(BinaryReader r) {
        int n = r.ReadInt32();
        var a = new float[n];
        for (int i = 0; i < n; i++) a[i] = r.ReadSingle();
        return a;
    }
}
