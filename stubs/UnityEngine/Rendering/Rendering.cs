// Stand-in for the Unity engine: rendering enums, volumes, GPU buffers and shader warm-up (plain holders).
using System;
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum AmbientMode { Skybox = 0, Flat = 3 }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }

    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour { public VolumeProfile profile; }
}
namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags] public enum Target { Structured = 16 }
        public GraphicsBuffer(Target target, int count, int stride) { }
        /// <summary>
        /// Keeps no data here, while Unity uploads the array to the GPU buffer.
        /// </summary>
        public void SetData(Array data) { }
        public void Release() { }
        public void Dispose() => Release();
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
    }
}
