/*
 * Cinemachine extension that, once the Body stage has computed a virtual camera's raw position,
 * pins its height to m_Ypos and clamps X to the range ±m_MaxX and Z to [m_MinZ, m_MaxZ].
 */
using Cinemachine;
using UnityEngine;

public class LockCameraY : CinemachineExtension
{
    [Tooltip("Lock the camera's Y position to this value")]
    public float m_Ypos = 10;
    public float m_MaxX = 42.0f;
    public float m_MinZ = -48.0f;
    public float m_MaxZ = -10.0f;

    protected override void PostPipelineStageCallback(
        CinemachineVirtualCameraBase vcam,
        CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        if (stage == CinemachineCore.Stage.Body)
        {
            Vector3 pos = state.RawPosition;
            pos.y = m_Ypos;
            // X is clamped symmetrically, so x = 50 becomes 42 and x = -50 becomes -42.
            pos.x = Mathf.Min(m_MaxX, pos.x);
            pos.x = Mathf.Max(-m_MaxX, pos.x);
            pos.z = Mathf.Min(m_MaxZ, pos.z);
            pos.z = Mathf.Max(m_MinZ, pos.z);
            state.RawPosition = pos;
        }
    }
}
