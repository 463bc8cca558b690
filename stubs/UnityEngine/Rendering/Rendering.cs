// Stand-in for the Unity engine: rendering enums, volumes, GPU buffers and shader warm-up (plain holders).
using System;
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }

    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour { public VolumeProfile profile; }
}
namespace UnityEngine
{
    public sealed class GraphicsBuffer : IDisposable
    {
        [Flags] public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }
        public int count { get; }
        public int stride { get; }
        Array m_Data;
        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; }
        public void SetData(Array data) { m_Data = (Array)data.Clone(); }
        public void Release() { m_Data = null; }
        public void Dispose() => Release();
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
    }
}
