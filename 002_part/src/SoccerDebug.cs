/*
 * Provides a table of named debug commands for a running soccer match, along with the static
 * methods behind them. A caller can run a command at once by name through Execute. It can also
 * pick one with Select and fire it later through Run, which reads the shared current entry. Most
 * commands act on the live Game.Instance: they move players or the ball, force a game state
 * through initState, or kick the ball with a computed velocity. Others log diagnostics about
 * renderers, shaders, controllers or bones. Some spread their work over time, through coroutines
 * hosted on Game or SKMain, or through a frame counter that BoneLogTick counts down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class SoccerDebug
{
    /// <summary>
    /// Maps each display name to its description and action, and Execute and Select look keys up
    /// here, so a name must match exactly, including case and spaces. Lambdas wrap commands that
    /// need arguments, such as CornerKick's signed corner or SetMeter's power, so every value is a
    /// parameterless Action. Quickload applies the snapshot only when Load returns non-null, and
    /// then starts the ball collision log. The FPS entries set vSyncCount to 0 first, because Unity
    /// ignores targetFrameRate while vsync is on.
    /// </summary>
    public static readonly Dictionary<string, Entry> all = new()
    {
        ["Owner Right"] = new Entry("Moves ball owner to x=20", OwnerRight),
        ["Owner Left"] = new Entry("Moves ball owner to x=-20", OwnerLeft),
        ["Owner Left Then Right"] = new Entry("Moves ball owner to x=-20, then x=20 after 3s", OwnerLeftThenRight),
        ["Throw In"] = new Entry("Team 1 throw-in from right sideline", ThrowIn),
        ["Player Near Goal"] = new Entry("Place player in front of opponent goal", PlayerNearGoal),
        ["Activate All Auras"] = new Entry("Turn on all player auras", ActivateAllAuras),
        ["Deactivate All Auras"] = new Entry("Turn off all player auras", DeactivateAllAuras),
        ["Toggle Zoom Camera"] = new Entry("Toggle zoom camera priority", ToggleZoomCamera),
        ["Slow Motion"] = new Entry("Toggle 0.25x time scale", ToggleSlowMotion),
        ["Skip To Kickoff"] = new Entry("Skip menus, jump straight to kickoff", SkipToKickoff),
        ["1P vs 2P + Switch Priority"] = new Entry("Restart in 1P vs 2P with switch priority display on", PvPWithSwitchPriority),
        ["Instant Game End"] = new Entry("Jump to final whistle", InstantGameEnd),
        ["Instant Team1 Win"] = new Entry("Force team1 score > team2 then final whistle", InstantTeam1Win),
        ["Instant Team2 Win"] = new Entry("Force team2 score > team1 then final whistle", InstantTeam2Win),
        ["Instant CUP Win"] = new Entry("Fill defeated list so current match is the final, then team1 win", InstantCupWin),
        ["Export Replay"] = new Entry("Export current match recording as .sfr file", () => GameRecorder.ExportReplay()),
        ["Toggle Player Editor"] = new Entry("Open or close the in-game player editor", TogglePlayerEditor),
        ["Corner Kick Top-Right"] = new Entry("Corner kick from x=1, z=1", () => CornerKick(1, 1)),
        ["Corner Kick Bottom-Right"] = new Entry("Corner kick from x=1, z=-1", () => CornerKick(1, -1)),
        ["Corner Kick Top-Left"] = new Entry("Corner kick from x=-1, z=1", () => CornerKick(-1, 1)),
        ["Corner Kick Bottom-Left"] = new Entry("Corner kick from x=-1, z=-1", () => CornerKick(-1, -1)),
        ["Goal Kick (CPU)"] = new Entry("Force a team-2 (CPU) goal kick; the CPU GK should take it", GoalKickCpu),
        ["Force Ball to Player 1"] = new Entry("Give ball ownership to team 1 player 0", ForceBallToPlayer1),
        ["Meter 100"] = new Entry("Set team1 power to 100 (1 level)", () => SetMeter(100)),
        ["Meter 200"] = new Entry("Set team1 power to 200 (2 levels)", () => SetMeter(200)),
        ["Meter 300"] = new Entry("Set team1 power to 300 (3 levels)", () => SetMeter(300)),
        ["Meter 0"] = new Entry("Set both teams power to 0", () => SetMeter(0)),
        ["Hero In Range"] = new Entry("Ball to team1 hero at 20m from goal, 2 levels", HeroInRange),
        ["Super Fury Now"] = new Entry("Stage hero + fire SUPER FURY immediately, burst 4 screenshots to Temp/burst_*.png", SuperFuryNow),
        ["GK Battery"] = new Entry("Fire the dive-battery shots at the t2 keeper, watchable", GKBatteryLive),
        ["Select SKMain"] = new Entry("Select SKMain in Unity Inspector", SelectSKMain),
        ["Reset Camera"] = new Entry("Force camera position to origin", ResetCamera),
        ["Test Palette"] = new Entry("Enter palette test state", TestPalette),
        ["Shoot At Bar"] = new Entry("Ball 10m from right goal, shoot at crossbar", ShootAtBar),
        ["Cross From Center"] = new Entry("Cross action facing right from center of pitch", CrossFromCenter),
        ["Benchmark Sim"] = new Entry("Run 100k sim steps and measure time", BenchmarkSim),
        ["Pass To GK"] = new Entry("Pass ball toward opposing goalkeeper", PassToGK),
        ["Shoot Lucarne"] = new Entry("Shoot toward top corner of goal (away from GK)", ShootLucarne),
        ["Practice Mode"] = new Entry("Practice shoot mode on practice stage", PracticeMode),
        ["Shoot At Sideline"] = new Entry("Shoot ball toward throw-in line from 2m away", ShootAtSideline),
        ["Shoot At Goal"] = new Entry("Shoot ball into goal from 10m out", ShootAtGoal),
        ["Test Goal Detection"] = new Entry("Run automated goal/boundary detection tests", TestGoalDetection),
        ["Quicksave"] = new Entry("Save state to quicksave slot", () => { SaveStateManager.Save(GameSnapshot.Capture(Game.Instance), "quicksave", ""); Debug.Log("[SaveState] QUICKSAVE via debug"); }),
        ["Quickload"] = new Entry("Load state from quicksave slot", () => { var d = SaveStateManager.Load("quicksave"); if (d != null) { GameSnapshot.Apply(Game.Instance, d); BallCollisionSystem.StartDetLog(); } }),
        ["Replay Determinism Test"] = new Entry("Run 4 replays and compare for divergence", () => ReplayDeterminismTest.TriggerTest()),
        ["Log Bone Positions"] = new Entry("Log key bone world positions for Player 1", () => LogBonePositions()),
        ["Uncap FPS"] = new Entry("Disable vsync and framerate cap", () => { UnityEngine.QualitySettings.vSyncCount = 0; Application.targetFrameRate = -1; Debug.Log("[SoccerDebug] FPS uncapped (vsync=0, targetFrameRate=-1)"); }),
        ["Cap FPS 60"] = new Entry("Re-enable 60fps cap", () => { UnityEngine.QualitySettings.vSyncCount = 0; Application.targetFrameRate = 60; Debug.Log("[SoccerDebug] FPS capped at 60"); }),
        ["Toggle HUD Update"] = new Entry("Short-circuit HUD4K.Update body", () => { HUD4K.s_skipUpdate = !HUD4K.s_skipUpdate; Debug.Log($"[SoccerDebug] HUD4K.s_skipUpdate={HUD4K.s_skipUpdate}"); }),
        ["Analyze Player Rendering"] = new Entry("Tally active renderers / passes / materials on player 0", AnalyzePlayerRendering),
        ["Toggle All Outlines"] = new Entry("Strip/restore OutlineShader materials on every player", ToggleAllOutlines),
        ["List All Shaders"] = new Entry("Enumerate every shader in use across all active renderers", ListAllShaders),
        ["Test URI Replay"] = new Entry("Download replay by ID from server and play it", TestUriReplay),
        ["Dump Controllers"] = new Entry("Log all PlayerController drivers and game state", DumpControllers),
    };

    /// <summary>
    /// Logs the game state, match mode and game type, then one line for each controller returned by
    /// SFInput. It returns early when there is no Game, because the first log dereferences it.
    /// </summary>
    static void DumpControllers()
    {
        var game = Game.Instance;
        if (game == null) { Debug.Log("[DIAG] No Game.Instance"); return; }
        Debug.Log($"[DIAG] state={game.m_state} matchMode={SKMain.s_matchMode} gameType={SKMain.Instance.GetGameType()}");
        foreach (var pc in SFInput.getPlayerControllers())
            Debug.Log($"[DIAG] team={pc.teamID} driver={pc.driver} hw={pc.hardwareDriver} ch={pc.inputChannel}");
    }

    static void ListAllShaders()
    {
        // Collects only renderers on active objects. No sort order is asked for, because the
        // results are regrouped by shader below.
        var renderers = UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        // Groups (material name, hierarchy path) pairs by shader name. A renderer with two slots
        // on the same shader adds two pairs, so the counts are material slots, not renderers.
        var byShader = new Dictionary<string, List<(string mat, string path)>>();
        foreach (var r in renderers)
        {
            if (r == null) continue;
            var mats = r.sharedMaterials;
            foreach (var m in mats)
            {
                // Null materials and materials with no shader are skipped, so they neither print
                // nor count.
                if (m == null || m.shader == null) continue;
                string sn = m.shader.name;
                if (!byShader.TryGetValue(sn, out var list)) { list = new List<(string, string)>(); byShader[sn] = list; }
                var path = new System.Text.StringBuilder();
                var t = r.transform;
                // Builds the full path from the scene root down to the renderer by prepending each
                // ancestor's name, giving for example Root/Player/Mesh.
                while (t != null)
                {
                    if (path.Length > 0) path.Insert(0, '/');
                    path.Insert(0, t.name);
                    t = t.parent;
                }
                list.Add((m.name, path.ToString()));
            }
        }

        var sb = new System.Text.StringBuilder();
        sb.Append("[Shaders] Active renderers: ").Append(renderers.Length)
          .Append(" | Unique shaders: ").Append(byShader.Count).AppendLine();
        var ordered = new List<KeyValuePair<string, List<(string, string)>>>(byShader);
        // Sorts by descending slot count, so the most used shader prints first.
        ordered.Sort((a, b) => b.Value.Count.CompareTo(a.Value.Count));
        foreach (var kv in ordered)
        {
            sb.Append("  ").Append(kv.Value.Count.ToString().PadLeft(4)).Append("  ").AppendLine(kv.Key);
            var uniqueMats = new HashSet<string>();
            foreach (var e in kv.Value) uniqueMats.Add(e.Item1);
            sb.Append("        (").Append(uniqueMats.Count).Append(" unique materials: ");
            int i = 0;
            // i is incremented before the cap check, so at most six names print. On the seventh
            // pass, ", " is appended, i becomes 7, "..." is written and the loop stops.
            foreach (var mn in uniqueMats)
            {
                if (i++ > 0) sb.Append(", ");
                if (i > 6) { sb.Append("..."); break; }
                sb.Append(mn);
            }
            sb.AppendLine(")");

            int shown = 0;
            foreach (var e in kv.Value)
            {
                // Lists only the first three renderer paths for each shader.
                if (shown++ >= 3) break;
                sb.Append("        → ").AppendLine(e.Item2);
            }
        }
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Holds each stripped renderer's original shared-material array so ToggleAllOutlines can put
    /// it back. It is filled by the strip pass and emptied after a restore.
    /// </summary>
    static readonly Dictionary<Renderer, Material[]> s_outlineBackup = new();

    static void ToggleAllOutlines()
    {
        if (Game.Instance == null) { Debug.Log("[Outlines] No Game"); return; }

        // s_outlinesStripped chooses between stripping and restoring. Every call that gets past
        // the Game check flips it.
        if (!s_outlinesStripped)
        {
            int count = 0;
            s_outlineBackup.Clear();
            foreach (var p in Team.allPlayers)
            {
                if (p == null) continue;
                var renderers = p.GetComponentsInChildren<Renderer>();
                foreach (var r in renderers)
                {
                    if (r == null) continue;
                    var mats = r.sharedMaterials;
                    bool changed = false;
                    // This first pass only checks whether any slot uses one of the two outline
                    // shader graphs. Renderers without them are not touched, not backed up and not
                    // counted.
                    foreach (var m in mats)
                    {
                        if (m != null && m.shader != null &&
                            (m.shader.name == "Shader Graphs/OutlineShader" ||
                             m.shader.name == "Shader Graphs/OutlineAuraShader"))
                        {
                            changed = true; break;
                        }
                    }
                    if (!changed) continue;
                    // The original array is stored before the shortened one is built and assigned,
                    // so the restore branch has something to put back.
                    s_outlineBackup[r] = mats;
                    var newMats = new List<Material>(mats.Length);
                    foreach (var m in mats)
                    {
                        // Null slots are carried over as null, and only outline materials are
                        // dropped, which shortens the array. For example, [Skin, Outline, Face]
                        // becomes [Skin, Face].
                        if (m == null) { newMats.Add(null); continue; }
                        if (m.shader != null &&
                            (m.shader.name == "Shader Graphs/OutlineShader" ||
                             m.shader.name == "Shader Graphs/OutlineAuraShader"))
                            continue; // drop
                        newMats.Add(m);
                    }
                    r.sharedMaterials = newMats.ToArray();
                    count++;
                }
            }
            s_outlinesStripped = true;
            // count is the number of renderers changed, not the number of materials removed.
            Debug.Log($"[Outlines] STRIPPED on {count} renderers across {Team.allPlayers.Count} players");
        }
        else
        {
            int count = 0;
            foreach (var kv in s_outlineBackup)
            {
                // Renderers destroyed since the strip compare equal to null under Unity's object
                // equality and are skipped. The backup is still cleared afterwards.
                if (kv.Key == null) continue;
                kv.Key.sharedMaterials = kv.Value;
                count++;
            }
            s_outlineBackup.Clear();
            s_outlinesStripped = false;
            Debug.Log($"[Outlines] RESTORED on {count} renderers");
        }
    }

    /// <summary>
    /// Reports rendering statistics for team 1's first player in a single log message. It lists
    /// each active renderer's path and material slots, then total shader passes, unique materials
    /// and shaders, renderer counts by body category, and pass sums by shader.
    /// </summary>
    static void AnalyzePlayerRendering()
    {
        if (Game.Instance == null) { Debug.Log("[Analyze] No Game instance"); return; }
        var p = Game.Instance.team1.players[0];
        if (p == null) { Debug.Log("[Analyze] No player"); return; }

        // includeInactive false limits the tally to renderers whose objects are active in the
        // hierarchy.
        var renderers = p.GetComponentsInChildren<Renderer>(includeInactive: false);
        int rendActive = renderers.Length;
        int totalPasses = 0;
        var mats = new HashSet<Material>();
        var shaders = new HashSet<Shader>();
        var passByShader = new Dictionary<string, int>();
        var byCategory = new Dictionary<string, int>();

        var dbg = new System.Text.StringBuilder();
        dbg.AppendLine($"[Analyze] Player 0 active renderers = {rendActive}");
        dbg.AppendLine("  Per-renderer path + material slots:");
        foreach (var r in renderers)
        {
            if (r == null) continue;
            var ms = r.sharedMaterials;
            var path = new System.Text.StringBuilder();
            var t = r.transform;
            // The walk stops below the player's own transform, so paths are relative to the player
            // and leave out its name.
            while (t != null && t != p.transform)
            {
                if (path.Length > 0) path.Insert(0, '/');
                path.Insert(0, t.name);
                t = t.parent;
            }
            dbg.Append("    ").Append(path).Append("  [").Append(ms.Length).Append("]: ");
            for (int i = 0; i < ms.Length; i++)
            {
                if (i > 0) dbg.Append(" | ");
                if (ms[i] == null) { dbg.Append("null"); continue; }
                dbg.Append(ms[i].name).Append(" (")
                   .Append(ms[i].shader != null ? ms[i].shader.name : "no-shader").Append(")");
            }
            dbg.AppendLine();
        }

        // A second loop over the same renderers does the counting, kept apart from the listing
        // above.
        foreach (var r in renderers)
        {
            if (r == null) continue;
            var ms = r.sharedMaterials;
            int passesForThisRenderer = 0;
            foreach (var m in ms)
            {
                if (m == null) continue;
                mats.Add(m);
                // A material with no shader still counts as a unique material but adds no shader
                // and no passes.
                if (m.shader == null) continue;
                shaders.Add(m.shader);
                // passCount is added once per slot. A material shared by two renderers adds its
                // passes twice to totalPasses, but appears only once in the unique sets.
                int passes = m.passCount;
                passesForThisRenderer += passes;
                totalPasses += passes;
                string sn = m.shader.name;
                if (!passByShader.ContainsKey(sn)) passByShader[sn] = 0;
                passByShader[sn] += passes;
            }

            // Category: find Skinning parent; the bone root is the direct child of Skinning above this renderer.
            string category = "other";
            // The walk goes up until it reaches a transform whose parent is named Skinning. If it
            // reaches the root without finding one, bt ends null and the renderer is counted under
            // "other".
            var bt = r.transform;
            while (bt != null && !(bt.parent != null && bt.parent.name == "Skinning")) bt = bt.parent;
            if (bt != null && bt.parent != null && bt.parent.name == "Skinning")
                category = bt.name;
            if (!byCategory.ContainsKey(category)) byCategory[category] = 0;
            byCategory[category]++;
        }

        dbg.AppendLine($"  Total passes (sum of material.passCount): {totalPasses}");
        dbg.AppendLine($"  Unique materials: {mats.Count}");
        dbg.AppendLine($"  Unique shaders:   {shaders.Count}");
        dbg.AppendLine("  Per-category renderer counts:");
        foreach (var kv in byCategory) dbg.AppendLine($"    {kv.Key,-20} {kv.Value}");
        dbg.AppendLine("  Per-shader pass totals:");
        foreach (var kv in passByShader) dbg.AppendLine($"    {kv.Value,4}  {kv.Key}");
        Debug.Log(dbg.ToString());
    }
    /// <summary>
    /// Pairs a readable description, which Run logs, with the action that Run and Execute invoke.
    /// </summary>
    public class Entry
    {
        public string description;
        public Action action;

        public Entry(string description, Action action)
        {
            this.description = description;
            this.action = action;
        }
    }

    /// <summary>
    /// Set by Select and read by Run. While it is null, Run does nothing.
    /// </summary>
    public static Entry current;
    /// <summary>
    /// True between a strip and the restore that follows it.
    /// </summary>
    static bool s_outlinesStripped;

    /// <summary>
    /// Invokes the selected entry and logs its description rather than its key. Calling it again
    /// repeats the action, so commands with side effects such as restarts need their own guard, as
    /// PvPWithSwitchPriority has.
    /// </summary>
    public static void Run()
    {
        if (current == null) return;
        Debug.Log("[SoccerDebug] Running: " + current.description);
        current.action();
    }

    /// <summary>
    /// Counts how many more BoneLogTick calls should log. LogBonePositions sets it to 10 and each
    /// tick takes one away.
    /// </summary>
    static int s_boneLogFrames;

    static void LogBonePositions()
    {
        s_boneLogFrames = 10;
    }

    /// <summary>
    /// Produces output only when something calls it, once per frame. The counter is decremented
    /// before the anim-player check, so frames with no anim player still use up the ten.
    /// </summary>
    public static void BoneLogTick()
    {
        if (s_boneLogFrames <= 0) return;
        s_boneLogFrames--;
        var p = Game.Instance.team1.players[0];
        var anim = p.m_animPlayer;
        if (anim == null) return;

        var hips = anim.GetBone(HumanBodyBones.Hips);
        var lHand = anim.GetBone(HumanBodyBones.LeftHand);
        var rFoot = anim.GetBone(HumanBodyBones.RightFoot);

        // Estimates the baked clip frame: the state timer times the animation speed gives clip
        // time, which is divided by clip.speed when that is positive and then multiplied by the
        // sample rate. For example, timer 0.5, speed factor 1, clip speed 1 and 30 fps give frame
        // 15.
        var meta = AnimMeta.GetSpeed(p.m_currentAnimName);
        float clipTime = p.m_stateTimer * meta;
        // When the clip is not found, the default struct has sampleFps 0, so the log shows frame 0
        // and frameCount 0.
        var clip = BakedBoneData.TryGetClip(p.m_currentAnimName, out var cd) ? cd : default;
        float frame = (clip.speed > 0 ? clipTime / clip.speed : clipTime) * clip.sampleFps;
        // A looping clip wraps by frameCount - 1, so in a 21-frame loop frame 25 becomes 5.
        if (clip.isLooping && clip.frameCount > 1)
            frame = frame % (clip.frameCount - 1);
        // The null-conditional positions print blank for bones that GetBone did not return.
        Debug.Log($"[BoneLog] F{GameRecorder.s_frameCount} anim='{p.m_currentAnimName}' t={p.m_stateTimer:F3} clipT={clipTime:F3} frame={frame:F1}/{clip.frameCount} " +
                  $"hips={hips?.position:F4} lHand={lHand?.position:F4} rFoot={rFoot?.position:F4}");
    }

    /// <summary>
    /// Runs a command immediately by exact key and leaves current unchanged. An unknown name only
    /// logs a warning.
    /// </summary>
    public static void Execute(string name)
    {
        if (all.TryGetValue(name, out var entry))
        {
            Debug.Log("[SoccerDebug] Executing: " + name);
            entry.action();
        }
        else
            Debug.LogWarning("[SoccerDebug] Not found: '" + name + "'");
    }

    /// <summary>
    /// Stores the entry for a later Run. An unknown name leaves the previous selection in place.
    /// </summary>
    public static void Select(string name)
    {
        if (all.TryGetValue(name, out var entry))
        {
            Debug.Log("[SoccerDebug] Selected: " + name);
            current = entry;
        }
        else
            Debug.LogWarning("[SoccerDebug] Not found: '" + name + "'");
    }

    static void OwnerRight()
    {
        PlaceOwner(20);
    }

    static void OwnerLeft()
    {
        PlaceOwner(-20);
    }

    /// <summary>
    /// The second move runs three seconds later on a coroutine hosted by Game. PlaceOwner reads the
    /// owner again at that moment, so it moves whoever then holds the ball, or nobody.
    /// WaitForSeconds uses scaled time, so at the 0.25 slow-motion scale the delay lasts twelve
    /// real seconds.
    /// </summary>
    static void OwnerLeftThenRight()
    {
        PlaceOwner(-20);
        Game.Instance.StartCoroutine(Delayed(3, () => PlaceOwner(20)));
    }

    /// <summary>
    /// Sets the last toucher to a team 2 player and places the event on the positive-z sideline at
    /// x=20, half of PITCH_SIZE.y out. Both fields are written before initState enters THROW_IN.
    /// </summary>
    static void ThrowIn()
    {
        Game game = Game.Instance;
        game.m_lastToTouch = game.team2.players[0];
        game.m_ballEventPosition = new Vector3(20, 0, Game.PITCH_SIZE.y / 2);
        game.initState(Game.GameState.THROW_IN);
    }

    static void PlayerNearGoal()
    {
        Game game = Game.Instance;
        game.initState(Game.GameState.INGAME);
        SoccerPlayer p1 = game.team1.players[0];
        // Scaling the goal position by 0.7 puts the player 70% of the way from the origin toward
        // the opponent goal. A goal at (50,0,0) would give (35,0,0).
        p1.transform.position = p1.team.opposite.getOwnGoalPosition() * 0.7f;
        p1.transform.LookAt(p1.team.opposite.getOwnGoalPosition());
        game.setBallOwner(p1);

        // Every opponent, the keeper included, is stacked on team 1's own goal position, clearing
        // the way to the target goal.
        foreach (SoccerPlayer sp in p1.team.opposite.players)
            sp.transform.position = p1.team.getOwnGoalPosition();
    }

    static void ActivateAllAuras()
    {
        // Applies to every entry in Team.allPlayers, with no null check.
        foreach (SoccerPlayer sp in Team.allPlayers)
            sp.setAuraActivation(true);
    }

    static void DeactivateAllAuras()
    {
        foreach (SoccerPlayer sp in Team.allPlayers)
            sp.setAuraActivation(false);
    }

    static void ToggleZoomCamera()
    {
        Game.Instance.shortcutToggleVCamPriorities();
    }

    /// <summary>
    /// Switches between 1 and 0.25. Any scale other than exactly 1 goes back to 1. Game.s_timeScale
    /// and the slow-motion flag are updated to match Time.timeScale.
    /// </summary>
    static void ToggleSlowMotion()
    {
        Time.timeScale = Time.timeScale == 1f ? 0.25f : 1f;
        Game.s_timeScale = Time.timeScale;
        Game.Instance.m_slowMotionEnabled = Time.timeScale != 1f;
    }

    static void SkipToKickoff()
    {
        Game.Instance.initState(Game.GameState.KICKOFF);
    }

    /// <summary>
    /// The switch-list choice is saved to PlayerPrefs and to the static display setting before the
    /// mode check, so a repeated call still refreshes them.
    /// </summary>
    static void PvPWithSwitchPriority()
    {
        PlayerPrefs.SetString("Debug Switch List", "Team 1 + Team 2");
        PlayerPrefs.Save();
        Game.s_switchListDisplay = Game.SwitchListDisplay.Both;
        // Already in PvP (as after its own restart, when Run repeats it at READY) it does not restart.
        if (SKMain.s_matchMode == SKMain.MatchMode.PvP) return;
        SKMain.s_matchMode = SKMain.MatchMode.PvP;
        if (Game.Instance != null)
        {
            // Applies the new match mode before restarting from INIT, and only when a Game exists.
            // Without one, only the static mode changes.
            Game.Instance.ApplyMatchMode();
            Game.Instance.initState(Game.GameState.INIT);
        }
    }

    static void InstantGameEnd()
    {
        Game.Instance.initState(Game.GameState.FINAL_WHISTLE);
    }

    /// <summary>
    /// Reads a replay ID from the Temp folder beside the project's Assets folder and deletes the
    /// file straight after reading it. The ID is used once even when parsing fails, and a value
    /// that is not an integer aborts with an error.
    /// </summary>
    static void TestUriReplay()
    {
        string idFile = System.IO.Path.Combine(Application.dataPath, "..", "Temp", "uri_replay_id.txt");
        if (!System.IO.File.Exists(idFile))
        {
            Debug.LogError("[SoccerDebug] Write replay ID to Temp/uri_replay_id.txt first");
            return;
        }
        string idStr = System.IO.File.ReadAllText(idFile).Trim();
        System.IO.File.Delete(idFile);
        if (!int.TryParse(idStr, out int gameId))
        {
            Debug.LogError($"[SoccerDebug] Invalid replay ID: {idStr}");
            return;
        }
        Debug.Log($"[SoccerDebug] Testing URI replay download for ID {gameId}");
        ReplayBrowser.DownloadAndPlayById(SKMain.Instance, gameId);
    }

    /// <summary>
    /// Raises team 1's score only when needed: 2–2 becomes 3–2, while 4–1 stays as it is. The final
    /// whistle then follows.
    /// </summary>
    static void InstantTeam1Win()
    {
        var game = Game.Instance;
        game.team1.score = Mathf.Max(game.team1.score, game.team2.score + 1);
        game.initState(Game.GameState.FINAL_WHISTLE);
    }

    /// <summary>
    /// Mirrors InstantTeam1Win for team 2: 1–1 becomes 1–2.
    /// </summary>
    static void InstantTeam2Win()
    {
        var game = Game.Instance;
        game.team2.score = Mathf.Max(game.team2.score, game.team1.score + 1);
        game.initState(Game.GameState.FINAL_WHISTLE);
    }

    /// <summary>
    /// Marks every playable team except the player's and the current opponent as defeated, so the
    /// match in progress is the only one left, then forces a team 1 win. With eight teams, player 0
    /// and opponent 5, the defeated list becomes 1, 2, 3, 4, 6, 7.
    /// </summary>
    static void InstantCupWin()
    {
        if (!SKMain.s_cupActive)
        {
            Debug.LogWarning("[SoccerDebug] Instant CUP Win requires cup mode (ARCADE MODE) to be active");
            return;
        }
        int playerTeam = SKMain.s_cupPlayerTeamIndex;
        int opponent = SKMain.s_cupCurrentOpponent;
        if (opponent < 0)
        {
            Debug.LogWarning("[SoccerDebug] Instant CUP Win: no current opponent — are you mid-match?");
            return;
        }
        int teamCount = SKMain.Instance.playableTeams.Length;
        // Clearing first keeps earlier entries and duplicates out of the list.
        SKMain.s_cupDefeatedTeams.Clear();
        for (int i = 0; i < teamCount; i++)
        {
            if (i == playerTeam) continue;
            if (i == opponent) continue;
            SKMain.s_cupDefeatedTeams.Add(i);
        }
        InstantTeam1Win();
    }

    /// <summary>
    /// Only x and z of the event position are overwritten, with signed unit values selecting the
    /// corner. y keeps its previous value.
    /// </summary>
    static void CornerKick(float x, float z)
    {
        Game game = Game.Instance;
        game.m_ballEventPosition.x = x;
        game.m_ballEventPosition.z = z;
        game.initState(Game.GameState.CORNER_KICK);
    }

    static void GoalKickCpu()
    {
        Game game = Game.Instance;
        game.m_ballEventName = "GoalKick2";   // team 2 (CPU)
        game.initState(Game.GameState.GOAL_KICK);
    }

    /// <summary>
    /// Closes an open editor directly. Otherwise it only raises Game.editorNeeded and does not open
    /// an editor here.
    /// </summary>
    static void TogglePlayerEditor()
    {
        if (PlayerEditor.Instance != null)
            PlayerEditor.Instance.quit();
        else
            Game.editorNeeded = true;
    }

    static void ForceBallToPlayer1()
    {
        Game game = Game.Instance;
        // Hands the ball to the first entry of the shared Team.allPlayers list.
        game.setBallOwner(Team.allPlayers[0]);
    }

    /// <summary>
    /// Sets team 1's power, and team 2's only when the value is zero, so other values leave team 2
    /// as it was. It then writes a broad state dump covering controllers, loading, ball, ball VFX,
    /// players and event systems.
    /// </summary>
    static void SetMeter(int power)
    {
        if (Game.Instance == null || SKMain.Instance == null)
        {
            Debug.Log("[Debug] SetMeter: no live game (edit mode?) — skipped");
            return;
        }
        Game.Instance.team1.power = power;
        if (power == 0) Game.Instance.team2.power = 0;
        Debug.Log($"[Debug] team1.power={Game.Instance.team1.power} team2.power={Game.Instance.team2.power}");

        var g = Game.Instance;
        var s = new System.Text.StringBuilder();
        s.AppendLine($"--- dump state={g.m_state} dip={g.dipSwitches} p1={g.team1.power} p2={g.team2.power}");
        foreach (var pc in SFInput.getPlayerControllers())
        {
            if (pc == null) continue;
            // Looks for the controller's player in team 1 first and falls back to team 2.
            // Controllers with no assigned player are skipped.
            var p1 = g.team1.getAssignedPlayer(pc);
            var p2 = g.team2.getAssignedPlayer(pc);
            var p = p1 != null ? p1 : p2;
            if (p == null) continue;
            s.AppendLine($"    pc[{pc.inputChannel}] driver={pc.driver} team={pc.teamID} -> {p.name} t{p.m_teamId} state={p.m_state} dash={p.dashTimer:F1} hasBall={p.hasBall()}");
        }

        // Reads private SKMain instance fields by reflection. If a name is not found, the ?.
        // prints that value blank instead of throwing.
        var loadingField = typeof(SKMain).GetField("loadingInProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var loadingScene = typeof(SKMain).GetField("loadingScene", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var useCurtain = typeof(SKMain).GetField("useCurtain", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        s.AppendLine($"    curtain={Curtain.Instance.state} loading={loadingField?.GetValue(SKMain.Instance)} scene={loadingScene?.GetValue(SKMain.Instance)} useCurtain={useCurtain?.GetValue(SKMain.Instance)} recorder={GameRecorder.IsActive}");
        var ballPos = g.getBallPosition();
        var ballVel = g.getBallVelocity();
        var ballBall = g.getBall();
        s.AppendLine($"    ball=({ballPos.x:F2},{ballPos.y:F2},{ballPos.z:F2}) vel={ballVel.magnitude:F1} owner={(g.getBallOwner() != null ? g.getBallOwner().name : "none")} power={g.getBallPowerLevel()}"
                     + $" element={(g.getBallElement() != null ? g.getBallElement().name : "none")} elementTeam={(ballBall.elementTeam != null ? ballBall.elementTeam.teamID.ToString() : "none")} wasAirborne={ballBall.m_wasAirborne}");
        // Probe the VisualEffect on the ball's ShaderBall child.
        try
        {
            // A missing child or component throws here. The exception is caught below and logged
            // as text, so the rest of the dump still runs.
            var shaderBallT = ballBall.transform.Find("ShaderBall");
            var visualEffect = shaderBallT.GetComponent<UnityEngine.VFX.VisualEffect>();
            // The set keeps one element asset from being logged twice when the neutral element and
            // a team share it.
            var checkedSOs = new HashSet<ElementFXSO>();
            if (ballBall.neutralElement != null) checkedSOs.Add(ballBall.neutralElement);
            foreach (var team in SKMain.Instance.playableTeams)
                if (team != null && team.elementSO != null) checkedSOs.Add(team.elementSO);
            foreach (var so in checkedSOs)
                s.AppendLine($"    vfx {so.name}: idle={visualEffect.GetBool(so.triggerBallTrailIdle)} shoot={visualEffect.GetBool(so.triggerBallTrailShoot)}");
            s.AppendLine($"    prevElement={(ballBall.previousElementState != null ? ballBall.previousElementState.name : "null")} elementState={(ballBall.elementState != null ? ballBall.elementState.name : "null")}");
        }
        catch (System.Exception e)
        {
            s.AppendLine($"    vfx probe failed: {e.Message}");
        }
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            if (sp == null) continue;
            var opt = sp.getOptimizedPosition(false, 0f);
            s.AppendLine($"    p t{sp.m_teamId}#{sp.m_playerIndex} {sp.m_state} pos=({sp.m_position.x:F1},{sp.m_position.z:F1}) opt=({opt.x:F1},{opt.z:F1}) anim={sp.m_currentAnimName} ctl={sp.hasController()}");
        }
        foreach (var es in UnityEngine.Object.FindObjectsByType<UnityEngine.EventSystems.EventSystem>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            s.AppendLine($"    eventSystem '{es.gameObject.name}' scene='{es.gameObject.scene.name}' activeSelf={es.gameObject.activeSelf} activeInHierarchy={es.gameObject.activeInHierarchy}");
        }
        // Appends to Temp/newmeta.log relative to the working directory. Any file error is
        // swallowed, so the console log still happens.
        try { System.IO.File.AppendAllText("Temp/newmeta.log", s.ToString()); } catch {}
        Debug.Log(s.ToString());
    }

    /// <summary>
    /// Stages team 1's hero 20 units toward negative x from team 2's goal position, facing it and
    /// in MOVE state. The ball sits 0.1 above that point with zero velocity and belongs to the
    /// hero, who is given a controller. Power is set to SUPER_FURY_COST. Both m_position and the
    /// transform are written so they agree.
    /// </summary>
    static void HeroInRange()
    {
        Game game = Game.Instance;
        SoccerPlayer hero = game.team1.getHero();

        Vector3 target = game.getTargetGoalPosition(1); // team2's goal
        Vector3 placed = target + new Vector3(-20, 0, 0);
        hero.m_position = placed;
        hero.transform.position = placed;
        hero.lookAt(target);
        hero.initState(SoccerPlayer.PlayerState.MOVE);
        game.setBallOwner(hero);
        game.setBallPosition(placed + Vector3.up * 0.1f);
        game.getBall().m_velocity = Vector3.zero;
        hero.assignController();

        game.team1.power = Game.SUPER_FURY_COST;
        Debug.Log($"[Debug] hero={hero.name} at {placed}, power={Game.SUPER_FURY_COST}, dist to goal={(target - placed).magnitude}");
    }

    static void SuperFuryNow()
    {
        // Staging comes first, so the hero owns the ball and has the power cost before
        // startSuperFury is called.
        HeroInRange();
        Game game = Game.Instance;
        Game.StartScreenshotBurst(30);
        game.startSuperFury(game.team1.getHero());
        Debug.Log("[Debug] SUPER FURY fired; bursting screenshots to Temp/burst_*.png");
    }

    static void GKBatteryLive()
    {
        // Runs the battery as a coroutine on SKMain, so the shots play out over many frames.
        SKMain.Instance.StartCoroutine(GKBatteryRoutine());
    }

    /// <summary>
    /// Fires each scripted shot in turn at team 2's keeper. Before each shot it resets the keeper
    /// to (48,0,0), frees the ball and parks everyone else, waits 0.6s and kicks from team 1's
    /// first player. It then watches for up to 2.5s for a save, a goal or a goal kick and logs the
    /// result with the keeper's dive prediction error. Totals print at the end.
    /// </summary>
    static System.Collections.IEnumerator GKBatteryRoutine()
    {
        Game game = Game.Instance;
        SoccerPlayer gk = null;
        // If several team 2 players are flagged as keeper, the last one found is used.
        foreach (SoccerPlayer sp in game.team2.players)
            if (sp != null && sp.m_isGoalKeeper) gk = sp;

        var gkHome = new Vector3(48, 0, 0);
        SoccerPlayer kicker = game.team1.players[0];
        // Each tuple holds a label, the ball origin, the aim point and the horizontal speed.
        var shots = new[]
        {
            ("center 10m firm", new Vector3(40, 0.11f, 0), new Vector3(48, 1.0f, 0), 28f),
            ("center 10m cannon", new Vector3(40, 0.11f, 0), new Vector3(48, 1.0f, 0), 45f),
            ("center 18m firm", new Vector3(32, 0.11f, 0), new Vector3(48, 1.0f, 0), 28f),
            ("center 18m cannon", new Vector3(32, 0.11f, 0), new Vector3(48, 1.0f, 0), 45f),
            ("low left post 14m", new Vector3(36, 0.11f, 0), new Vector3(50, 0.3f, -3.3f), 30f),
            ("low right post 14m", new Vector3(36, 0.11f, 0), new Vector3(50, 0.3f, 3.3f), 30f),
            ("top left corner 14m", new Vector3(36, 0.11f, 0), new Vector3(50, 2.1f, -3.3f), 34f),
            ("top right corner 14m", new Vector3(36, 0.11f, 0), new Vector3(50, 2.1f, 3.3f), 34f),
            ("half-height left 18m", new Vector3(32, 0.11f, 0), new Vector3(50, 1.2f, -1.8f), 38f),
            ("half-height right 18m", new Vector3(32, 0.11f, 0), new Vector3(50, 1.2f, 1.8f), 38f),
            ("wing low near post", new Vector3(40, 0.11f, -14), new Vector3(50, 0.4f, -2.5f), 32f),
            ("wing low far post", new Vector3(40, 0.11f, -14), new Vector3(50, 0.4f, 2.5f), 32f),
            ("wing high far post", new Vector3(38, 0.11f, 14), new Vector3(50, 2.0f, -2.5f), 36f),
            ("deep angle near post", new Vector3(44, 0.11f, 12), new Vector3(50, 0.8f, 2.8f), 30f),
            ("deep angle far post", new Vector3(44, 0.11f, -12), new Vector3(50, 1.5f, 2.8f), 34f),
            ("slow lob center", new Vector3(30, 0.11f, 0), new Vector3(50, 2.2f, 0), 14f),
            ("float to left half", new Vector3(28, 0.11f, 7), new Vector3(50, 1.8f, -1.8f), 18f),
            ("float to right half", new Vector3(28, 0.11f, -7), new Vector3(50, 1.8f, 1.8f), 18f),
            ("long range center low", new Vector3(24, 0.11f, 0), new Vector3(50, 0.5f, 0), 42f),
            ("long range left mid", new Vector3(24, 0.11f, 5), new Vector3(50, 1.2f, -2.5f), 44f),
            ("long range right high", new Vector3(24, 0.11f, -5), new Vector3(50, 2.0f, 2.5f), 44f),
            ("bottom wing under-bar near", new Vector3(40, 0.11f, -18), new Vector3(47.5f, 2.35f, -2.5f), 34f),
            ("bottom wing under-bar mid", new Vector3(38, 0.11f, -20), new Vector3(47.5f, 2.35f, 0.0f), 36f),
            ("bottom wing under-bar far", new Vector3(36, 0.11f, -22), new Vector3(47.5f, 2.35f, 2.5f), 38f),
            ("bottom deep under-bar far", new Vector3(30, 0.11f, -18), new Vector3(47.5f, 2.30f, 2.2f), 42f),
            ("top wing under-bar near", new Vector3(40, 0.11f, 18), new Vector3(47.5f, 2.35f, 2.5f), 34f),
            ("top wing under-bar mid", new Vector3(38, 0.11f, 20), new Vector3(47.5f, 2.35f, 0.0f), 36f),
            ("top wing under-bar far", new Vector3(36, 0.11f, 22), new Vector3(47.5f, 2.35f, -2.5f), 38f),
            ("top deep under-bar far", new Vector3(30, 0.11f, 18), new Vector3(47.5f, 2.30f, -2.2f), 42f),
            ("center under-bar 14m", new Vector3(36, 0.11f, 0), new Vector3(47.5f, 2.35f, 0.0f), 36f),
            ("center under-bar corner", new Vector3(36, 0.11f, 0), new Vector3(47.5f, 2.35f, 2.8f), 38f),
            ("KNOWN top-corner scorer", new Vector3(36, 0.11f, 0), new Vector3(50, 2.3f, 3.2f), 38f),
        };

        int saved = 0, conceded = 0;
        for (int i = 0; i < shots.Length; i++)
        {
            var (label, origin, target, speed) = shots[i];
            game.setBallOwner(null, true);
            gk.m_position = gkHome;
            gk.transform.position = gkHome;
            // Cooldowns are zeroed so the save check below, which tests m_ballHitCooldown > 0,
            // starts clean for each shot.
            gk.m_ballHitCooldown = 0f;
            gk.m_ballGrabCooldown = 0f;
            gk.initState(SoccerPlayer.PlayerState.GK_MOVE);
            game.m_deadBall.lastEvent = DeadBall.BoundaryEvent.None;
            game.setBallPosition(origin);
            game.getBall().m_velocity = Vector3.zero;
            game.getBall().m_wasAirborne = false;
            game.m_ballPowerLevel = Ball.PowerLevel.NORMAL;
            game.getBall().powerLevel = Ball.PowerLevel.NORMAL;

            int idx = 0;
            foreach (SoccerPlayer sp in Team.allPlayers)
            {
                if (sp == null || sp == gk) continue;
                // Lines the other players up at z=-27, starting at x=-45 and 0.6 apart, so the
                // fifth one goes to x=-42.6.
                sp.m_position = new Vector3(-45 + 0.6f * idx++, 0, -27);
                sp.transform.position = sp.m_position;
                sp.initState(SoccerPlayer.PlayerState.WAITING);
            }

            yield return new WaitForSeconds(0.6f);

            // Flat-line pace (speed, not peak height): gz so arc lands ON target
            Vector3 horiz = new Vector3(target.x - origin.x, 0, target.z - origin.z);
            // Flight time is horizontal distance divided by speed, and gz solves target.y =
            // origin.y + gz·t − 9.5·t². For 'center 10m firm': distance 8, speed 28, t ≈ 0.286, gz
            // = (0.89 + 0.776)/0.286 ≈ 5.83.
            float flight = horiz.magnitude / speed;
            float gz = (target.y - origin.y + 9.5f * flight * flight) / flight;
            Vector3 kickVel = horiz.normalized * speed + Vector3.up * gz;
            // GKDiveLab is reset before each kick and disabled after the watch loop, which
            // brackets the dives read below.
            GKDiveLab.Reset();
            GKDiveLab.enabled = true;
            float kickTime = Time.time;
            game.kickBall(kicker, kickVel, Ball.PowerLevel.SHOOT, 0, false);

            // Watch until a dive resolves or the ball is clearly wide
            string result = "no result";
            bool crossed = false;
            Vector3 actualCross = Vector3.zero;
            float actualCrossTime = 0f;
            Vector3 prevBall = game.getBallPosition();
            var path = new System.Collections.Generic.List<Vector3> { prevBall };
            float elapsed = 0f;
            while (elapsed < 2.5f)
            {
                yield return null;
                elapsed += Time.deltaTime;
                Vector3 bp = game.getBallPosition();
                path.Add(bp);
                // record where ball crossed GK x-plane for prediction validation
                if (!crossed && prevBall.x < gkHome.x && bp.x >= gkHome.x)
                {
                    // Linear interpolation fraction at the keeper's plane: previous x 47 and
                    // current x 49 give f = 0.5, landing at x = 48.
                    float f = (gkHome.x - prevBall.x) / (bp.x - prevBall.x);
                    actualCross = Vector3.Lerp(prevBall, bp, f);
                    actualCrossTime = Time.time - kickTime;
                    crossed = true;
                }
                prevBall = bp;
                // The save check runs before the goal check, so a frame where both hold counts as
                // a save.
                if (gk.m_ballHitCooldown > 0f || game.getBallOwner() == gk) { result = "SAVED"; saved++; break; }
                if (game.m_deadBall.lastEvent == DeadBall.BoundaryEvent.Goal) { result = "GOAL"; conceded++; break; }
                if (game.m_deadBall.lastEvent == DeadBall.BoundaryEvent.GoalKick) { result = "wide"; break; }
            }
            GKDiveLab.enabled = false;

            string diveInfo = "no dive";
            // When a dive was recorded, the crossing is recomputed at the dive's keeper x from the
            // stored path, replacing the crossing at gkHome. If no segment crosses that x, any
            // earlier gkHome crossing is kept. crossT still refers to the gkHome crossing.
            if (GKDiveLab.dives.Count > 0)
            {
                var d = GKDiveLab.dives[0];
                for (int p = 1; p < path.Count; p++)
                {
                    if (path[p - 1].x < d.gkPos.x && path[p].x >= d.gkPos.x)
                    {
                        float f = (d.gkPos.x - path[p - 1].x) / (path[p].x - path[p - 1].x);
                        actualCross = Vector3.Lerp(path[p - 1], path[p], f);
                        crossed = true;
                        break;
                    }
                }
                if (crossed)
                {
                    // The errors are absolute gaps between the predicted threat point and the real
                    // crossing, in z and in height.
                    float errZ = Mathf.Abs(d.threatPos.z - actualCross.z);
                    float errY = Mathf.Abs(d.threatPos.y - actualCross.y);
                    diveInfo = $"dive={d.anim} " +
                               $"predicted(z{d.threatPos.z:F1},y{d.threatPos.y:F1}) " +
                               $"actual(z{actualCross.z:F1},y{actualCross.y:F1}) " +
                               $"err z{errZ:F2} y{errY:F2}";
                }
                else
                {
                    diveInfo = $"dive={d.anim} predicted(z{d.threatPos.z:F1},y{d.threatPos.y:F1}) — ball never crossed";
                }
            }
            Debug.Log($"[GKBattery] {i + 1}/{shots.Length} '{label}': {result}  v{speed:F0}  {diveInfo}"
                      + (crossed ? $"  crossT={actualCrossTime:F2}s" : ""));
            // Pauses 0.8s of scaled time before resetting for the next shot.
            yield return new WaitForSeconds(0.8f);
        }
        Debug.Log($"[GKBattery] DONE — saved {saved}, conceded {conceded}, of {shots.Length}");
    }

    static void SelectSKMain()
    {
    }

    static void ResetCamera()
    {
        Game.Instance.m_camera.ForceToOrigin();
    }

    static void TestPalette()
    {
        Game.Instance.initState(Game.GameState.TEST_PALETTE);
    }

    /// <summary>
    /// Loads the practice stadium and puts team 1's first player at x=38 facing the right goal
    /// line. The ball starts at (40,0.2,0) with a horizontal speed of 25, and its vertical speed is
    /// chosen to reach GOAL_HEIGHT at the goal line.
    /// </summary>
    static void ShootAtBar()
    {
        Game game = Game.Instance;
        game.loadStadium("Practice");
        game.initState(Game.GameState.PRACTICE_SHOOT);

        // Place team 1 player near the right goal, facing right
        SoccerPlayer p = game.team1.players[0];
        p.transform.position = new Vector3(38, 0, 0);
        p.transform.LookAt(new Vector3(Game.PITCH_SIZE.x / 2, 0, 0));

        // Move team 2 out of the way
        foreach (SoccerPlayer sp in p.team.opposite.players)
            sp.transform.position = p.team.getOwnGoalPosition();

        // Set ball at player's feet
        game.setBallOwner(null, true);
        game.setBallPosition(new Vector3(40, 0.2f, 0));

        // Compute arc to reach crossbar height
        float halfPitch = Game.PITCH_SIZE.x / 2;
        float horizDist = halfPitch - 40;
        float speed = 25f;
        float t = horizDist / speed;
        float startY = 0.2f;
        // With the default gravity of -9.81 and a half-pitch of 50, t = 0.4 and gz = (GOAL_HEIGHT
        // − 0.2 + 0.785)/0.4.
        float gz = (game.GOAL_HEIGHT - startY - 0.5f * Physics.gravity.y * t * t) / t;
        Vector3 vel = new Vector3(speed, gz, 0);
        game.kickBall(p, vel, Ball.PowerLevel.SHOOT);
    }

    /// <summary>
    /// Moves every player to x=-40 with their z kept and sets them waiting. Team 1's first player
    /// goes to (-2,0,0) facing +x, and the ball is freed at the centre spot and kicked with
    /// VEL_CROSS's x and y and no z.
    /// </summary>
    static void CrossFromCenter()
    {
        Game game = Game.Instance;
        game.initState(Game.GameState.INGAME);
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            sp.transform.position = new Vector3(-40, 0, sp.transform.position.z);
            sp.initState(SoccerPlayer.PlayerState.WAITING);
        }
        SoccerPlayer p = game.team1.players[0];
        p.transform.position = new Vector3(-2, 0, 0);
        p.transform.rotation = Quaternion.LookRotation(Vector3.right);
        game.setBallOwner(null, true);
        game.setBallPosition(new Vector3(0, 0.2f, 0));
        Vector3 vel = new Vector3(game.VEL_CROSS.x, game.VEL_CROSS.y, 0);
        game.kickBall(p, vel);
    }

    /// <summary>
    /// Times DeterministicBallSim.Step outside the frame loop: 300 untimed warm-up steps, then
    /// 100000 timed steps at 1/60s, both from the same start state. perStepUs holds milliseconds
    /// per step, and the log multiplies it by 1000 to print microseconds. A 50ms total gives 0.5µs
    /// per step and 0.15ms per 300 steps.
    /// </summary>
    static void BenchmarkSim()
    {
        var game = Game.Instance;
        float dt = 1f / 60f;
        int steps = 100000;
        var geo = DeterministicBallSim.BuildGeometry(
            Game.PITCH_SIZE.x / 2, Game.PITCH_SIZE.y / 2,
            game.GOAL_WIDTH, game.GOAL_HEIGHT);

        // Warmup pass (JIT)
        var warmup = new DeterministicBallSim.State
        {
            position = Vector3.zero,
            velocity = new Vector3(12, 10, 0)
        };
        for (int i = 0; i < 300; i++)
            warmup = DeterministicBallSim.Step(warmup, geo, dt);

        // Timed pass
        var state = new DeterministicBallSim.State
        {
            position = Vector3.zero,
            velocity = new Vector3(12, 10, 0)
        };
        var sw = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < steps; i++)
            state = DeterministicBallSim.Step(state, geo, dt);
        sw.Stop();

        double totalMs = sw.Elapsed.TotalMilliseconds;
        double perStepUs = totalMs / steps;
        double per300Ms = perStepUs * 300;

        Debug.Log($"[Benchmark] {steps} steps in {totalMs:F1}ms | {perStepUs * 1000:F1}us/step | 300 steps = {per300Ms:F2}ms");
    }

    /// <summary>
    /// Places team 1's first player 20 units short of team 2's keeper in x, at z=0, facing the
    /// keeper. Everyone else is moved to x=-40 and set waiting, and the ball is freed at the
    /// shooter plus 0.2 up.
    /// </summary>
    static void PassToGK()
    {
        Game game = Game.Instance;
        game.initState(Game.GameState.INGAME);
        SoccerPlayer p1 = game.team1.players[0];
        SoccerPlayer gk2 = game.team2.getGoalKeeper();
        p1.transform.position = new Vector3(gk2.transform.position.x - 20, 0, 0);
        p1.transform.LookAt(gk2.transform.position);
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            if (sp != p1 && sp != gk2)
            {
                sp.transform.position = new Vector3(-40, 0, sp.transform.position.z);
                sp.initState(SoccerPlayer.PlayerState.WAITING);
            }
        }
        game.setBallOwner(null, true);
        game.setBallPosition(p1.transform.position + Vector3.up * 0.2f);
        // The direction is normalized toward the keeper, scaled by VEL_PASS.x, and VEL_PASS.y is
        // added as lift.
        Vector3 vel = (gk2.transform.position - p1.transform.position).normalized * Game.Instance.VEL_PASS.x
                      + Vector3.up * Game.Instance.VEL_PASS.y;
        game.kickBall(p1, vel);
    }

    /// <summary>
    /// Aims 0.2 below the crossbar and 0.3 inside the post on the side away from the keeper. A
    /// keeper at z ≥ 0 sends the shot to the negative-z post.
    /// </summary>
    static void ShootLucarne()
    {
        Game game = Game.Instance;
        game.initState(Game.GameState.INGAME);
        SoccerPlayer shooter = game.team1.players[0];
        SoccerPlayer gk2 = game.team2.getGoalKeeper();
        shooter.transform.position = new Vector3(30, 0, 5);
        shooter.transform.LookAt(new Vector3(Game.PITCH_SIZE.x / 2, 0, 0));
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            if (sp != shooter && sp != gk2)
            {
                sp.transform.position = new Vector3(-40, 0, sp.transform.position.z);
                sp.initState(SoccerPlayer.PlayerState.WAITING);
            }
        }
        game.setBallOwner(null, true);
        game.setBallPosition(shooter.transform.position + Vector3.up * 0.2f);
        Vector3 target = new Vector3(Game.PITCH_SIZE.x / 2,
            Game.Instance.GOAL_HEIGHT - 0.2f,
            gk2.transform.position.z >= 0 ? -Game.Instance.GOAL_WIDTH / 2 + 0.3f : Game.Instance.GOAL_WIDTH / 2 - 0.3f);
        Vector3 start = shooter.transform.position + Vector3.up * 0.2f;
        float dist = (target - start).magnitude;
        float speed = 30f;
        float t = dist / speed;
        // The direction is normalized over the full 3D offset, and t uses the same 3D distance, so
        // the horizontal part still covers exactly the ground distance to the target within t. gz
        // then solves the ballistic height, as in ShootAtBar.
        Vector3 dirGround = (target - start).normalized;
        float gz = (target.y - start.y - 0.5f * Physics.gravity.y * t * t) / t;
        Vector3 vel = new Vector3(dirGround.x * speed, gz, dirGround.z * speed);
        game.kickBall(shooter, vel, Ball.PowerLevel.SHOOT);
    }

    static void ShootAtGoal()
    {
        Game game = Game.Instance;
        float halfPitch = Game.PITCH_SIZE.x / 2;

        // Moves everyone to (0,0,-40) and sets them waiting, then places the striker 20 short of
        // the right goal line, in MOVE and holding the ball.
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            sp.transform.position = new Vector3(0, 0, -40);
            sp.initState(SoccerPlayer.PlayerState.WAITING);
        }

        SoccerPlayer striker = game.team1.players[0];
        striker.transform.position = new Vector3(halfPitch - 20, 0, 0);
        striker.transform.LookAt(new Vector3(halfPitch, 0, 0));
        striker.initState(SoccerPlayer.PlayerState.MOVE);
        game.setBallOwner(striker);

        // After 0.2s of scaled time, asks the striker for its recommended action under mask C and
        // runs it as a generic action. If none is returned, nothing happens.
        Game.Instance.StartCoroutine(Delayed(0.2f, () =>
        {
            SoccerAction kickAction = striker.getRecommendedAction(PlayerController.Mask.C);
            if (kickAction != null)
            {
                striker.m_genericAction = kickAction;
                striker.initState(SoccerPlayer.PlayerState.GENERIC_ACTION);
            }
        }));
    }

    static void ShootAtSideline()
    {
        Game game = Game.Instance;
        // Uses half of PITCH_SIZE.y, the sideline's z, so the owner stands 2 inside the sideline
        // and kicks toward +z at speed 15 with a small lift.
        float halfPitch = Game.PITCH_SIZE.y / 2;
        // With no current owner, team 1's first player takes the ball.
        if (game.getBallOwner() == null) game.setBallOwner(game.team1.players[0]);
        PlaceOwner(0);
        SoccerPlayer p = game.getBallOwner();
        p.transform.position = new Vector3(0, 0, halfPitch - 2);
        p.transform.LookAt(new Vector3(0, 0, halfPitch + 10));
        Vector3 vel = new Vector3(0, 1f, 15f);
        game.kickBall(p, vel, Ball.PowerLevel.NORMAL);
    }

    static void TestGoalDetection()
    {
        // The stadium and the practice state are set up before the test starts.
        Game.Instance.loadStadium("Practice");
        Game.Instance.initState(Game.GameState.PRACTICE_SHOOT);
        GoalDetectionTest.Start();
    }

    static void PracticeMode()
    {
        // Sets PvCPU before ApplyMatchMode, so the practice stage runs in that mode.
        SKMain.s_matchMode = SKMain.MatchMode.PvCPU;
        Game.Instance.ApplyMatchMode();
        Game.Instance.loadStadium("Practice");
        Game.Instance.initState(Game.GameState.PRACTICE_SHOOT);
    }

    /// <summary>
    /// Changes only x, sets y to 0 and keeps z. When no one owns the ball, nothing moves.
    /// </summary>
    static void PlaceOwner(float x)
    {
        Game game = Game.Instance;
        SoccerPlayer owner = game.getBallOwner();
        if (owner != null)
            owner.transform.position = new Vector3(x, 0, owner.transform.position.z);
    }

    /// <summary>
    /// Waits in scaled time, then runs the action. If the host object is destroyed or disabled
    /// first, the coroutine stops and the action never runs.
    /// </summary>
    static IEnumerator Delayed(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
