// Stand-in for the Unity engine: Object (fake null, Destroy, Instantiate, Find), Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;
namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    /// <summary>
    /// Only None exists here; Unity's enum also has InstanceID.
    /// </summary>
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int s_nextId;
        internal bool m_dead;
        internal int m_id = ++s_nextId;
        string m_name;
        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal static bool Dead(Object o) => o is null || o.m_dead;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && m_dead;
        public override int GetHashCode() => m_id;
        internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.m_id = ++s_nextId; return o; }

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);

        // Live scene objects only (never prefab assets), in creation order.
        internal static IEnumerable<T> All<T>(bool inactive) where T : Object
        {
            foreach (var go in Engine.s_live.ToArray())
            {
                if (go.m_dead || go.m_kind != 0 || (!inactive && !go.activeInHierarchy)) continue;
                if (go is T g) { yield return g; continue; }
                foreach (var c in go.m_comps.ToArray()) if (c is T t && !c.m_dead) yield return t;
            }
        }
        /// <summary>
        /// The sort mode is ignored and results always come in creation order. With None, Unity
        /// promises no order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => All<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => All<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => All<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => All<T>(false).FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.m_transform;
        public override string name { get => m_go?.name; set { if (m_go != null) m_go.name = value; } }
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled { get => m_enabled; set { if (m_enabled == value) return; m_enabled = value; Engine.EnabledChanged(this); } }
        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_onEnabled, m_started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_until = -1f;
        internal int m_frame;
        internal bool m_done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    // Waits in unscaled (simulated real) time, from its first check, as Unity's does.
    public sealed class WaitForSecondsRealtime : IEnumerator
    {
        readonly float m_Seconds; float m_until = -1f;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
        public bool MoveNext() { if (m_until < 0f) m_until = Time.realtimeSinceStartup + m_Seconds; return Time.realtimeSinceStartup < m_until; }
        public object Current => null;
        public void Reset() { m_until = -1f; }
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Done() { progress = 1f; isDone = true; var c = m_completed; m_completed = null; c?.Invoke(this); }
    }
}
