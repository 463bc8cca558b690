using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One input slot of SFInput: a keyboard (channel 0 or 1), a gamepad (0-3) or a CPU. processInputs
/// turns the driver's device, or the CPU AI, into inputs (pressed this tick), inputsHeld and
/// moveDirection; pollHardware reads the slot's own device into hardwareInputs.
/// </summary>
public class PlayerController
{
    [System.Flags]
    public enum Mask
    {
        Left    = 1 << 0,
        Right   = 1 << 1,
        Up      = 1 << 2,
        Down    = 1 << 3,
        A       = 1 << 4,
        B       = 1 << 5,
        C       = 1 << 6,
        D       = 1 << 7,
        Start   = 1 << 8,
        Select  = 1 << 9,
        L1      = 1 << 10,
        L2      = 1 << 11,
        R1      = 1 << 12,
        R2      = 1 << 13,
    }

    public enum Driver
    {
        Gamepad,
        Keyboard,
        CPU,
        None
    }

    /// <summary>
    /// Basic and Advanced are the arcade select screen's AUTO and PRO; Controller and Manual are
    /// what the arcade Start button toggles during a match. Pro is the default of a team without
    /// controllers.
    /// </summary>
    public enum ControlsMode
    {
        Basic,
        Advanced,
        Pro,
        Controller,
        Manual
    }

    public Team.ID  teamID;
    public Team     team;
    public Driver   hardwareDriver;
    public int      inputChannel;
    public int      inputs;
    public int      inputsHeld;
    public int      hardwareInputs;
    public int      hardwareInputsHeld;
    /// <summary>World-space XZ direction of the stick: Right is +X, Up is +Z (the camera looks from -Z).</summary>
    public Vector3  moveDirection;
    public bool     m_configChanged;
    public CPUAI    ai;

    private Driver       m_driver;
    private ControlsMode m_controlsMode = ControlsMode.Basic;
    private int          m_lastHeld;
    private int          m_lastHardwareHeld;

    // Keys per keyboard channel, in Mask bit order: Left Right Up Down A B C D Start Select L1 L2 R1 R2.
    private static readonly KeyCode[][] KEYS =
    {
        new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow,
                        KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.F,
                        KeyCode.Return, KeyCode.Backspace, KeyCode.Q, KeyCode.W, KeyCode.E, KeyCode.R },
        new KeyCode[] { KeyCode.J, KeyCode.L, KeyCode.I, KeyCode.K,
                        KeyCode.G, KeyCode.H, KeyCode.B, KeyCode.N,
                        KeyCode.Space, KeyCode.Tab, KeyCode.T, KeyCode.Y, KeyCode.U, KeyCode.O },
    };

    public PlayerController(Team.ID p_teamID, Driver p_driver, int p_inputChannel)
    {
        teamID = p_teamID;
        m_driver = p_driver;
        hardwareDriver = p_driver;
        inputChannel = p_inputChannel;
    }

    /// <summary>Changing the driver or the controls mode flags the config, so Game redistributes the controllers.</summary>
    public Driver driver
    {
        get { return m_driver; }
        set { if (m_driver != value) m_configChanged = true; m_driver = value; }
    }

    public ControlsMode controlsMode
    {
        get { return m_controlsMode; }
        set { if (m_controlsMode != value) m_configChanged = true; m_controlsMode = value; }
    }

    /// <summary>AUTO on the select screen (Basic) and Manual after the arcade Start toggle.</summary>
    public bool isAuto => m_controlsMode == ControlsMode.Basic || m_controlsMode == ControlsMode.Manual;

    public bool hasInput(Mask mask)
    {
        return (inputs & (int)mask) != 0;
    }

    public bool hasInputHeld(Mask mask)
    {
        return (inputsHeld & (int)mask) != 0;
    }

    public void pollHardware()
    {
        int held = readDevice(hardwareDriver);
        hardwareInputs = held & ~m_lastHardwareHeld;
        hardwareInputsHeld = held;
        m_lastHardwareHeld = held;
    }

    public void processInputs()
    {
        // The CPU plays only while a match has players; otherwise the slot reads its own device,
        // so a keyboard left on CPU by the last match still works in the menus.
        if (m_driver == Driver.CPU && ai != null && Team.allPlayers != null)
        {
            ai.update();
            return;
        }

        int held = readDevice(m_driver == Driver.CPU ? hardwareDriver : m_driver);
        inputs = held & ~m_lastHeld;
        inputsHeld = held;
        m_lastHeld = held;

        moveDirection = Vector3.zero;
        if ((held & (int)Mask.Left) != 0)  moveDirection.x -= 1f;
        if ((held & (int)Mask.Right) != 0) moveDirection.x += 1f;
        if ((held & (int)Mask.Up) != 0)    moveDirection.z += 1f;
        if ((held & (int)Mask.Down) != 0)  moveDirection.z -= 1f;
        moveDirection = moveDirection.normalized;
    }

    private int readDevice(Driver device)
    {
        // A keyboard slot also reads the pad of the same number: pads have no team of their own,
        // so pad 1 plays on player 1's side and pad 2 on player 2's.
        if (device == Driver.Keyboard) return readKeyboard(inputChannel) | readGamepad(inputChannel);
        if (device == Driver.Gamepad)  return readGamepad(inputChannel);
        return 0;
    }

    private static int readKeyboard(int channel)
    {
        if (channel < 0 || channel >= KEYS.Length) return 0;
        int held = 0;
        KeyCode[] keys = KEYS[channel];
        for (int i = 0; i < keys.Length; i++)
        {
            if (Input.GetKey(keys[i])) held |= 1 << i;
        }
        return held;
    }

    private static int readGamepad(int index)
    {
        if (index < 0 || index >= Gamepad.all.Count) return 0;
        Gamepad pad = Gamepad.all[index];
        Vector2 stick = pad.leftStick.ReadValue();
        int held = 0;
        if (pad.dpad.left.isPressed  || stick.x < -0.5f) held |= (int)Mask.Left;
        if (pad.dpad.right.isPressed || stick.x > 0.5f)  held |= (int)Mask.Right;
        if (pad.dpad.up.isPressed    || stick.y > 0.5f)  held |= (int)Mask.Up;
        if (pad.dpad.down.isPressed  || stick.y < -0.5f) held |= (int)Mask.Down;
        if (pad.buttonSouth.isPressed)   held |= (int)Mask.A;
        if (pad.buttonEast.isPressed)    held |= (int)Mask.B;
        if (pad.buttonWest.isPressed)    held |= (int)Mask.C;
        if (pad.buttonNorth.isPressed)   held |= (int)Mask.D;
        if (pad.startButton.isPressed)   held |= (int)Mask.Start;
        if (pad.selectButton.isPressed)  held |= (int)Mask.Select;
        if (pad.leftShoulder.isPressed)  held |= (int)Mask.L1;
        if (pad.leftTrigger.isPressed)   held |= (int)Mask.L2;
        if (pad.rightShoulder.isPressed) held |= (int)Mask.R1;
        if (pad.rightTrigger.isPressed)  held |= (int)Mask.R2;
        return held;
    }
}
