// Stand-in for the Unity engine: meshes, mesh/line renderers and particle systems (plain holders; nothing is drawn or simulated).
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component { }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public bool useWorldSpace = true;
        public int positionCount { get => m_Positions.Length; set => System.Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }

    public sealed class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
        }
        [SerializeField] float m_Duration = 5f;
        public MainModule main => new MainModule(this);
        /// <summary>
        /// Play and Stop do nothing here; Unity starts and stops emission.
        /// </summary>
        public void Play() { }
        public void Play(bool withChildren) { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { }
    }
}
