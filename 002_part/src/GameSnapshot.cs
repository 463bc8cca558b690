/*
 * Converts the live match into a GameSnapshotData record and back, for save states. Capture reads
 * the game's own fields, the ball, camera, dead-ball rules, team scores, each player's own state,
 * CPU AI values, controller-to-player maps, the trajectory predictor and the direction selector.
 * It stores players as indices into Team.allPlayers, teams as 0 (none), 1 or 2, and element assets
 * by name, so the record holds only plain values. Apply checks the version, writes the values back
 * in a fixed order and rebuilds references from the same indices. It then refreshes what depends
 * on them: zoom, time scale, HUD, animation frames and transforms. An index resolves to whatever
 * sits at that position at load time, so Team.allPlayers and the controller list must keep the
 * order they had at capture.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Game;

/// <summary>
/// Captures and restores a full game state snapshot for save/load (save states).
/// </summary>
public static class GameSnapshot
{
    /// <summary>
    /// Captures the current game state into a serializable DTO.
    /// </summary>
    public static GameSnapshotData Capture(Game game)
    {
        GameSnapshotData data = new GameSnapshotData();
        // Apply rejects any save whose version is not exactly CURRENT_VERSION (5), so that constant
        // must change whenever the snapshot layout changes.
        data.version = GameSnapshotData.CURRENT_VERSION;
        // Local time as text, for display only; Apply never reads it.
        data.timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        // Game state — if paused, capture the underlying state (not PAUSE/None)
        // so that loading a state while paused re-enters the saved state correctly.
        GameState stateToCapture = game.m_state;
        DipSwitch flagsToCapture = game.dipSwitches;
        // The state and its flags are swapped together, so a save made from the pause menu stores
        // a matching pair.
        if (stateToCapture == GameState.PAUSE)
        {
            stateToCapture = game.m_stateBeforePause;
            flagsToCapture = game.m_flagsBeforePause;
        }
        // If still None (pause menu opened from INGAME — dipSwitches were set to None),
        // check if the save/load menu is open; if so the game was being played.
        if (flagsToCapture == DipSwitch.None
            && game.m_saveStateUI != null
            && game.m_saveStateUI.IsOpen)
        {
            flagsToCapture = DipSwitch.Gameplay;
        }
        data.gameState = (int)stateToCapture;
        data.stateTimer = game.m_stateTimer;
        data.stateTimerUnscaled = game.m_stateTimerUnscaled;
        data.dipSwitches = (int)flagsToCapture;
        // Cloned so later changes to game.subStates cannot alter the snapshot; a null array is
        // saved as null, and Apply then keeps whatever substates are current.
        data.subStates = game.subStates != null ? (bool[])game.subStates.Clone() : null;
        // The remaining match time lives in a static on Game, not on the instance, and Apply
        // writes it back the same way.
        data.remainingTime = Game.s_remainingTime;
        data.kickoffTeamId = game.m_kickoffTeamId;
        data.slowMotionEnabled = game.m_slowMotionEnabled;
        data.freezeDuration = game.m_freezeDuration;
        data.outOfBoundsState = (int)game.outOfBoundsState;
        data.ballEventName = game.m_ballEventName;
        data.ballEventPosition = game.m_ballEventPosition;

        // HUD Big Label
        if (game.m_hud is HUD4K hud4k && hud4k != null)
        {
            // Only a HUD4K's main label text is read; with any other HUD the label is saved as
            // empty, and Apply then shows a blank big label.
            data.hudBigLabel = hud4k.tmpMainLabel.text;
        }
        else
        {
            data.hudBigLabel = "";
        }

        // References
        data.ballOwnerIndex = PlayerToIndex(game.m_ballOwner);
        data.lastOwnerIndex = PlayerToIndex(game.m_lastOwner);
        data.lastToTouchIndex = PlayerToIndex(game.m_lastToTouch);
        data.ballPowerLevel = (int)game.m_ballPowerLevel;

        // Ball
        Ball ball = game.m_gameBall;
        // Element assets are saved by name and resolved again by ResolveElement. The element team
        // is encoded as 0 for none, 1 for team1 and 2 for any other team.
        data.ball = new BallSnapshot
        {
            position = ball.transform.position,
            velocity = ball.m_velocity,
            angularVelocity = Vector3.zero,
            rotation = ball.transform.rotation,
            spinDurationLeft = ball.spinDurationLeft,
            spinAngle = ball.m_spinAngle,
            powerLevel = (int)ball.powerLevel,
            elementStateName = ball.elementState != null ? ball.elementState.name : null,
            previousElementStateName = ball.previousElementState != null ? ball.previousElementState.name : null,
            fxState = (int)ball.GetFXState(),
            elementTeamId = ball.elementTeam == null ? 0 : (ball.elementTeam == game.team1 ? 1 : 2),
            previousPosition = ball.m_previousPosition,
            wasAirborne = ball.m_wasAirborne,
        };
        // Kept apart from the ball's own previousPosition; Apply restores both.
        data.lastBallPosition = game.m_lastBallPosition;

        // Camera state
        data.camera = new CameraSnapshot
        {
            trackingActive = game.m_camera.trackingActive,
            offenseBias = Vector3.zero,
            trackerPosition = game.m_camera.GetTrackerPosition(),
            zoomActive = game.m_camera.IsZoomActive(),
            virtualCamPosition = game.m_camera.VirtualCamera.transform.position,
            virtualCamRotation = game.m_camera.VirtualCamera.transform.rotation,
            zoomCamPosition = game.m_camera.ZoomCamera.transform.position,
            zoomCamRotation = game.m_camera.ZoomCamera.transform.rotation,
            mainCamPosition = game.m_camera.MainCamera.transform.position,
            mainCamRotation = game.m_camera.MainCamera.transform.rotation,
        };
        // Dead-ball data uses the same encodings as the ball: team as 0/1/2, players as list
        // indices, and the boundary event as its integer value.
        DeadBall db = game.m_deadBall;
        data.deadBall = new DeadBallSnapshot
        {
            throwinTeamId = db.throwinTeam == null ? 0 : (db.throwinTeam == game.team1 ? 1 : 2),
            throwinPlayerIndex = PlayerToIndex(db.throwinPlayer),
            throwinPartnerIndex = PlayerToIndex(db.throwinPartner),
            kickerIndex = PlayerToIndex(db.kicker),
            ballReplaced = db.ballReplaced,
            cornerKickPosition = db.cornerKickPosition,
            lastEvent = (int)db.lastEvent,
        };
        // Saved as text; Apply parses it back as a ulong, and an empty or unparsable string leaves
        // the generator's current state unchanged.
        data.rngState = DeterministicRandom.GetState().ToString();
        data.matchSeed = game.matchSeed;

        // Teams
        data.team1 = new TeamSnapshot { score = game.team1.score, scoreAdd = game.team1.scoreAdd, power = game.team1.power };
        data.team2 = new TeamSnapshot { score = game.team2.score, scoreAdd = game.team2.scoreAdd, power = game.team2.power };

        // Players
        var allPlayers = Team.allPlayers;
        // Sized to the current player count, and each player serializes itself; Apply restores by
        // position and stops at the shorter of the saved and current counts.
        data.players = new SPState[allPlayers.Count];
        for (int i = 0; i < allPlayers.Count; i++)
        {
            data.players[i] = allPlayers[i].CaptureState();
        }

        // CpuAI states + inputsMap from all PlayerControllers
        var cpuAIEntries = new List<CpuAISnapshot>();
        // Only controllers that have a CPU AI are recorded, each tagged with its position in this
        // list so Apply can look it up again by index.
        var allControllers = SFInput.getPlayerControllers();
        for (int ci = 0; ci < allControllers.Count; ci++)
        {
            PlayerController pc = allControllers[ci];
            if (pc.ai != null)
            {
                cpuAIEntries.Add(CaptureCpuAI(pc, ci));
            }
        }
        data.cpuAIs = cpuAIEntries.ToArray();
        // Each team's controller-to-player map is flattened into index pairs plus the controller's
        // driver and controls mode, because Apply clears and rebuilds both maps from these.
        data.inputsMapsTeam1 = CaptureInputsMap(game.team1);
        data.inputsMapsTeam2 = CaptureInputsMap(game.team2);

        // Trajectory predictor
        TrajectoryPredictor traj = game.m_trajectoryPredictor;
        // Playback data is saved only while a trajectory is playing; with no predictor or no
        // playback, trajectoryActive stays false and Apply stops any playback on load.
        if (traj != null && traj.isPlayingTrajectory)
        {
            data.trajectoryActive = true;
            data.trajectoryPlaybackFrame = traj.playbackFrame;
            data.trajectoryPredictedFrames = traj.predictedFrames;
            data.trajectorySpinAngle = traj.streamSpinAngle;
            data.trajectorySpinLeft = traj.streamSpinLeft;

            // Only the first predictedFrames entries are copied, so the saved arrays are exactly
            // that long; with predictedFrames 40, positions 0 to 39 are kept and later slots are
            // dropped.
            int n = traj.predictedFrames;
            data.trajectoryPositions = new Vector3[n];
            data.trajectoryVelocities = new Vector3[n];
            data.trajectoryRotations = new Quaternion[n];
            System.Array.Copy(traj.positions, data.trajectoryPositions, n);
            System.Array.Copy(traj.velocities, data.trajectoryVelocities, n);
            System.Array.Copy(traj.rotations, data.trajectoryRotations, n);

            // The simulation's in-progress state is saved alongside the frames, so playback
            // resumes from the same ball state rather than from the first frame.
            data.simPosition = traj.simState.position;
            data.simVelocity = traj.simState.velocity;
            data.simRotation = traj.simState.rotation;
            data.simSpinAngle = traj.simState.spinAngle;
            data.simSpinTimeLeft = traj.simState.spinTimeLeft;
        }

        // Trajectory ground/goal/keeper data (every frame, even when not playing)
        if (traj != null)
        {
            data.trajectoryGroundHitFrame = traj.groundHitFrame;
            data.trajectoryGroundHitPosition = traj.groundHitPosition;
            // Cloned so the snapshot is not changed by later frames; Apply reads entries 0 and 1
            // of each of these arrays.
            data.trajectoryIntersectsGoal = (bool[])traj.intersectsGoal.Clone();
            data.trajectoryIntersectsKeeper = (bool[])traj.intersectsKeeper.Clone();
            data.trajectoryGoalIntersectionPos = (Vector3[])traj.goalIntersectionPos.Clone();
            data.trajectoryGoalIntersectionTime = (float[])traj.goalIntersectionTime.Clone();
            data.trajectoryKeeperIntersectionPos = (Vector3[])traj.keeperIntersectionPos.Clone();
            data.trajectoryKeeperIntersectionTime = (float[])traj.keeperIntersectionTime.Clone();
        }
        else
        {
            // Without a predictor the ground-hit frame is -1 and the goal and keeper arrays stay
            // null, so Apply skips its per-goal copy.
            data.trajectoryGroundHitFrame = -1;
            data.trajectoryGroundHitPosition = Vector3.zero;
        }

        // Direction selector
        if (game.directionSelector != null)
        {
            data.directionSelectorCurrentVec = game.directionSelector.SaveCurrentVec();
            game.directionSelector.CaptureState(out Vector3 capDir, out float capMaxY,
                out bool capActive, out float capSpeed);
            data.directionSelectorDirBase = capDir;
            data.directionSelectorMaxRotY = capMaxY;
            data.directionSelectorActive = capActive;
            data.directionSelectorRotationSpeed = capSpeed;
            // The kicker is saved as a list index; Apply attaches that player's move input only if
            // the index is within range, otherwise it passes no input delegate.
            data.directionSelectorKickerIndex = game.directionSelector.GetDelegatePlayerIndex();
        }

        return data;
    }

    /// <summary>
    /// Restores the game state from a snapshot DTO.
    /// </summary>
    public static bool Apply(Game game, GameSnapshotData data)
    {
        // A mismatch returns false before anything is written, so the game is left unchanged.
        if (data.version != GameSnapshotData.CURRENT_VERSION)
        {
            Debug.LogError($"[SaveState] Version mismatch: save={data.version}, current={GameSnapshotData.CURRENT_VERSION}. Cannot load.");
            return false;
        }

        // Force unpause: ensure timeScale is 1 and pause menu is closed
        Time.timeScale = 1f;
        // Unity's time scale and the game's own copy are both reset here; near the end they are
        // set again from the saved slow-motion and freeze values.
        Game.s_timeScale = 1f;
        // The pause menu is hidden because loading never leaves the game paused, even when the
        // save came from a paused state.
        game.ingamePauseMenu.gameObject.SetActive(false);

        // Fetched once and used below to turn every saved index back into a player.
        var allPlayers = Team.allPlayers;

        // Game state
        game.m_state = (GameState)data.gameState;
        game.m_stateTimer = data.stateTimer;
        game.m_stateTimerUnscaled = data.stateTimerUnscaled;
        // MasterTick is always OR'd in, so a restored game is marked as ongoing even if the saved flags
        // lacked it.
        game.dipSwitches = (DipSwitch)(data.dipSwitches | (int)DipSwitch.MasterTick); // ensure ONGAME
        // Restore substates
        if (data.subStates != null)
        {
            // Cloned so the snapshot can be applied again later without sharing an array with the
            // live game.
            game.subStates = (bool[])data.subStates.Clone();
        }
        Game.s_remainingTime = data.remainingTime;
        game.m_kickoffTeamId = data.kickoffTeamId;
        game.m_slowMotionEnabled = data.slowMotionEnabled;
        game.m_freezeDuration = data.freezeDuration;
        // The out-of-bounds state is stored as a GameState value, so it is cast back to that type.
        game.outOfBoundsState = (GameState)data.outOfBoundsState;
        game.m_ballEventName = data.ballEventName;
        game.m_ballEventPosition = data.ballEventPosition;

        // Teams
        game.team1.score = data.team1.score;
        game.team1.scoreAdd = data.team1.scoreAdd;
        game.team1.power = data.team1.power;
        game.team2.score = data.team2.score;
        game.team2.scoreAdd = data.team2.scoreAdd;
        game.team2.power = data.team2.power;
        // Scores and power have just changed, so each team's cached switch priorities are cleared
        // and recomputed on next use.
        game.team1.InvalidateSwitchPriorityCache();
        game.team2.InvalidateSwitchPriorityCache();

        // RNG
        if (!string.IsNullOrEmpty(data.rngState) && ulong.TryParse(data.rngState, out ulong rngVal))
        {
            // Restoring the generator state together with the match seed lets later random draws
            // repeat as they did after the save.
            DeterministicRandom.SetState(rngVal);
        }
        game.matchSeed = data.matchSeed;

        // Players
        for (int i = 0; i < data.players.Length && i < allPlayers.Count; i++)
        {
            // Players are restored before the ball and the references; players beyond the saved
            // count are left as they are.
            allPlayers[i].ApplyState(data.players[i], allPlayers);
        }

        // Ball
        Ball ball = game.m_gameBall;
        ball.m_position = data.ball.position; // set field directly — avoids MovePosition clamp and movement-trace recording
        // The transform is set as well as the field, so the ball is drawn at the restored spot
        // from the first frame.
        ball.transform.position = data.ball.position;
        ball.transform.rotation = data.ball.rotation;
        ball.m_previousPosition = data.ball.previousPosition;
        game.m_lastBallPosition = data.lastBallPosition;
        ball.m_velocity = data.ball.velocity;
        ball.m_wasAirborne = data.ball.wasAirborne;
        ball.spinDurationLeft = data.ball.spinDurationLeft;
        ball.m_spinAngle = data.ball.spinAngle;
        ball.powerLevel = (Ball.PowerLevel)data.ball.powerLevel;
        // Decodes the 0/1/2 encoding from Capture: 1 gives team1, 2 gives team2, and any other
        // value gives no team.
        ball.elementTeam = data.ball.elementTeamId == 1 ? game.team1
                          : data.ball.elementTeamId == 2 ? game.team2
                          : null;
        game.m_ballPowerLevel = (Ball.PowerLevel)data.ballPowerLevel;
        // An unknown or empty element name falls back to the ball's neutral element, while the
        // previous element may stay null.
        ball.elementState = ResolveElement(data.ball.elementStateName, game) ?? ball.neutralElement;
        ball.previousElementState = ResolveElement(data.ball.previousElementStateName, game);

        // References
        game.m_ballOwner = IndexToPlayer(data.ballOwnerIndex, allPlayers);
        // Out-of-range indices, including the -1 that Capture writes for null, come back as null.
        game.m_lastOwner = IndexToPlayer(data.lastOwnerIndex, allPlayers);
        game.m_lastToTouch = IndexToPlayer(data.lastToTouchIndex, allPlayers);

        // A snapshot without dead-ball data leaves the current DeadBall values in place.
        if (data.deadBall != null)
        {
            DeadBall db = game.m_deadBall;
            db.throwinTeam = data.deadBall.throwinTeamId == 1 ? game.team1
                          : data.deadBall.throwinTeamId == 2 ? game.team2 : null;
            db.throwinPlayer = IndexToPlayer(data.deadBall.throwinPlayerIndex, allPlayers);
            db.throwinPartner = IndexToPlayer(data.deadBall.throwinPartnerIndex, allPlayers);
            db.kicker = IndexToPlayer(data.deadBall.kickerIndex, allPlayers);
            db.ballReplaced = data.deadBall.ballReplaced;
            db.cornerKickPosition = data.deadBall.cornerKickPosition;
            db.lastEvent = (DeadBall.BoundaryEvent)data.deadBall.lastEvent;
        }

        // Restore inputsMap COMPLETELY: clear, apply playerController.driver from team maps, then rebuild
        game.team1.inputsMap.Clear();
        game.team2.inputsMap.Clear();

        // An entry is skipped when either its controller or its player index no longer resolves,
        // so the rebuilt map can hold fewer entries than at save time. Each controller that is
        // kept is also moved onto team1.
        if (data.inputsMapsTeam1 != null)
        {
            foreach (var entry in data.inputsMapsTeam1)
            {
                PlayerController pc = SFInput.getPlayerControllerByIndex(entry.controllerIndex);
                SoccerPlayer sp = IndexToPlayer(entry.playerAllIndex, allPlayers);
                if (pc != null && sp != null)
                {
                    pc.driver = (PlayerController.Driver)entry.driver;
                    pc.controlsMode = (PlayerController.ControlsMode)entry.controlsMode;
                    game.team1.inputsMap[pc] = sp;
                    pc.team = game.team1;
                    pc.teamID = Team.ID.T1;
                }
            }
        }
        // Same rebuild for team2, with kept controllers reassigned to team2.
        if (data.inputsMapsTeam2 != null)
        {
            foreach (var entry in data.inputsMapsTeam2)
            {
                PlayerController pc = SFInput.getPlayerControllerByIndex(entry.controllerIndex);
                SoccerPlayer sp = IndexToPlayer(entry.playerAllIndex, allPlayers);
                if (pc != null && sp != null)
                {
                    pc.driver = (PlayerController.Driver)entry.driver;
                    pc.controlsMode = (PlayerController.ControlsMode)entry.controlsMode;
                    game.team2.inputsMap[pc] = sp;
                    pc.team = game.team2;
                    pc.teamID = Team.ID.T2;
                }
            }
        }

        // CPU AI state
        if (data.cpuAIs != null)
        {
            foreach (var aiState in data.cpuAIs)
            {
                // A controller with no AI gets a new CPUAI only if it already belongs to a team;
                // otherwise its entry is skipped. Controllers missing from the snapshot keep their
                // AI as it is.
                PlayerController pc = SFInput.getPlayerControllerByIndex(aiState.controllerIndex);
                if (pc != null)
                {
                    if (pc.ai == null)
                    {
                        if (pc.team == null)
                            continue;
                        pc.ai = new CPUAI(pc.team, pc);
                    }

                    pc.ai.m_target = aiState.target;
                    pc.ai.nextTargetUpdate = aiState.nextTargetUpdate;
                    pc.ai.shouldPassTheBall = aiState.shouldPassTheBall;
                    pc.ai.harassmentTimer = aiState.harassmentTimer;
                    pc.ai.harrassmentLimit = aiState.harrassmentLimit;
                    pc.ai.counterCloseToEnemy = aiState.counterCloseToEnemy;
                }
            }
        }

        // Cursors — destroy existing children and clear static array
        if (Team.cursors != null)
        {
            // Each cursor object is destroyed and then the static array is set to null, so no
            // cursor from before the load stays on screen.
            foreach (Cursor cursor in Team.cursors)
            {
                if (cursor != null)
                    GameObject.Destroy(cursor.gameObject);
            }
            Team.cursors = null;
        }

        // Trajectory predictor
        TrajectoryPredictor trajPred = game.m_trajectoryPredictor;
        if (trajPred != null)
        {
            // The saved arrays are copied into the predictor's existing arrays, which must be at
            // least as long as the saved frame count.
            if (data.trajectoryActive && data.trajectoryPositions != null)
            {
                int n = data.trajectoryPositions.Length;
                System.Array.Copy(data.trajectoryPositions, trajPred.positions, n);
                System.Array.Copy(data.trajectoryVelocities, trajPred.velocities, n);
                System.Array.Copy(data.trajectoryRotations, trajPred.rotations, n);
                trajPred.predictedFrames = data.trajectoryPredictedFrames;
                trajPred.playbackFrame = data.trajectoryPlaybackFrame;
                trajPred.streamSpinAngle = data.trajectorySpinAngle;
                trajPred.streamSpinLeft = data.trajectorySpinLeft;
                trajPred.isPlayingTrajectory = true;

                trajPred.simState = new DeterministicBallSim.State
                {
                    position = data.simPosition,
                    velocity = data.simVelocity,
                    rotation = data.simRotation,
                    spinAngle = data.simSpinAngle,
                    spinTimeLeft = data.simSpinTimeLeft,
                };
            }
            else
            {
                // Playback stops, but the predictor's arrays keep their current contents.
                trajPred.isPlayingTrajectory = false;
            }

            // Trajectory-derived ground/goal/keeper data (always restored)
            trajPred.SetGroundHitState(data.trajectoryGroundHitFrame, data.trajectoryGroundHitPosition);
            if (data.trajectoryIntersectsGoal != null)
            {
                // Exactly two entries are copied, one per goal, matching the arrays Capture
                // cloned.
                for (int ti = 0; ti < 2; ti++)
                {
                    trajPred.intersectsGoal[ti] = data.trajectoryIntersectsGoal[ti];
                    trajPred.intersectsKeeper[ti] = data.trajectoryIntersectsKeeper[ti];
                    trajPred.goalIntersectionPos[ti] = data.trajectoryGoalIntersectionPos[ti];
                    trajPred.goalIntersectionTime[ti] = data.trajectoryGoalIntersectionTime[ti];
                    trajPred.keeperIntersectionPos[ti] = data.trajectoryKeeperIntersectionPos[ti];
                    trajPred.keeperIntersectionTime[ti] = data.trajectoryKeeperIntersectionTime[ti];
                }
            }
        }

        // Direction selector
        if (game.directionSelector != null)
        {
            game.directionSelector.LoadCurrentVec(data.directionSelectorCurrentVec);
            DirectionSelector.InputDelegate delegateInput = null;
            // The kicker index is checked against the current player list; an index of -1 or a
            // stale one gives a null input delegate.
            if (data.directionSelectorKickerIndex >= 0 && data.directionSelectorKickerIndex < allPlayers.Count)
            {
                delegateInput = allPlayers[data.directionSelectorKickerIndex].getPlayerMoveInput;
            }
            game.directionSelector.RestoreState(
                data.directionSelectorDirBase, data.directionSelectorMaxRotY,
                data.directionSelectorActive, data.directionSelectorRotationSpeed,
                delegateInput);
        }

        // Camera
        if (data.camera != null)
        {
            // The zoom camera is switched on or off explicitly, so the view matches the saved zoom
            // state whichever one was active before.
            if (data.camera.zoomActive)
                game.m_camera.ActivateZoom();
            else
                game.m_camera.DeactivateZoom();

            game.m_camera.trackingActive = data.camera.trackingActive;
        }

        // Slow motion / freeze frame timeScale
        if (data.slowMotionEnabled)
        {
            // Slow motion takes precedence over freeze; only when it is off does a positive freeze
            // duration give the fixed 0.05 scale, and otherwise time runs at 1.
            game.enableSlowMotion(0.25f);
        }
        else if (data.freezeDuration > 0f)
        {
            Time.timeScale = 0.05f;
            Game.s_timeScale = 0.05f;
        }
        else
        {
            Time.timeScale = 1.0f;
            Game.s_timeScale = 1.0f;
        }

        // Update HUD colors/score and big label
        game.updateHUD();
        game.m_hud.setBigLabel(data.hudBigLabel ?? "");

        // Restore animation visuals so the correct frame is shown without waiting for an anim tick
        for (int i = 0; i < data.players.Length && i < allPlayers.Count; i++)
        {
            SoccerPlayer sp = allPlayers[i];
            // Only players with an animation player and a non-empty current animation name get
            // their frame redrawn.
            if (sp.m_animPlayer != null && !string.IsNullOrEmpty(sp.m_currentAnimName))
            {
                sp.m_animPlayer.setAnimFrame(sp.m_currentAnimName, sp.animFrameIndex);
            }
            if (SoccerPlayer.s_showAnimDebug && sp.debugCanvas != null)
            {
                sp.debugCanvas.gameObject.SetActive(true);
                sp.debugText.text = $"{sp.m_currentAnimName}-{sp.animFrameIndex}";
            }
            // Auras are switched off for every restored player.
            sp.setAuraActivation(false);
        }

        // Restore visual transforms after animation reconstitution (which may overwrite them)
        for (int i = 0; i < data.players.Length && i < allPlayers.Count; i++)
        {
            SoccerPlayer sp = allPlayers[i];
            sp.transform.position = sp.m_position;
            sp.transform.rotation = sp.m_rotation;
        }

        // Mark that a snapshot was applied this frame.
        game.m_snapshotAppliedThisFrame = true;

        // True means every step above has run.
        return true;
    }

    // ─── Helpers ──────────────────────────────────────────

    /// <summary>Converts a SoccerPlayer reference to its index in Team.allPlayers (-1 if null).</summary>
    private static int PlayerToIndex(SoccerPlayer p)
    {
        // A linear search by reference, so a player not found in the list also gives -1.
        if (p == null) return -1;
        var all = Team.allPlayers;
        for (int i = 0; i < all.Count; i++)
            if (all[i] == p) return i;
        return -1;
    }

    /// <summary>Converts an index back to a SoccerPlayer reference (null if out of range).</summary>
    private static SoccerPlayer IndexToPlayer(int index, List<SoccerPlayer> all)
    {
        // Any index outside 0 to Count − 1, including -1, gives null.
        if (index < 0 || index >= all.Count) return null;
        return all[index];
    }

    /// <summary>Resolves an ElementFXSO by asset name from the neutral and team ScriptableObjects.</summary>
    private static ElementFXSO ResolveElement(string name, Game game)
    {
        // Searches the neutral element first, then team1's element, then team2's; the first asset
        // whose name matches is returned, so two assets with the same name resolve to the earlier
        // one.
        if (string.IsNullOrEmpty(name)) return null;

        // Check neutral first
        if (game.m_neutralElement != null && game.m_neutralElement.name == name)
            return game.m_neutralElement;

        if (game.team1.scriptableObject.elementSO != null
            && game.team1.scriptableObject.elementSO.name == name)
            return game.team1.scriptableObject.elementSO;

        if (game.team2.scriptableObject.elementSO != null
            && game.team2.scriptableObject.elementSO.name == name)
            return game.team2.scriptableObject.elementSO;

        // Not found by name in the SOs — keep null.
        return null;
    }

    /// <summary>Captures CPUAI state from a PlayerController.</summary>
    private static CpuAISnapshot CaptureCpuAI(PlayerController pc, int rawIndex)
    {
        // rawIndex is the controller's position in SFInput's controller list, which Apply passes
        // to getPlayerControllerByIndex.
        return new CpuAISnapshot
        {
            controllerIndex = rawIndex,
            target = pc.ai.m_target,
            nextTargetUpdate = pc.ai.nextTargetUpdate,
            shouldPassTheBall = pc.ai.shouldPassTheBall,
            harassmentTimer = pc.ai.harassmentTimer,
            harrassmentLimit = pc.ai.harrassmentLimit,
            counterCloseToEnemy = pc.ai.counterCloseToEnemy,
        };
    }

    /// <summary>Captures a team's current inputsMap state.</summary>
    private static InputsMapEntry[] CaptureInputsMap(Team team)
    {
        // One entry per map pair. IndexOf gives -1 for a controller missing from SFInput's list,
        // and PlayerToIndex gives -1 for an unknown player; Apply skips an entry whose controller
        // or player it cannot resolve.
        var list = new List<InputsMapEntry>();
        foreach (var kvp in team.inputsMap)
        {
            list.Add(new InputsMapEntry
            {
                controllerIndex = SFInput.getPlayerControllers().IndexOf(kvp.Key),
                playerAllIndex = PlayerToIndex(kvp.Value),
                driver = (int)kvp.Key.driver,
                controlsMode = (int)kvp.Key.controlsMode,
            });
        }
        return list.ToArray();
    }
}
