// Stand-in for the Unity engine: legacy Input and the Input System's Keyboard/Gamepad, fed from the key source (Keys).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.InputSystem;
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Semicolon = 59, Equals = 61,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }

    public static class Input
    {
        static string N(KeyCode k) => k.ToString();
        public static bool GetKey(KeyCode key) => StandIn.Keys.Held(N(key));
        public static bool GetKeyDown(KeyCode key) => StandIn.Keys.Down(N(key));
        public static bool GetKeyUp(KeyCode key) => StandIn.Keys.Up(N(key));
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        static KeyCode Parse(string name) => Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => StandIn.Keys.MousePosition;
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool anyKey => StandIn.Keys.s_cur.Count > 0;
        public static bool anyKeyDown => StandIn.Keys.s_cur.Any(k => !StandIn.Keys.s_prev.Contains(k));
        static float Axis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2) => (GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
        // Unity's default axes: arrows and WASD; the mouse does not move here.
        public static float GetAxisRaw(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D),
            "Vertical" => Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W),
            _ => 0f,
        };
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static bool GetButton(string buttonName) => false;
        public static bool GetButtonDown(string buttonName) => false;
    }
}

namespace UnityEngine.StandIn
{
    // The key source: what is held this frame. Controls are KeyCode names ("Space", "LeftArrow", "Mouse0")
    // or pad controls "pad<N>.<control>" (buttonSouth, start, dpad.up, leftStick.left ...).
    public static class Keys
    {
        internal static HashSet<string> s_held = Set(), s_cur = Set(), s_prev = Set();
        static readonly List<(int frame, string control, bool down)> s_script = new List<(int, string, bool)>();
        static readonly List<(int frame, Vector3 position)> s_moves = new List<(int, Vector3)>();
        static HashSet<string> Set() => new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public static Vector3 MousePosition { get; set; }

