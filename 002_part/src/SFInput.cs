/*
 * Holds the fixed set of player controllers and merges their per-tick input for gameplay queries.
 * Start builds eight controllers in a fixed list order and the two arcade groups, and it must run
 * before the static queries, which read that list and the group table. Each tick ProcessAllInputs
 * processes every controller and splits live hardware input from gameplay input. It then lets a
 * replay provider overlay recorded input and ORs in persistent and one-tick test injections. Team,
 * group and arcade queries read the merged inputs, or the hardwareInputs words when asked for
 * hardware.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class SFInput : MonoBehaviour
{
    public static bool useInputGroups = true;

    /// <summary>
    /// Null until Start runs. List order is relied on elsewhere: indexes 0–3 are gamepads, 4–5 the
    /// keyboards and 6–7 the CPU controllers. Both ProcessAllInputs and the TestSetInput keys
    /// address controllers by these positions.
    /// </summary>
    private static List<PlayerController>                                       playerControls;
    public static  PlayerController                                             IdleControl;
    public static  Dictionary<Group, List<PlayerController>>                    inputGroups;
    private static System.Action<int>                                           s_replayProvider;   // (frame) => fills player inputs
    /// <summary>
    /// Defaults to Hardware. ResetForTest restores this and also clears the provider.
    /// </summary>
    private static InputSource                                                  s_source = InputSource.Hardware;
    public static  int                                                          s_simulateStart = 0;

    public    static InputSource    Source => s_source;
    /// <summary>
    /// This overload clears any provider, so selecting Replay through it leaves inputs zeroed each
    /// tick with nothing overlaying them.
    /// </summary>
    public static void     setSource(InputSource source) { s_source = source; s_replayProvider = null; }
    public static void     setSource(InputSource source, System.Action<int> replayProvider) { s_source = source; s_replayProvider = replayProvider; }

    void Start()
    {
        inputGroups = new Dictionary<Group, List<PlayerController>>();

        //                                                                          Controller ID   Driver                  idx
        //                                                                          -------------   ------                  ---   
        PlayerController GAMEPAD0   = new PlayerController(           Team.ID.none, PlayerController.Driver.Gamepad,      0);
        PlayerController GAMEPAD1   = new PlayerController(           Team.ID.none, PlayerController.Driver.Gamepad,      1);
        PlayerController GAMEPAD2   = new PlayerController(           Team.ID.none, PlayerController.Driver.Gamepad,      2);
        PlayerController GAMEPAD3   = new PlayerController(           Team.ID.none, PlayerController.Driver.Gamepad,      3);
        PlayerController KEYBOARD1  = new PlayerController(           Team.ID.T1,   PlayerController.Driver.Keyboard,     0);
        PlayerController KEYBOARD2  = new PlayerController(           Team.ID.T2,   PlayerController.Driver.Keyboard,     1);
        PlayerController CPU0       = new PlayerController(           Team.ID.none, PlayerController.Driver.CPU,          0);
        PlayerController CPU1       = new PlayerController(           Team.ID.none, PlayerController.Driver.CPU,          1);

        playerControls = new List<PlayerController>() { GAMEPAD0, GAMEPAD1, GAMEPAD2, GAMEPAD3,
                                                        KEYBOARD1, KEYBOARD2,
                                                        CPU0, CPU1 };

        // Each arcade group pairs one keyboard with one gamepad, so a group query answers for
        // whichever device is used. EmptyGroup has no controllers and so never reports input.
        inputGroups[Group.Arcade1P]   = new List<PlayerController>() { KEYBOARD1, GAMEPAD0 };
        inputGroups[Group.Arcade2P]   = new List<PlayerController>() { KEYBOARD2, GAMEPAD1 };
        inputGroups[Group.EmptyGroup] = new List<PlayerController>() {};

        // IdleControl is not added to playerControls, so ProcessAllInputs and the team queries
        // never touch it.
        IdleControl = new PlayerController(Team.ID.none, PlayerController.Driver.None, 0);

        autoAssignGamepads();
    }

    public static Group getFirstGroupForPlayerController(PlayerController targetPC)
    {
        // Groups are scanned in dictionary enumeration order. A controller in no group yields
        // EmptyGroup, whose empty list makes later group queries false.
        foreach (var (group, pcs) in inputGroups)
        {
            foreach (PlayerController pc in pcs)
            {
                if (targetPC == pc)
                {
                    return group;
                }
            }
        }

        return Group.EmptyGroup;
    }

    public static bool configChanged()
    {
        foreach (PlayerController pc in playerControls)
        {
            // Reports whether any controller raised its config flag. The flags stay set until
            // clearConfigChanged resets them all.
            if (pc.m_configChanged) return true;
        }
        return false;
    }

    public static void clearConfigChanged()
    {
        foreach (PlayerController pc in playerControls)
        {
            pc.m_configChanged = false;
        }
    }

    public static PlayerController getPlayerControllerByIndex(int index)
    {
        return playerControls[index];
    }

    public static List<PlayerController> getPlayerControllers()
    {
        return playerControls;
    }

    public static int getPlayerControllerIndex(PlayerController testPlayerController)
    {
        int index = 0;
        foreach (PlayerController pc in playerControls)
        {
            if (pc == testPlayerController) return index;
            // The counter advances only past controllers with a team, so the result is a position
            // among team controllers. With the default list, KEYBOARD1 gives 0 and KEYBOARD2 gives
            // 1. Each gamepad gives 0 because no team controller precedes it, and CPU0 gives 2.
            if (pc.teamID != Team.ID.none) index++;
        }
        return -1;
    }

    public void autoAssignGamepads()
    {
    }

    // ---- scoped input injection (SFInput.Inject) --------------------------
    // Test hook. Injects inputs for one tick onto a keyboard channel's
    // player controller.
    //   channel 0 -> first keyboard player controller
    //   channel 1 -> second keyboard player controller
    private static int  s_testInjectMask;
    private static int  s_testInjectChannel;
    private static bool s_testInjectHardware;

    /// <summary>Injects inputs that apply for one tick.</summary>
    public static void Inject(PlayerController.Mask mask, int channel = 0)
    {
        // The mask OR-accumulates, so several Inject calls before the next ProcessAllInputs all
        // apply together. The channel keeps only the last value given.
        s_testInjectMask |= (int)mask;
        s_testInjectChannel = channel;
    }

    /// <summary>Like <see cref="Inject"/> but also sets <c>hardwareInputs</c>
    /// for the injected tick.</summary>
    public static void InjectHardware(PlayerController.Mask mask, int channel = 0)
    {
        s_testInjectMask |= (int)mask;
        s_testInjectChannel = channel;
        // The hardware flag makes the injected bits also visible to hardware-source arcade queries
        // for that tick.
        s_testInjectHardware = true;
    }

    // ---- persistent direct input writing (SFInput.TestSetInput) -----------
    // Test hook. Writes directly to a playerController.inputs for a fixed
    // controller index, bypassing all hardware-polling and channel-mapping
    // logic.
    private struct TestInjectEntry
    {
        public int     inputs;
        public int     inputsHeld;
        public Vector3 moveDir;
    }
    private static Dictionary<int, TestInjectEntry> s_testInjectPersistent = new Dictionary<int, TestInjectEntry>();

    /// <summary>
    /// Writes inputs directly to <c>playerControls[controllerIdx]</c>
    /// on every tick until cleared with <see cref="TestClearInput"/>.
    /// </summary>
    public static void TestSetInput(int controllerIdx, PlayerController.Mask mask,
                                    Vector3 moveDir = default)
    {
        // Replaces any earlier entry for this index. The same mask goes into both the pressed and
        // held words, so it reads as held on every tick it applies.
        s_testInjectPersistent[controllerIdx] = new TestInjectEntry
        {
            inputs     = (int)mask,
            inputsHeld = (int)mask,
            moveDir    = moveDir
        };
    }

    /// <summary>Removes a persistent injection set by <see cref="TestSetInput"/>.</summary>
    public static void TestClearInput(int controllerIdx)
    {
        s_testInjectPersistent.Remove(controllerIdx);
    }

    /// <summary>Clears all persistent injections. Use in test Setup/Teardown.</summary>
    public static void TestClearAllInputs()
    {
        s_testInjectPersistent.Clear();
    }

    /// <summary>
    /// Restores all TEAM controllers (T1, T2) to <see cref="PlayerController.Driver.Keyboard"/>.
    /// Call in headless test Teardown to undo any driver changes made by tests that
    /// switch keyboard controllers to Driver.CPU or Driver.Gamepad.
    /// </summary>
    public static void RestoreDrivers()
    {
        if (playerControls == null) return;
        foreach (PlayerController pc in playerControls)
        {
            // Only T1 and T2 controllers are changed. In the list built by Start those are the two
            // keyboards, and teamless controllers keep their driver.
            if (pc.teamID == Team.ID.T1) pc.driver = PlayerController.Driver.Keyboard;
            if (pc.teamID == Team.ID.T2) pc.driver = PlayerController.Driver.Keyboard;
        }
    }

    /// <summary>
    /// Resets SFInput's test-injection and input-source static state to
    /// headless-test defaults. Call in EditMode fixture Setup so state left
    /// behind by a prior test cannot leak into the next.
    /// </summary>
    public static void ResetForTest()
    {
        // Drivers, controls modes and the controller list are left as they are; RestoreDrivers
        // handles drivers.
        s_testInjectMask    = 0;
        s_testInjectChannel = 0;
        s_testInjectHardware = false;
        s_testInjectPersistent.Clear();
        s_simulateStart     = 0;
        s_source            = InputSource.Hardware;
        s_replayProvider    = null;
    }

    public void ProcessAllInputs(bool humanOnly = false)
    {
        // Does nothing until Start has built the list.
        if (playerControls == null) return;
        for (int i = 0; i < playerControls.Count; i++)
        {
            PlayerController pc = playerControls[i];

            // Human-only mode: never drive CPU controllers; only poll their hardware.
            if (humanOnly && pc.driver == PlayerController.Driver.CPU) {
                if (pc.hardwareDriver == PlayerController.Driver.None || pc.hardwareDriver == PlayerController.Driver.Gamepad)
                    pc.pollHardware();
                continue;
            }

            if (s_source == InputSource.Replay)
            {
                // Replay lane: hardwareInputs keep the live poll (zero for CPU controllers);
                // inputs are cleared so only the recording drives play.
                pc.processInputs();
                // The hardware words are taken from the processed input before the gameplay words
                // are cleared. CPU-driven controllers get zero, so AI output never counts as
                // hardware.
                if (pc.driver != PlayerController.Driver.CPU)
                {
                    pc.hardwareInputs     = pc.inputs;
                    pc.hardwareInputsHeld = pc.inputsHeld;
                }
                else
                {
                    pc.hardwareInputs     = 0;
                    pc.hardwareInputsHeld = 0;
                }
                pc.inputs          = 0;
                pc.inputsHeld      = 0;
                pc.moveDirection   = Vector3.zero;
            }
            else
            {
                // Live lane: read real hardware polls.
                pc.processInputs();
                pc.hardwareInputs     = pc.inputs;
                pc.hardwareInputsHeld = pc.inputsHeld;
                // When the controller is driven by something other than its hardware driver,
                // pollHardware is also called, but only for None or Gamepad hardware.
                if (pc.driver != pc.hardwareDriver)
                {
                    if (pc.hardwareDriver == PlayerController.Driver.None || pc.hardwareDriver == PlayerController.Driver.Gamepad)
                        pc.pollHardware();
                }
            }
        }

        // Replay provider runs AFTER per-controller processing, overlaying inputs from the
        // recording for the current frame.
        if (s_source == InputSource.Replay && s_replayProvider != null && !humanOnly)
        {
            // It is passed GameRecorder.s_frameCount as the frame to apply.
            s_replayProvider(GameRecorder.s_frameCount);
        }

        // Apply persistent injections.
        for (int i = 0; i < playerControls.Count; i++)
        {
            // Persistent entries run after the replay overlay and OR into it. Keys are list
            // indexes, so a key at or beyond the list count is never applied.
            if (s_testInjectPersistent.TryGetValue(i, out TestInjectEntry entry))
            {
                playerControls[i].inputs     |= entry.inputs;
                playerControls[i].inputsHeld |= entry.inputsHeld;
                // A zero moveDir leaves the direction set by processing or replay unchanged.
                if (entry.moveDir != Vector3.zero)
                    playerControls[i].moveDirection = entry.moveDir;
            }
        }

        if (s_testInjectMask != 0)
        {
            // index 4 is the first keyboard controller
            int idx = 4 + (s_testInjectChannel == 1 ? 1 : 0);
            if (idx < playerControls.Count)
            {
                // OR-merge so injected keys combine with live input.
                playerControls[idx].inputs     |= s_testInjectMask;
                playerControls[idx].inputsHeld |= s_testInjectMask;
                if (s_testInjectHardware)
                {
                    playerControls[idx].hardwareInputs     |= s_testInjectMask;
                    playerControls[idx].hardwareInputsHeld |= s_testInjectMask;
                }
            }
            // Scoped injection lasts one tick.
            s_testInjectMask = 0;
            s_testInjectHardware = false;
        }
    }

    public void autoDetectNewControllers()
    {
    }

    public static int getInputsForTeam(Team.ID team, bool allowHeld = false)
    {
        int inputMask = 0;
        foreach (PlayerController pc in playerControls)
        {
            if (pc.teamID == team)
            {
                // Bits from every controller on the team OR together, so 0b01 from one and 0b10
                // from another give 0b11. allowHeld switches to the held words.
                inputMask |= allowHeld ? pc.inputsHeld : pc.inputs;
            }
        }
        return inputMask;
    }

    public static bool teamHasInput(Team.ID team, int inputMask)
    {
        // True when any bit of the mask is set in the team's pressed word.
        return (getInputsForTeam(team) & inputMask) > 0;
    }
    public static bool teamHasInput(Team.ID team, PlayerController.Mask inputMask)
    {
        return (getInputsForTeam(team) & (int)inputMask) > 0;
    }


    public static bool teamHasInputHeld(Team.ID team, int inputMask)
    {
        // Same any-bit test against the held words.
        return (getInputsForTeam(team, true) & inputMask) > 0;
    }
    public static bool teamHasInputHeld(Team.ID team, PlayerController.Mask inputMask)
    {
        return (getInputsForTeam(team, true) & (int)inputMask) > 0;
    }


    public static bool groupHasInput(Group group, PlayerController.Mask inputMask, bool held = false)
    {
        bool res = false;
        // The dictionary indexer throws if the group has no entry; Start adds all three groups.
        // Every controller in the group is checked, and any match makes the result true.
        foreach (var pc in inputGroups[group])
        {
            res = res || (held ? pc.hasInputHeld(inputMask) : pc.hasInput(inputMask));
        }
        return res;
    }
    public static bool arcade1P(PlayerController.Mask inputMask, bool held = false)
        { return groupHasInput(Group.Arcade1P, inputMask, held); }

    public static bool arcade2P(PlayerController.Mask inputMask, bool held = false)
        { return groupHasInput(Group.Arcade2P, inputMask, held); }
    public static bool arcadeAny(PlayerController.Mask inputMask, bool held = false)
        { return arcade1P(inputMask, held) || arcade2P(inputMask, held); }

    public static bool arcade1P(PlayerController.Mask inputMask, SFInput.InputSource source, bool held = false)
    {
        // Hardware reads the hardwareInputs words set in ProcessAllInputs, which carry live input
        // but not replayed or persistently injected input. Any other source reads the merged
        // gameplay inputs.
        return source == InputSource.Hardware
            ?  groupHasHardwareInput(Group.Arcade1P, inputMask, held)
            :  groupHasInput(Group.Arcade1P, inputMask, held);      // source == Replay
    }

    public static bool arcade2P(PlayerController.Mask inputMask, SFInput.InputSource source, bool held = false)
    {
        return source == InputSource.Hardware
            ?  groupHasHardwareInput(Group.Arcade2P, inputMask, held)
            :  groupHasInput(Group.Arcade2P, inputMask, held);      // source == Replay
    }

    public static bool arcadeAny(PlayerController.Mask inputMask, SFInput.InputSource source, bool held = false)
    {
        return arcade1P(inputMask, source, held) || arcade2P(inputMask, source, held);
    }

    private static bool groupHasHardwareInput(Group group, PlayerController.Mask inputMask, bool held = false)
    {
        foreach (var pc in inputGroups[group])
        {
            int hWord = held ? pc.hardwareInputsHeld : pc.hardwareInputs;
            // Unlike groupHasInput, this requires every bit of the mask. With a mask of two
            // buttons and only one pressed, the check fails.
            if ((hWord & (int)inputMask) == (int)inputMask)
            {
                return true;
            }
         }
        return false;
    }

    public static bool groupHasInput(PlayerController pc, PlayerController.Mask inputMask, bool held = false)
    {
        // The query uses the controller's first group, so it reports input from any controller in
        // that group, not only pc.
        return groupHasInput(getFirstGroupForPlayerController(pc), inputMask, held);
    }


    public static List<PlayerController> getPlayerControlsForTeam(Team.ID team)
    {
        List<PlayerController> pcs = new List<PlayerController>();
        foreach (PlayerController pc in playerControls)
        {
            if (pc.teamID == team)
            {
                pcs.Add(pc);
            }
        }
        return pcs;
    }

    public static void SetTeamControlsMode(Team.ID team, PlayerController.ControlsMode mode)
    {
        if (playerControls == null) return;
        foreach (PlayerController pc in playerControls)
        {
            if (pc.teamID == team)
                pc.controlsMode = mode;
        }
    }

    public static PlayerController.ControlsMode GetTeamControlsMode(Team.ID team)
    {
        if (playerControls != null)
        {
            foreach (PlayerController pc in playerControls)
            {
                // Returns the first team controller's mode. The result is Pro when no controller
                // has the team or the list is not built yet.
                if (pc.teamID == team)
                    return pc.controlsMode;
            }
        }
        return PlayerController.ControlsMode.Pro;
    }

    public static PlayerController getFirstPCForTeam(Team.ID team)
    {
        foreach (PlayerController pc in playerControls)
        {
            // Returns null when no controller has the team. With the default list, Team.ID.none
            // gives GAMEPAD0.
            if (team == pc.teamID) return pc;
        }
        return null;
    }

    public enum Group
    {
        Arcade1P,
        Arcade2P,
        EmptyGroup
    }

    /// <summary>
    /// Where gameplay inputs come from: live play or replay.
    /// Set via <see cref="setSource"/>.
    /// </summary>
    public enum InputSource
    {
        /// <summary>Default. Live hardware and AI input.</summary>
        Hardware,
        /// <summary>Replay. Drives playback from a recording via s_replayProvider.</summary>
        Replay,
    }
}
