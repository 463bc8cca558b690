// Stand-in for the Unity engine: the player loop (lifecycle messages, coroutines, OnGUI, end-of-frame destroys, scene loading).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;
namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        internal sealed class SceneData { public string name; public bool loaded; }
        internal sealed class SceneOp : AsyncOperation { public string name; public LoadSceneMode mode; public SceneData unload; }
#pragma warning disable CS0649
        sealed class Msgs { public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy; }
#pragma warning restore CS0649

        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_routines = new List<Coroutine>();
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        internal static readonly List<SceneOp> s_ops = new List<SceneOp>();
        static readonly List<(Object obj, float time)> s_destroy = new List<(Object, float)>();
        static readonly Dictionary<Type, Msgs> s_msgs = new Dictionary<Type, Msgs>();
        static readonly Dictionary<(Type, string), Object> s_placeholders = new Dictionary<(Type, string), Object>();
        internal static readonly SceneData s_ddol = new SceneData { name = "DontDestroyOnLoad", loaded = true };
        internal static SceneData s_active, s_loading;
        internal static int s_assetDepth;
        internal static bool s_inFixed;
        static float s_fixedAcc;

        internal static void Reset()
        {
            foreach (var g in s_live) { g.m_dead = true; foreach (var c in g.m_comps) c.m_dead = true; }
            s_live.Clear(); s_behaviours.Clear(); s_routines.Clear(); s_scenes.Clear(); s_ops.Clear(); s_destroy.Clear(); s_placeholders.Clear();
            s_active = s_loading = null; s_assetDepth = 0; s_fixedAcc = 0f; GUI.s_labels.Clear();
            Time.Reset();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);   // the project's setting, at each start
        }

        // ---- objects ----
        internal static void Register(GameObject g)
        {
            if (s_assetDepth > 0) { g.m_kind = 2; return; }
            g.m_kind = (byte)(s_loading != null ? 1 : 0);
            g.m_scene = s_loading ?? s_active;
            s_live.Add(g);
        }
        internal static void SetScene(GameObject g, SceneData d) { g.m_scene = d; foreach (var c in g.m_transform.m_children) SetScene(c.m_go, d); }

        internal static T Placeholder<T>(string path) where T : Object => (T)Placeholder(typeof(T), path);
        internal static Object Placeholder(Type t, string path)
        {
            if (t == typeof(Texture) || t == typeof(Object)) t = typeof(Texture2D);
            if (!(t == typeof(Sprite) || t == typeof(Texture2D) || t == typeof(Material) || t == typeof(AudioClip) || t == typeof(AnimationClip) || t == typeof(Font) || t == typeof(Shader))) return null;
            if (!s_placeholders.TryGetValue((t, path), out var o))
            {
                o = (Object)Activator.CreateInstance(t, true);
                o.name = path.Substring(path.LastIndexOf('/') + 1);
                s_placeholders[(t, path)] = o;
            }
            return o;
        }

        static Msgs MsgsOf(Type type)
        {
            if (s_msgs.TryGetValue(type, out var m)) return m;
            m = new Msgs();
            foreach (var f in typeof(Msgs).GetFields())
                for (var t = type; t != null && t != typeof(MonoBehaviour) && f.GetValue(m) == null; t = t.BaseType)
                    f.SetValue(m, t.GetMethod(f.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
            return s_msgs[type] = m;
        }
        static object Call(MonoBehaviour b, MethodInfo mi)
        {
            if (mi == null) return null;
            try { return mi.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        // Awake (once) and OnEnable when a component becomes active in a live scene.
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b.m_dead) return;
            if (!b.m_awoken) { b.m_awoken = true; s_behaviours.Add(b); Call(b, MsgsOf(b.GetType()).Awake); }
            if (b.m_enabled && !b.m_onEnabled && !b.m_dead && b.m_go.activeInHierarchy) { b.m_onEnabled = true; Call(b, MsgsOf(b.GetType()).OnEnable); }
        }
        static void Sleep(MonoBehaviour b)
        {
            if (!b.m_onEnabled) return;
            b.m_onEnabled = false;
            Call(b, MsgsOf(b.GetType()).OnDisable);
        }
        internal static void ActivateTree(GameObject g)
        {
            if (!g.m_active || g.m_dead) return;
            foreach (var c in g.m_comps.ToArray()) if (g.activeInHierarchy) Wake(c);
            foreach (var t in g.m_transform.m_children.ToArray()) ActivateTree(t.m_go);
        }
        internal static void DeactivateTree(GameObject g)
        {
            foreach (var c in g.m_comps.ToArray()) if (c is MonoBehaviour b) { StopCoroutines(b, r => true); Sleep(b); }
            foreach (var t in g.m_transform.m_children.ToArray()) if (t.m_go.m_active) DeactivateTree(t.m_go);
        }
        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || !b.m_awoken || b.m_dead || b.m_go.m_kind != 0 || !b.m_go.activeInHierarchy) return;
            if (b.m_enabled) Wake(b); else Sleep(b);
        }

        internal static void Destroy(Object o, float t)
        {
            if (Object.Dead(o)) return;
            s_destroy.Add((o, Time.time + t));
        }
        internal static void DestroyNow(Object o)
        {
            if (Object.Dead(o)) return;
            if (o is GameObject g)
            {
                if (g.m_kind == 0 && g.activeInHierarchy) DeactivateTree(g);
                g.m_transform.m_parent?.m_children.Remove(g.m_transform);
                Kill(g);
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the Transform component is not allowed"); return; }
                if (c is MonoBehaviour b) { Sleep(b); if (b.m_awoken) Call(b, MsgsOf(b.GetType()).OnDestroy); }
                c.m_go?.m_comps.Remove(c);
                c.m_dead = true;
            }
            else o.m_dead = true;
        }
        static void Kill(GameObject g)
        {
            foreach (var c in g.m_comps.ToArray())
            {
                if (c is MonoBehaviour b && b.m_awoken && g.m_kind == 0) Call(b, MsgsOf(b.GetType()).OnDestroy);
                c.m_dead = true;
            }
            g.m_dead = true;
            foreach (var t in g.m_transform.m_children.ToArray()) Kill(t.m_go);
        }
        internal static void DontDestroyOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.m_go;
            if (Object.Dead(g) || g.m_kind == 2) return;
            if (g.m_transform.m_parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            SetScene(g, s_ddol);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!b.m_go.activeInHierarchy || b.m_go.m_kind != 0)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = b };
            c.m_stack.Push(routine);
            s_routines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour b, Func<Coroutine, bool> which)
        {
            foreach (var c in s_routines.ToArray()) if (c.m_owner == (object)b && which(c)) { c.m_done = true; s_routines.Remove(c); }
        }
        static void Step(Coroutine c)
        {
            while (c.m_stack.Count > 0 && !c.m_done)
            {
                var e = c.m_stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); break; }
                if (c.m_done) return;
                if (!moved) { c.m_stack.Pop(); continue; }
                c.m_frame = Time.frameCount; c.m_until = -1f; c.m_wait = null;
                switch (e.Current)
                {
                    case WaitForSeconds w: c.m_until = Time.time + w.m_Seconds; return;
                    case Coroutine o: c.m_wait = o; return;
                    case AsyncOperation op: c.m_wait = op; return;
                    case IEnumerator n: c.m_stack.Push(n); continue;
                    default: return;
                }
            }
            c.m_done = true;
            s_routines.Remove(c);
        }
        static void RunRoutines()
        {
            foreach (var c in s_routines.ToArray())
            {
                if (c.m_done) continue;
                var b = c.m_owner;
                if (b.m_dead || !b.m_go.activeInHierarchy) { c.m_done = true; s_routines.Remove(c); continue; }
                bool ready = Time.frameCount > c.m_frame && (c.m_wait is Coroutine o ? o.m_done
                    : c.m_wait is AsyncOperation op ? op.isDone
                    : Time.time >= c.m_until);
                if (ready) Step(c);
            }
        }

        // ---- scenes ----
        internal static SceneOp QueueScene(SceneOp op) { s_ops.Add(op); return op; }
        static void RunSceneOps()
        {
            if (s_ops.Count == 0) return;
            var op = s_ops[0];
            if (op.unload == null)
            {
                // Progress here climbs by a fixed 0.25 per frame up to 0.9 (0.25, 0.5, 0.75, 0.9).
                // Once allowSceneActivation is true, the whole scene is built within one frame. In
                // Unity the progress follows the real loading work.
                if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.25f);
                if (op.progress < 0.9f || !op.allowSceneActivation) return;
                s_ops.RemoveAt(0);
                LoadNow(op.name, op.mode);
            }
            else { s_ops.RemoveAt(0); Unload(op.unload); }
            op.Done();
        }
        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (!SceneRegistry.s_builders.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            if (mode == LoadSceneMode.Single) foreach (var s in s_scenes.ToArray()) Unload(s);
            var d = new SceneData { name = name };
            s_scenes.Add(d);
            if (mode == LoadSceneMode.Single || s_active == null) s_active = d;
            foreach (var g in s_live) if (g.m_scene == null) g.m_scene = d;
            s_loading = d;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_loading = null; }
            d.loaded = true;
            var mine = s_live.Where(g => g.m_kind == 1).ToList();
            foreach (var g in mine) g.m_kind = 0;
            foreach (var g in mine) if (g.m_transform.m_parent == null && !g.m_dead) ActivateTree(g);
        }
        internal static void Unload(SceneData d)
        {
            foreach (var g in s_live.ToArray()) if (g.m_scene == d && g.m_transform.m_parent == null) DestroyNow(g);
            d.loaded = false;
            s_scenes.Remove(d);
            if (s_active == d) s_active = s_scenes.FirstOrDefault();
        }

        // ---- one frame: 1/60 s ----
        internal static void Frame()
        {
            Time.Advance();
            Keys.Frame();
            RunSceneOps();
            RunStarts();
            s_fixedAcc += Time.deltaTime;
            // Catch-up is capped at 20 fixed steps per frame here. After that, a backlog of a full
            // step or more is dropped. Unity limits catch-up through Time.maximumDeltaTime
            // instead.
            for (int n = 0; Time.fixedDeltaTime > 0f && s_fixedAcc >= Time.fixedDeltaTime && n < 20; n++)
            {
                s_fixedAcc -= Time.fixedDeltaTime;
                s_inFixed = true;
                try { Pass(m => m.FixedUpdate); }
                finally { s_inFixed = false; }
            }
            if (s_fixedAcc >= Time.fixedDeltaTime) s_fixedAcc = 0f;
            Pass(m => m.Update);
            RunRoutines();
            Pass(m => m.LateUpdate);
            GUI.s_labels.Clear();
            // OnGUI runs once per frame in this stub. Unity calls it several times a frame: at
            // least once for layout, once for repaint, and once more for each input event.
            Pass(m => m.OnGUI);
            var due = s_destroy.Where(d => d.time <= Time.time).ToList();
            s_destroy.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
            s_live.RemoveAll(g => g.m_dead);
            s_behaviours.RemoveAll(b => b.m_dead);
        }
        // As in Unity, the behaviours a pass updates are those enabled when it starts: one enabled during the
        // pass gets its first call next frame, one disabled during it is skipped.
        static void Pass(Func<Msgs, MethodInfo> msg)
        {
            foreach (var b in s_behaviours.Where(b => b.m_started && b.m_onEnabled && !b.m_dead).ToArray())
                if (b.m_onEnabled && !b.m_dead) Call(b, msg(MsgsOf(b.GetType())));
        }
        static void RunStarts()
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (b.m_started || !b.m_onEnabled || b.m_dead) continue;
                b.m_started = true;
                if (Call(b, MsgsOf(b.GetType()).Start) is IEnumerator e && b.m_go.activeInHierarchy) StartCoroutine(b, e);
            }
        }
    }
}
