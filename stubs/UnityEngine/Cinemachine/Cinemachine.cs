// Stand-in for the Unity engine: Cinemachine 2 (the brain puts its camera where the live virtual camera of highest priority is; no blends, damping or noise).
using System;
using UnityEngine;
namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView, OrthographicSize, NearClipPlane, FarClipPlane;
        public bool Orthographic;
        public static LensSettings Default => new LensSettings { FieldOfView = 40f, OrthographicSize = 10f, NearClipPlane = 0.1f, FarClipPlane = 5000f };
    }

    public struct CameraState
    {
        public LensSettings Lens;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseOut = 3 }
        public Style m_Style;
        public float m_Time;
        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }
    }

    public sealed class CinemachineCore
    {
        public enum Stage { Body, Aim }
        public static CinemachineCore Instance { get; } = new CinemachineCore();
        public CinemachineBrain FindPotentialTargetBrain(CinemachineVirtualCameraBase vcam)
        {
            CinemachineBrain[] brains = UnityEngine.Object.FindObjectsByType<CinemachineBrain>(FindObjectsSortMode.None);
            foreach (CinemachineBrain b in brains) if (b.isActiveAndEnabled) return b;
            return brains.Length > 0 ? brains[0] : null;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static int s_activations;
        internal int m_ActivationId;
        public int m_Priority = 10;
        public int Priority { get => m_Priority; set => m_Priority = value; }
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }
        public CameraState State { get; protected set; }
        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
        internal abstract void InternalUpdateCameraState(float deltaTime);
        protected virtual void OnEnable() { m_ActivationId = ++s_activations; }
    }

    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public CinemachineVirtualCameraBase VirtualCamera => GetComponent<CinemachineVirtualCameraBase>();
        public Transform FollowTarget => VirtualCamera?.Follow;
        public abstract CinemachineCore.Stage Stage { get; }
        public abstract void MutateCameraState(ref CameraState curState, float deltaTime);
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f, m_YDamping = 1f, m_ZDamping = 1f;
        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;
        public override void MutateCameraState(ref CameraState curState, float deltaTime)
        {
            // The damping fields are never read, so the camera jumps straight to the offset
            // position each frame, unlike Cinemachine's transposer, which damps its movement per
            // axis.
            if (FollowTarget != null) curState.RawPosition = FollowTarget.position + m_FollowOffset;
        }
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected internal abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }

    public class CinemachineConfiner : CinemachineExtension
    {
        public enum Mode { Confine3D = 1 }
        public Mode m_ConfineMode;
        public Collider m_BoundingVolume;
        public float m_Damping;
        /// <summary>
        /// This callback is empty, so the camera is never kept inside m_BoundingVolume, unlike
        /// Cinemachine's confiner, which moves the camera state back within the bounding volume.
        /// </summary>
        protected internal override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime) { }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt, m_Follow;
        public LensSettings m_Lens = LensSettings.Default;
        public override Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public override Transform Follow { get => m_Follow; set => m_Follow = value; }
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();
        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase, new() => GetComponent<T>() ?? gameObject.AddComponent<T>();
        internal override void InternalUpdateCameraState(float deltaTime)
        {
            var state = new CameraState { Lens = m_Lens, RawPosition = transform.position, RawOrientation = transform.rotation };
            foreach (CinemachineCore.Stage stage in new[] { CinemachineCore.Stage.Body, CinemachineCore.Stage.Aim })
            {
                foreach (CinemachineComponentBase c in GetComponents<CinemachineComponentBase>())
                    if (c.enabled && c.Stage == stage) c.MutateCameraState(ref state, deltaTime);
                foreach (CinemachineExtension e in GetComponents<CinemachineExtension>())
                    if (e.enabled) e.PostPipelineStageCallback(this, stage, ref state, deltaTime);
            }
            transform.position = state.RawPosition;
            transform.rotation = state.RawOrientation;
            State = state;
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
        public Camera OutputCamera => GetComponent<Camera>();
        public CameraState CurrentCameraState { get; private set; } = new CameraState { Lens = LensSettings.Default, RawOrientation = Quaternion.identity };
        void LateUpdate()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (CinemachineVirtualCameraBase vcam in FindObjectsByType<CinemachineVirtualCameraBase>(FindObjectsSortMode.None))
            {
                if (!vcam.isActiveAndEnabled) continue;
                vcam.InternalUpdateCameraState(Time.deltaTime);
                if (best == null || vcam.Priority > best.Priority || (vcam.Priority == best.Priority && vcam.m_ActivationId > best.m_ActivationId))
                    best = vcam;
            }
            if (best == null) return;
            CameraState state = best.State;
            CurrentCameraState = state;
            transform.position = state.RawPosition;
            transform.rotation = state.RawOrientation;
            Camera cam = OutputCamera;
            if (cam == null) return;
            cam.fieldOfView = state.Lens.FieldOfView;
            cam.orthographicSize = state.Lens.OrthographicSize;
            cam.nearClipPlane = state.Lens.NearClipPlane;
            cam.farClipPlane = state.Lens.FarClipPlane;
            cam.orthographic = state.Lens.Orthographic;
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        /// <summary>
        /// Emits nothing in this stub, unlike Cinemachine, where an impulse source sends a signal
        /// that impulse listeners turn into camera shake.
        /// </summary>
        public void GenerateImpulse() { }
    }
}
