// Stand-in for the Unity engine: the scene and asset registries that Assets/ fills, Resources and Addressables over them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
namespace UnityEngine.StandIn
{
    // Marks a static method under Assets/ that registers scenes and assets; Boot runs every one.
    [AttributeUsage(AttributeTargets.Method)] public sealed class AssetRegistrationAttribute : Attribute { }

    public static class SceneRegistry
    {
        internal static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();
        public static void Register(string name, Action builder) => s_builders[name] = builder;
    }

    public static class AssetRegistry
    {
        internal sealed class Entry : IResourceLocation
        {
            public string key; public string[] labels; public Func<Object> factory; Object m_asset; bool m_built;
            public string PrimaryKey => key;
            public Type ResourceType => Get()?.GetType() ?? typeof(Object);
            // Runs the factory once; what it builds is an asset (no scene, no callbacks).
            public Object Get()
            {
                if (m_built) return m_asset;
                m_built = true;
                Engine.s_assetDepth++;
                try { m_asset = factory?.Invoke(); }
                finally { Engine.s_assetDepth--; }
                if (m_asset != null && string.IsNullOrEmpty(m_asset.name)) m_asset.name = key.Substring(key.LastIndexOf('/') + 1);
                return m_asset;
            }
        }
        internal static readonly List<Entry> s_resources = new List<Entry>(), s_addressables = new List<Entry>();
        public static void Resource(string path, Func<Object> factory) => Add(s_resources, path, factory, new string[0]);
        public static void Addressable(string address, Func<Object> factory, params string[] labels) => Add(s_addressables, address, factory, labels);
        static void Add(List<Entry> list, string key, Func<Object> factory, string[] labels)
        {
            list.RemoveAll(e => e.key == key);
            list.Add(new Entry { key = key, factory = factory, labels = labels });
        }
        internal static void Clear() { SceneRegistry.s_builders.Clear(); s_resources.Clear(); s_addressables.Clear(); }
        // An asset as type t: itself, or the component t on a prefab's root.
        internal static Object As(Object o, Type t) => o == null ? null : t.IsInstanceOfType(o) ? o : o is GameObject g && typeof(Component).IsAssignableFrom(t) ? g.GetComponent(t) : null;
    }

    public static class Inspector
    {
        // Sets a field (private [SerializeField] ones too) the way Unity's serializer fills it from a scene or prefab.
        public static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (f == null) continue;
                if (value is Array a && f.FieldType.IsArray && !f.FieldType.IsInstanceOfType(value))
                {
                    var n = Array.CreateInstance(f.FieldType.GetElementType(), a.Length);
                    Array.Copy(a, n, a.Length);
                    value = n;
                }
                else if (value != null && !f.FieldType.IsInstanceOfType(value))
                    value = f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, value) : Convert.ChangeType(value, f.FieldType);
                f.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.StandIn;
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var e = AssetRegistry.s_resources.Find(x => x.key == path);
            // A path with nothing registered gives a placeholder, unlike Unity, which returns null
            // when nothing is found at the path.
            return e != null ? AssetRegistry.As(e.Get(), systemTypeInstance) : Engine.Placeholder(systemTypeInstance, path);
        }
        // Everything registered at that path or in that folder, in registration order.
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
            => AssetRegistry.s_resources.Where(e => path == "" || e.key == path || e.key.StartsWith(path.TrimEnd('/') + "/"))
                .Select(e => AssetRegistry.As(e.Get(), systemTypeInstance)).Where(o => o != null).ToArray();
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Engine.Placeholder(typeof(T), path);
        /// <summary>
        /// Completes at once and unloads nothing, unlike Unity, which frees assets that are no
        /// longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Done(); return op; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation { string PrimaryKey { get; } }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }
    // Handles complete at once: Completed fires when subscribed, WaitForCompletion returns the result.
    public struct AsyncOperationHandle<TObject>
    {
        internal readonly object m_result; internal readonly bool m_valid, m_failed;
        internal AsyncOperationHandle(object result, bool failed) { m_result = result; m_failed = failed; m_valid = true; }
        public TObject Result => m_result is TObject t ? t : default;
        public AsyncOperationStatus Status => !m_valid ? AsyncOperationStatus.None : m_failed ? AsyncOperationStatus.Failed : AsyncOperationStatus.Succeeded;
        public TObject WaitForCompletion() => Result;
        public bool IsValid() => m_valid;
        public event Action<AsyncOperationHandle<TObject>> Completed { add => value(this); remove { } }
        /// <summary>
        /// The converted handle is empty and keeps neither result nor status, unlike Addressables,
        /// where the typeless handle refers to the same operation.
        /// </summary>
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle();
    }
    public struct AsyncOperationHandle { }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.StandIn;
    public static class Addressables
    {
        static IEnumerable<AssetRegistry.Entry> Match(object key) => AssetRegistry.s_addressables.Where(e => key is string k && (e.key == k || e.labels.Contains(k)));
        static AsyncOperationHandle<T> Ok<T>(object r) => new AsyncOperationHandle<T>(r, false);
        static AsyncOperationHandle<T> Fail<T>(object key)
        {
            Debug.LogError("InvalidKeyException: No Location found for Key=" + key);
            return new AsyncOperationHandle<T>(null, true);
        }
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            var e = key as AssetRegistry.Entry ?? Match(key).FirstOrDefault();
            // An unregistered string key still succeeds with a placeholder, unlike Addressables,
            // which fails with an InvalidKeyException for a key it has no location for.
            var o = e != null ? AssetRegistry.As(e.Get(), typeof(T)) : key is string k ? Engine.Placeholder(typeof(T), k) : null;
            return o is T ? Ok<T>(o) : Fail<T>(key is IResourceLocation l ? l.PrimaryKey : key);
        }
        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback) => LoadAssetsAsync(key, callback, true);
        public static AsyncOperationHandle<IList<T>> LoadAssetsAsync<T>(object key, Action<T> callback, bool releaseDependenciesOnFailure)
        {
            var list = Match(key).Select(e => AssetRegistry.As(e.Get(), typeof(T))).OfType<T>().ToList();
            if (list.Count == 0) return Fail<IList<T>>(key);
            foreach (var a in list) callback?.Invoke(a);
            return Ok<IList<T>>(list);
        }
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
            => Ok<IList<IResourceLocation>>(Match(key).Where(e => type == null || type.IsAssignableFrom(e.ResourceType)).Cast<IResourceLocation>().ToList());
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            var h = LoadAssetAsync<GameObject>(key);
            return h.Result == null ? h : Ok<GameObject>(Object.Instantiate(h.Result, parent, instantiateInWorldSpace));
        }
        /// <summary>
        /// Destroys any non-null object and returns true, unlike Addressables, which returns false
        /// for an instance it did not create.
        /// </summary>
        public static bool ReleaseInstance(GameObject instance) { if (instance == null) return false; Object.Destroy(instance); return true; }
        // Nothing is reference-counted here: a released asset stays registered.
        public static void Release<T>(AsyncOperationHandle<T> handle) { }
    }
}
