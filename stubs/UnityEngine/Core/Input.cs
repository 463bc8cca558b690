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
        /// <summary>
        /// Only a subset of Unity's KeyCode members exists here; the values given match Unity's.
        /// </summary>
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45, Period = 46,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F12 = 293,
        RightShift = 303, LeftShift,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static string N(KeyCode k) => k.ToString();
        public static bool GetKey(KeyCode key) => StandIn.Keys.Held(N(key));
        public static bool GetKeyDown(KeyCode key) => StandIn.Keys.Down(N(key));
        /// <summary>
        /// The name loses its spaces and is matched to a KeyCode member ignoring case, so "left
        /// shift" finds LeftShift. A name that matches none gives false here, where Unity throws an
        /// ArgumentException. Unity names that differ from member names, such as "up", also give
        /// false.
        /// </summary>
        public static bool GetKey(string name) => GetKey(Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k) ? k : KeyCode.None);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => StandIn.Keys.MousePosition;
        // The game reads only the mouse axes: the pointer's motion this frame, at Unity's default sensitivity 0.1.
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? StandIn.Keys.MouseDelta.x * 0.1f : axisName == "Mouse Y" ? StandIn.Keys.MouseDelta.y * 0.1f : 0f;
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
        internal static Vector3 MouseDelta, s_lastMouse;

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
        internal static void Reset() { s_held.Clear(); s_cur.Clear(); s_prev.Clear(); s_script.Clear(); s_moves.Clear(); MousePosition = MouseDelta = s_lastMouse = Vector3.zero; Gamepad.s_all.Clear(); Gamepad.current = null; }
        internal static void Frame()
        {
            int f = Time.frameCount;
            foreach (var e in s_script.Where(e => e.frame == f).OrderBy(e => e.down)) if (e.down) s_held.Add(e.control); else s_held.Remove(e.control);
            s_script.RemoveAll(e => e.frame <= f);
            foreach (var m in s_moves.Where(m => m.frame == f)) MousePosition = m.position;
            s_moves.RemoveAll(m => m.frame <= f);
            MouseDelta = MousePosition - s_lastMouse; s_lastMouse = MousePosition;
            s_prev = s_cur; s_cur = new HashSet<string>(s_held, StringComparer.OrdinalIgnoreCase);
            foreach (var k in s_cur) if (!s_prev.Contains(k) && k.StartsWith("pad")) Gamepad.current = Gamepad.s_all[int.Parse(k.Substring(3, k.IndexOf('.') - 3))];
        }
        internal static bool Held(string c) => s_cur.Contains(c);
        internal static bool Down(string c) => s_cur.Contains(c) && !s_prev.Contains(c);
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;
    public class InputDevice { }

    public sealed class Gamepad : InputDevice
    {
        internal static readonly List<Gamepad> s_all = new List<Gamepad>();
        internal static readonly Dictionary<string, string> s_alias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["start"] = "startButton", ["select"] = "selectButton", ["a"] = "buttonSouth", ["b"] = "buttonEast", ["x"] = "buttonWest", ["y"] = "buttonNorth",
        };
        // A pad is connected once a key script or a test names it.
        internal static void Ensure(int n) { while (s_all.Count <= n) s_all.Add(new Gamepad(s_all.Count)); }
        public static Gamepad current { get; internal set; }
        public static IReadOnlyList<Gamepad> all => s_all;
        readonly string p;
        Gamepad(int index) { p = "pad" + index + "."; current = current ?? this; }
        ButtonControl B(string n) => new ButtonControl(p + n);
        public ButtonControl buttonSouth => B("buttonSouth");
        public ButtonControl buttonEast => B("buttonEast");
        public ButtonControl buttonWest => B("buttonWest");
        public ButtonControl buttonNorth => B("buttonNorth");
        public ButtonControl startButton => B("startButton");
        public ButtonControl selectButton => B("selectButton");
        public ButtonControl leftShoulder => B("leftShoulder");
        public ButtonControl rightShoulder => B("rightShoulder");
        /// <summary>
        /// Triggers read only 0 or 1 here, while Unity's trigger controls report analog values
        /// between 0 and 1.
        /// </summary>
        public ButtonControl leftTrigger => B("leftTrigger");
        public ButtonControl rightTrigger => B("rightTrigger");
        public DpadControl dpad => new DpadControl(p + "dpad.");
        public StickControl leftStick => new StickControl(p + "leftStick.");
    }
}

namespace UnityEngine.InputSystem.Controls
{
    using UnityEngine.StandIn;
    public class InputControl { internal readonly string m_path; internal InputControl(string path) { m_path = path; } }
    public class ButtonControl : InputControl
    {
        internal ButtonControl(string path) : base(path) { }
        public bool isPressed => Keys.Held(m_path);
        public float ReadValue() => isPressed ? 1f : 0f;
    }
    public class DpadControl : InputControl
    {
        internal DpadControl(string path) : base(path) { }
        public ButtonControl up => new ButtonControl(m_path + "up");
        public ButtonControl down => new ButtonControl(m_path + "down");
        public ButtonControl left => new ButtonControl(m_path + "left");
        public ButtonControl right => new ButtonControl(m_path + "right");
        public Vector2 ReadValue() => new Vector2(right.ReadValue() - left.ReadValue(), up.ReadValue() - down.ReadValue());
    }
    /// <summary>
    /// A stick reads like the d-pad here: each direction is fully on or off, so a diagonal gives
    /// (1, 1). Unity's stick reports analog values with a deadzone applied.
    /// </summary>
    public sealed class StickControl : DpadControl { internal StickControl(string path) : base(path) { } }
}
