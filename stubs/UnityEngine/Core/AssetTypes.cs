// Stand-in for the Unity engine: asset types (ScriptableObject, textures, sprites, materials, shaders, clips, fonts): plain holders.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum FilterMode { Bilinear = 1 }
    public enum TextureFormat { RGBA32 = 4 }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) { var o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = ""; return o; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 4;
        public virtual int height { get; set; } = 4;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
    public sealed class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        /// <summary>
        /// The pixel methods store nothing, so a texture's contents are never kept, unlike Unity,
        /// where SetPixel and SetPixels32 change the texture and Apply uploads the changes.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void SetPixels32(Color32[] colors) { }
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, name = texture?.name };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string>();
        /// <summary>
        /// Gives a placeholder for any name, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { var s = StandIn.Engine.Placeholder<Shader>(name); s.name = name; return s; }
        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) { id = s_names.Count; s_ids[name] = id; s_names.Add(name); }
            return id;
        }
        internal static string NameOf(int id) => s_names[id];
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; renderQueue = source.renderQueue; name = source.name; }
        internal override Object CloneAsset() => new Material(this);
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.m_props) m_props[kv.Key] = kv.Value; m_keywords.UnionWith(mat.m_keywords); }
        T Get<T>(string n, T dflt) => m_props.TryGetValue(n, out var v) && v is T t ? t : dflt;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for a property that was set on this material, unlike Unity, which checks
        /// whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => m_props.ContainsKey(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));
        public void SetFloat(string name, float value) => m_props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) ? Convert.ToSingle(v is Color || v is Texture ? 0f : v) : 0f;
        public void SetInt(string name, int value) => m_props[name] = (float)value;
        public void SetColor(string name, Color value) => m_props[name] = value;
        public Color GetColor(string name) => Get(name, new Color(0, 0, 0, 0));
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        /// <summary>
        /// Always 1, unlike Unity, where it depends on the shader.
        /// </summary>
        public int passCount => 1;
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => (float)samples / frequency;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        // The samples, interleaved; a read or write past the end wraps to the start, as in Unity.
        float[] m_data;
        float[] Data => m_data ??= new float[samples * channels];
        public bool SetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++) Data[(offsetSamples * channels + i) % Data.Length] = data[i];
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++) data[i] = Data[(offsetSamples * channels + i) % Data.Length];
            return true;
        }
    }

    public struct Keyframe { public float time, value; public Keyframe(float time, float value) { this.time = time; this.value = value; } }
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    public sealed class AnimationClip : Object
    {
        internal readonly List<(string path, Type type, string property, AnimationCurve curve)> m_curves = new List<(string, Type, string, AnimationCurve)>();
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_curves.Add((relativePath, type, propertyName, curve));
            if (curve != null && curve.keys.Length > 0) length = Mathf.Max(length, curve.keys[curve.keys.Length - 1].time);
        }
        public float length { get; set; }
    }

    public sealed class Font : Object
    {
    }
}
