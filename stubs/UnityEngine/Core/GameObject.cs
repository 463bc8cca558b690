// Stand-in for the Unity engine: GameObject (active flags, components, Find, tags, layers, primitives).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_comps = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true;
        internal Engine.SceneData m_scene;
        internal byte m_kind; // 0 live in a scene, 1 built by a loading scene (wakes when it is loaded), 2 asset (prefab)

        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true) { foreach (var t in components) AddComponent(t); }
        internal GameObject(string name, bool register, Transform transform = null)
        {
            this.name = name;
            m_transform = transform ?? new Transform();
            m_transform.m_go = this;
            m_comps.Add(m_transform);
            if (register) Engine.Register(this);
        }

        public Transform transform => m_transform;
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity's tag setter throws a UnityException
        /// for a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Scene scene => new Scene(m_scene);
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !m_dead && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (m_kind != 0 || was == activeInHierarchy) return;
            if (value) Engine.ActivateTree(this); else Engine.DeactivateTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != type && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(m_transform is RectTransform)) m_transform.ReplaceWith(new RectTransform());
                return m_transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            m_comps.Add(c);
            if (m_kind == 0 && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in m_comps) if (c is T t && !c.m_dead) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in m_comps) if (type.IsInstanceOfType(c) && !c.m_dead) return c; return null; }
        public T[] GetComponents<T>() => m_comps.Where(c => !c.m_dead).OfType<T>().ToArray();

        IEnumerable<GameObject> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in m_transform.m_children.ToArray())
                foreach (var g in ch.m_go.Below(includeInactive)) yield return g;
        }
        IEnumerable<GameObject> Above(bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent) if (includeInactive || t.m_go.activeInHierarchy) yield return t.m_go;
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive) => Above(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();

        // Active scene objects only; "A/B" is a path of names, a leading "/" anchors it at a root.
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in Engine.s_live.ToArray())
            {
                if (g.m_dead || g.m_kind != 0 || !g.activeInHierarchy || g.name != parts[parts.Length - 1]) continue;
                var t = g.m_transform;
                int i = parts.Length - 1;
                while (i > 0 && t.m_parent != null && t.m_parent.m_go.name == parts[i - 1]) { t = t.m_parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.m_parent == null)) return g;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The MeshFilter gets no mesh in this stub. Unity assigns the built-in mesh of the
            // primitive's shape.
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = Engine.Placeholder<Material>("Default-Material");
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Cylinder falls through to this default and gets a MeshCollider here, whereas
                // Unity gives a cylinder primitive a CapsuleCollider. Plane and Quad get a
                // MeshCollider in both.
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }
}