        // Held from the next frame until Release.
        public static void Press(string control) => s_held.Add(Norm(control));
        public static void Release(string control) => s_held.Remove(Norm(control));
        public static void ReleaseAll() => s_held.Clear();
        // Held during the next `frames` frames.
        public static void Tap(string control, int frames = 1) => At(Time.frameCount + 1, control, frames);
        public static void At(int frame, string control, int frames = 1)
        {
            control = Norm(control);
            s_script.Add((frame, control, true));
            s_script.Add((frame + Math.Max(1, frames), control, false));
        }
        // Key script lines: "<frame> <control> [frames held]" or "<frame> mouse <x> <y>" (the pointer, in pixels
        // from the screen's bottom left); '#' starts a comment.
        public static void Script(IEnumerable<string> lines)
        {
            foreach (var raw in lines)
            {
                var p = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length < 2) continue;
                if (p[1].Equals("mouse", StringComparison.OrdinalIgnoreCase)) s_moves.Add((int.Parse(p[0]), new Vector3(float.Parse(p[2], CultureInfo.InvariantCulture), float.Parse(p[3], CultureInfo.InvariantCulture))));
                else At(int.Parse(p[0]), p[1], p.Length > 2 ? int.Parse(p[2]) : 1);
            }
        }
        static string Norm(string c)
        {
            c = c.Trim();
            int dot = c.IndexOf('.');
            if (dot < 0) return Enum.TryParse(c, true, out KeyCode k) ? k.ToString() : throw new ArgumentException("Unknown key " + c);
            string pad = c.Substring(0, dot).ToLowerInvariant(), ctl = c.Substring(dot + 1);
            if (!pad.StartsWith("pad") || !int.TryParse(pad.Substring(3), out int n)) throw new ArgumentException("Unknown control " + c);
            Gamepad.Ensure(n);
            return pad + "." + (Gamepad.s_alias.TryGetValue(ctl, out var a) ? a : ctl);
        }
        internal static void Reset() { s_held.Clear(); s_cur.Clear(); s_prev.Clear(); s_script.Clear(); s_moves.Clear(); MousePosition = Vector3.zero; Gamepad.s_all.Clear(); Gamepad.current = null; }
        internal static void Frame()
        {
            int f = Time.frameCount;
            foreach (var e in s_script.Where(e => e.frame == f).OrderBy(e => e.down)) if (e.down) s_held.Add(e.control); else s_held.Remove(e.control);
            s_script.RemoveAll(e => e.frame <= f);
            foreach (var m in s_moves.Where(m => m.frame == f)) MousePosition = m.position;
            s_moves.RemoveAll(m => m.frame <= f);
            s_prev = s_cur; s_cur = new HashSet<string>(s_held, StringComparer.OrdinalIgnoreCase);
            foreach (var k in s_cur) if (!s_prev.Contains(k) && k.StartsWith("pad")) Gamepad.current = Gamepad.s_all[int.Parse(k.Substring(3, k.IndexOf('.') - 3))];
        }
        internal static bool Held(string c) => s_cur.Contains(c);
        internal static bool Down(string c) => s_cur.Contains(c) && !s_prev.Contains(c);
        internal static bool Up(string c) => !s_cur.Contains(c) && s_prev.Contains(c);
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;
    using UnityEngine.StandIn;
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace,
        PageDown, PageUp, Home, End, Insert, Delete, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }
    public class InputDevice { public string name { get; internal set; } public string displayName => name; public bool added => true; public int deviceId { get; internal set; } }

    public sealed class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard { name = "Keyboard" };
        readonly Dictionary<Key, KeyControl> m_keys = new Dictionary<Key, KeyControl>();
        public KeyControl this[Key key] => m_keys.TryGetValue(key, out var k) ? k : m_keys[key] = new KeyControl(KeyName(key), key);
        static string KeyName(Key k)
        {
            var s = k.ToString();
            return s.StartsWith("Digit") ? "Alpha" + s.Substring(5) : s.StartsWith("Numpad") ? "Keypad" + s.Substring(6) : s == "Enter" ? "Return"
                : s.EndsWith("Ctrl") ? s.Replace("Ctrl", "Control") : s == "Backquote" ? "BackQuote" : s;
        }
        public ButtonControl anyKey => new ButtonControl("*any");
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
    }

    public sealed class Gamepad : InputDevice
    {
        internal static readonly List<Gamepad> s_all = new List<Gamepad>();
        internal static readonly Dictionary<string, string> s_alias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["start"] = "startButton", ["select"] = "selectButton", ["a"] = "buttonSouth", ["b"] = "buttonEast", ["x"] = "buttonWest", ["y"] = "buttonNorth",
            ["aButton"] = "buttonSouth", ["bButton"] = "buttonEast", ["xButton"] = "buttonWest", ["yButton"] = "buttonNorth",
        };
        // A pad is connected once a key script or a test names it.
        internal static void Ensure(int n) { while (s_all.Count <= n) s_all.Add(new Gamepad(s_all.Count)); }
        public static Gamepad current { get; internal set; }
        public static IReadOnlyList<Gamepad> all => s_all;
        readonly string p;
        Gamepad(int index) { p = "pad" + index + "."; name = "Gamepad" + index; deviceId = index; current = current ?? this; }
        ButtonControl B(string n) => new ButtonControl(p + n);
        public ButtonControl buttonSouth => B("buttonSouth");
        public ButtonControl buttonEast => B("buttonEast");
        public ButtonControl buttonWest => B("buttonWest");
        public ButtonControl buttonNorth => B("buttonNorth");
        public ButtonControl aButton => buttonSouth; public ButtonControl bButton => buttonEast; public ButtonControl xButton => buttonWest; public ButtonControl yButton => buttonNorth;
        public ButtonControl startButton => B("startButton");
        public ButtonControl selectButton => B("selectButton");
        public ButtonControl leftShoulder => B("leftShoulder");
        public ButtonControl rightShoulder => B("rightShoulder");
        public ButtonControl leftTrigger => B("leftTrigger");
        public ButtonControl rightTrigger => B("rightTrigger");
        public ButtonControl leftStickButton => B("leftStickButton");
        public ButtonControl rightStickButton => B("rightStickButton");
        public DpadControl dpad => new DpadControl(p + "dpad.");
        public StickControl leftStick => new StickControl(p + "leftStick.");
        public StickControl rightStick => new StickControl(p + "rightStick.");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    using UnityEngine.StandIn;
    public class InputControl { internal readonly string m_path; internal InputControl(string path) { m_path = path; } public string name => m_path.Substring(m_path.LastIndexOf('.') + 1); public string path => m_path; }
    public class ButtonControl : InputControl
    {
        internal ButtonControl(string path) : base(path) { }
        bool Any(Func<string, bool> f) => m_path == "*any" ? Keys.s_cur.Concat(Keys.s_prev).Any(f) : f(m_path);
        public bool isPressed => Any(Keys.Held);
        public bool wasPressedThisFrame => Any(Keys.Down);
        public bool wasReleasedThisFrame => Any(Keys.Up);
        public float ReadValue() => isPressed ? 1f : 0f;
    }
    public sealed class KeyControl : ButtonControl { internal KeyControl(string path, Key key) : base(path) { keyCode = key; } public Key keyCode { get; } }
    public class DpadControl : InputControl
    {
        internal DpadControl(string path) : base(path) { }
        public ButtonControl up => new ButtonControl(m_path + "up");
        public ButtonControl down => new ButtonControl(m_path + "down");
        public ButtonControl left => new ButtonControl(m_path + "left");
        public ButtonControl right => new ButtonControl(m_path + "right");
        public Vector2 ReadValue() => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
    }
    public sealed class StickControl : DpadControl { internal StickControl(string path) : base(path) { } }
}
