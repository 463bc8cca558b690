using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.ResourceLocations;

// Single asset loading API for ALL game asset access via Addressables.
public static class Assets
{
    static Dictionary<string, Object> cache = new Dictionary<string, Object>();
    static Dictionary<string, AnimationClip> animClipCache;
    static bool preloaded;
    static Material[] s_skinningMaterials;

    // Domain reload disabled -> statics persist across play sessions, so reset them here.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset()
    {
        cache = new Dictionary<string, Object>();
        animClipCache = null;
        preloaded = false;
        asyncPreloaded = new Dictionary<string, AsyncOperationHandle>();
        asyncPreloadedLabels = new HashSet<string>();
        s_skinningMaterials = null;
    }

    // Loads the "gameplay" label, cached by asset name and by primary key, then the animation clips.
    public static void Preload()
    {
        if (preloaded) return;
        try
        {
            var global = Addressables.LoadAssetsAsync<Object>("gameplay", null);
            var gassets = global.WaitForCompletion();
            if (gassets == null)
            {
                Debug.LogError("Assets.Preload failed — Addressables content not built? Run DradaVex > Setup > Build Addressables.");
                preloaded = true;
                PreloadAnimations();
                return;
            }
            // A later entry with the same asset name overwrites an earlier one, so names should be
            // unique within the label.
            foreach (var asset in gassets) cache[asset.name] = asset;
            var locHandle = Addressables.LoadResourceLocationsAsync("gameplay");
            var locations = locHandle.WaitForCompletion();
            if (locations != null)
            {
                foreach (var loc in locations)
                {
                    var handle = Addressables.LoadAssetAsync<Object>(loc);
                    var asset = handle.WaitForCompletion();
                    // Primary-key entries go in after the name entries, so on a clash the address
                    // wins over the asset name.
                    if (asset != null) cache[loc.PrimaryKey] = asset;
                }
            }
            Debug.Log($"Assets preloaded: {cache.Count} entries");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Assets.Preload failed: {e.Message}. Run DradaVex > Setup > Build Addressables.");
        }
        // Set even after an exception, so a failed preload is never retried in this session;
        // callers then get null from Get with a warning.
        preloaded = true;
        PreloadAnimations();
    }

    // Animations are cached as clips only, keyed by address without the "anim/" prefix.
    static void PreloadAnimations()
    {
        // Runs once per session; an empty dictionary left by a failed or empty load also counts as
        // done.
        if (animClipCache != null) return;
        // Case-insensitive keys, so lookups such as "Run" and "run" hit the same clip.
        animClipCache = new Dictionary<string, AnimationClip>(128, System.StringComparer.OrdinalIgnoreCase);
        try
        {
            var groupHandle = Addressables.LoadResourceLocationsAsync("anim");
            var g = groupHandle.WaitForCompletion();
            if (g == null || g.Count == 0)
            {
                Debug.LogWarning($"[Assets] No animation clips found with label 'anim' (locations={(g != null ? g.Count : -1)}). Add the clips to the 'anim' label in the Addressables window, then run DradaVex > Bake > Addressables (Full).");
                return;
            }
            foreach (var loc in g)
            {
                var handle = Addressables.LoadAssetAsync<AnimationClip>(loc);
                var clip = handle.WaitForCompletion();
                if (clip != null)
                {
                    string key = loc.PrimaryKey;
                    // Strips the five-character prefix, e.g. "anim/Kick" is stored as "Kick";
                    // addresses without the prefix are kept as they are.
                    if (key.StartsWith("anim/")) key = key.Substring(5);
                    animClipCache[key] = clip;
                }
            }
            Debug.Log($"Animation clips preloaded: {animClipCache.Count}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Assets.PreloadAnimations failed: {e.Message}");
        }
    }

    public static Dictionary<string, AnimationClip> GetAnimClips()
    {
        // Never returns null: before preloading, the clips are loaded here.
        if (animClipCache == null) PreloadAnimations();
        return animClipCache;
    }

    public static T Get<T>(string address) where T : Object
    {
        if (cache.TryGetValue(address, out var obj))
        {
            // For a prefab asked for as a component, the component of type T on its root is returned,
            // which is null when the root has no such component.
            if (obj is GameObject go && typeof(Component).IsAssignableFrom(typeof(T))) return go.GetComponent<T>();
            return obj as T;
        }
        Debug.LogWarning($"Asset not preloaded: {address}");
        return null;
    }

    public static GameObject GetPrefab(string address)
    {
        if (cache.TryGetValue(address, out var obj)) return obj as GameObject;
        Debug.LogWarning($"Prefab not preloaded: {address}");
        return null;
    }

    public static GameObject Instantiate(string address, Vector3 position = default, Quaternion rotation = default)
    {
        var prefab = GetPrefab(address);
        // Returns null when the address was never preloaded or is not a GameObject.
        if (prefab != null) return Object.Instantiate(prefab, position, rotation);
        return null;
    }

    // Non-blocking Addressables fetch that fires-and-forgets a load handle. Safe to call
    // repeatedly on the same key — second+ calls no-op.
    static Dictionary<string, AsyncOperationHandle> asyncPreloaded = new Dictionary<string, AsyncOperationHandle>();

    public static void PreloadAsync(string address)
    {
        if (string.IsNullOrEmpty(address)) return;
        // The handle is stored only once the load starts; a key whose start threw is not recorded
        // and may be retried.
        if (asyncPreloaded.ContainsKey(address)) return;
        try
        {
            var handle = Addressables.LoadAssetAsync<Object>(address);
            asyncPreloaded[address] = handle;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Assets.PreloadAsync('{address}') failed to start: {e.Message}");
        }
    }

    // Loads Resources/Materials/Skinning/*.mat once.
    public static void PreloadSkinningMaterials()
    {
        if (s_skinningMaterials != null) return;
        // Resources.LoadAll returns an array, possibly empty, so the null check above stops any
        // reload.
        s_skinningMaterials = Resources.LoadAll<Material>("Materials/Skinning");
    }

    // Warms an Addressables *label* as one fire-and-forget handle. Each label is started once.
    public static void PreloadLabelAsync(string label)
    {
        if (string.IsNullOrEmpty(label) || asyncPreloadedLabels.Contains(label)) return;
        // The label is marked before the load starts, so a label whose start threw is not tried
        // again.
        asyncPreloadedLabels.Add(label);
        try
        {
            var handle = Addressables.LoadAssetsAsync<Object>(label, null);
            // The "label:" prefix keeps label handles apart from single-address handles in the
            // shared dictionary.
            asyncPreloaded["label:" + label] = handle;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Assets.PreloadLabelAsync('{label}') failed to start: {e.Message}");
        }
    }

    static HashSet<string> asyncPreloadedLabels = new HashSet<string>();
}
