// Stand-in for the Unity engine: Instantiate's deep clone (serialized fields copied, references inside the tree remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.m_go;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = Build(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (s, d) in pairs) if (!(s is Transform)) CopyFields(s, d, map, s.GetType().Assembly != typeof(Object).Assembly);
            var t = root.m_transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); Engine.SetScene(root, parent.m_go.m_scene); }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (worldStays && parent != null) { t.position = srcGo.m_transform.position; t.rotation = srcGo.m_transform.rotation; }
            if (root.m_kind == 0 && root.activeInHierarchy) Engine.ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject Build(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name, true, (Transform)Activator.CreateInstance(s.m_transform.GetType(), true));
            g.m_active = s.m_active; g.layer = s.layer; g.tag = s.tag;
            g.m_transform.CopyFrom(s.m_transform);
            map[s] = g; map[s.m_transform] = g.m_transform;
            foreach (var c in s.m_comps)
            {
                if (c is Transform || c.m_dead) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.m_go = g; g.m_comps.Add(d);
                map[c] = d; pairs.Add((c, d));
            }
            foreach (var ch in s.m_transform.m_children)
            {
                var cg = Build(ch.m_go, map, pairs);
                cg.m_transform.m_parent = g.m_transform; g.m_transform.m_children.Add(cg.m_transform);
            }
            return g;
        }

        // Game scripts: public and [SerializeField] fields of serializable types, as Unity's serializer copies;
        // engine stand-in types: all their own fields.
        static void CopyFields(object s, object d, Dictionary<object, object> map, bool serializedOnly)
        {
            for (var t = s.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || (serializedOnly && !Serialized(f))) continue;
                    f.SetValue(d, Map(f.GetValue(s), map, serializedOnly, 0));
                }
            if (s is Behaviour b) ((Behaviour)d).m_enabled = b.m_enabled;
        }
        internal static bool Serialized(FieldInfo f) =>
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsStatic && Serializable(f.FieldType);
        internal static bool Serializable(Type t)
        {
            // A nested array or list counts as serializable here because the check recurses, so it
            // is copied. Unity's serializer does not serialize nested containers such as a list of
            // lists or a jagged array.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || ByValue(t) || (t.IsValueType && (t.Namespace == "UnityEngine" || ByValue(t)));
        }
        // [Serializable] classes and structs of the game or the stand-in (not .NET's own collections).
        internal static bool ByValue(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !t.IsSubclassOf(typeof(Delegate));
        static object Map(object v, Dictionary<object, object> map, bool serializedOnly, int depth)
        {
            switch (v)
            {
                // A null value stays null in the clone, including a null field whose type is a
                // [Serializable] class. Unity's serializer instead fills such a field with a new
                // default instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Map(a.GetValue(i), map, serializedOnly, depth), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Map(e, map, serializedOnly, depth));
                    return nl;
            }
            var t = v.GetType();
            if (t.IsValueType || depth > 8 || !ByValue(t)) return v;
            var n = Activator.CreateInstance(t, true);
            for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(Fields))
                    if (!f.IsInitOnly && (!serializedOnly || Serialized(f))) f.SetValue(n, Map(f.GetValue(v), map, serializedOnly, depth + 1));
            return n;
        }
    }
}
