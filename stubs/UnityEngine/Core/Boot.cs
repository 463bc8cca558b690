// Stand-in for the Unity engine: start-up (shared by the player and the tests) and the screen printer.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
namespace UnityEngine.StandIn
{
    public static class Boot
    {
        // Set by Application.Quit(code); frames stop once it is set.
        public static int? ExitCode { get; internal set; }

        // Starts the game as the Unity player does: fresh engine state, Assets/ registrations,
        // [RuntimeInitializeOnLoadMethod] methods in Unity's order around the first scene load.
        public static void Start(Assembly game, string dataDir = null, string scene = "Boot")
        {
            Engine.Reset();
            Keys.Reset();
            ExitCode = null;
            Application.persistentDataPath = Path.GetFullPath(dataDir ?? "PlayerData");
            Directory.CreateDirectory(Application.persistentDataPath);
            PlayerPrefs.Load();
            AssetRegistry.Clear();
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)).ToList();
            foreach (var m in methods.Where(m => m.IsDefined(typeof(AssetRegistrationAttribute), false))) m.Invoke(null, null);
            void Run(RuntimeInitializeLoadType type)
            {
                foreach (var m in methods)
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == type)
                        try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            Run(RuntimeInitializeLoadType.SubsystemRegistration);
            Run(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            Run(RuntimeInitializeLoadType.BeforeSplashScreen);
            Run(RuntimeInitializeLoadType.BeforeSceneLoad);
            Engine.LoadNow(scene, LoadSceneMode.Single);
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // Runs frames of 1/60 s; stops early once Application.Quit was called.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && ExitCode == null; i++) Engine.Frame();
        }

        // What would be on screen: the loaded scenes, then each active, enabled text and image under an
        // enabled canvas, and each enabled sprite renderer on an active object, one line each; then the texts
        // of the labels OnGUI drew in the last frame.
        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.Append("--- frame ").Append(Time.frameCount).Append(" scenes: ")
              .AppendLine(string.Join(", ", Engine.s_scenes.Select(d => d == Engine.s_active ? d.name + " (active)" : d.name)));
            foreach (var d in Engine.s_scenes.Append(Engine.s_ddol))
                foreach (var g in new Scene(d).GetRootGameObjects()) Print(g, g.name, sb);
            foreach (var l in GUI.s_labels) sb.Append("  label \"").Append(l.Replace("\n", "\\n")).AppendLine("\"");
            return sb.ToString();
        }
        static void Print(GameObject g, string path, StringBuilder sb)
        {
            if (!g.activeSelf) return;
            foreach (var c in g.m_comps)
            {
                if (c is Graphic gr && gr.enabled && (c is TMPro.TextMeshPro || gr.canvas is Canvas cv && cv.enabled))
                {
                    if (c is TMPro.TMP_Text t) Line(sb, "text", path, "\"" + t.text.Replace("\n", "\\n") + "\"");
                    else if (c is Text u) Line(sb, "text", path, "\"" + u.text.Replace("\n", "\\n") + "\"");
                    else if (c is Image i) Line(sb, "image", path, (i.sprite != null ? i.sprite.name : "(no sprite)") + (i.fillAmount < 1f ? " fill " + F(i.fillAmount, "0.00") : "") + At(i.rectTransform.anchoredPosition));
                    else if (c is RawImage r) Line(sb, "image", path, r.texture != null ? r.texture.name : "(no texture)");
                }
                else if (c is SpriteRenderer s && s.enabled) Line(sb, "sprite", path, (s.sprite != null ? s.sprite.name : "(no sprite)") + At(s.transform.position));
            }
            foreach (var ch in g.m_transform.m_children.ToArray()) Print(ch.m_go, path + "/" + ch.m_go.name, sb);
        }
        // Where it is: an image's anchored position in its parent, a sprite's world position.
        static string At(Vector2 p) => " at (" + F(p.x, "0.0") + ", " + F(p.y, "0.0") + ")";
        static string At(Vector3 p) => " at (" + F(p.x, "0.0") + ", " + F(p.y, "0.0") + ", " + F(p.z, "0.0") + ")";
        static string F(float v, string format) => v.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
        static void Line(StringBuilder sb, string kind, string path, string what) => sb.Append("  ").Append(kind.PadRight(7)).Append(path).Append(": ").AppendLine(what);
    }
}
