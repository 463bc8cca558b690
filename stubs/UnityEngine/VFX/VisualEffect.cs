// Stand-in for the Unity engine: VFX Graph (holds the named properties set on it and the events sent; draws nothing).
using System;
using System.Collections.Generic;
namespace UnityEngine.VFX
{
    /// <summary>
    /// Play, Stop and Reinit do nothing in this stub, unlike Unity, where they start, stop and
    /// restart the effect.
    /// </summary>
    public class VisualEffectAsset : Object { }

    public class VisualEffect : Behaviour
    {
        public VisualEffectAsset visualEffectAsset;
        [NonSerialized] Dictionary<string, object> m_Values;
        [NonSerialized] List<string> m_Events;
        Dictionary<string, object> values => m_Values ??= new Dictionary<string, object>();
        public List<string> sentEvents => m_Events ??= new List<string>();
        public void Play() { }
        public void Stop() { }
        public void Reinit() { }
        public void SendEvent(string eventName) { sentEvents.Add(eventName); }

        void Set(string name, object v) { values[name] = v; }
        T Get<T>(string name) => values.TryGetValue(name, out object v) && v is T t ? t : default;
        /// <summary>
        /// Here any name counts as present once an asset is set, unlike Unity, which checks that
        /// the asset exposes a property of that name and type.
        /// </summary>
        bool Has<T>(string name) => visualEffectAsset != null || (values.TryGetValue(name, out object v) && v is T);

        public void SetBool(string name, bool b) => Set(name, b);
        public void SetInt(string name, int i) => Set(name, i);
        public void SetVector2(string name, Vector2 v) => Set(name, v);
        public void SetVector3(string name, Vector3 v) => Set(name, v);
        public void SetSkinnedMeshRenderer(string name, SkinnedMeshRenderer r) => Set(name, r);
        public void SetGraphicsBuffer(string name, GraphicsBuffer g) => Set(name, g);
        public bool GetBool(string name) => Get<bool>(name);
        public int GetInt(string name) => Get<int>(name);
        public Vector2 GetVector2(string name) => Get<Vector2>(name);
        public Vector3 GetVector3(string name) => Get<Vector3>(name);
        public bool HasSkinnedMeshRenderer(string name) => Has<SkinnedMeshRenderer>(name);
        public bool HasGraphicsBuffer(string name) => Has<GraphicsBuffer>(name);
    }
}
