/*
 * Replaces the gameplay view during replays with a separate camera aimed at the ball. Enter
 * disables the main camera and its Cinemachine brain, lazily creates the replay camera and places
 * it, and Exit hands rendering back to them. Update must run each frame to follow the ball. It
 * uses the gameplay virtual camera's follow offset scaled by m_distance, or a fixed height for
 * top-down. CycleMode and AdjustDistance do nothing until Enter has set m_active.
 */
using Cinemachine;
using UnityEngine;

/// <summary>
/// Free camera used during replay playback. Two gameplay-angle modes (perspective and
/// orthographic) and one orthographic top-down mode, all looking at the ball.
/// </summary>
public class ReplayCamera
{
    public enum Mode
    {
        PerspectiveGameplay,
        OrthoGameplay,
        OrthoTopDown,
    }

    private readonly Game game;
    private readonly Camera mainCamera;
    private readonly CinemachineBrain cinemachineBrain;
    private readonly CinemachineVirtualCamera virtualCamera;
    private Camera m_camera;
    private Mode m_mode = Mode.PerspectiveGameplay;
    private bool m_active = false;

    public Mode CurrentMode { get { return m_mode; } }
    public bool IsActive { get { return m_active; } }

    private float m_distance = 1f; // multiplier on camera position distance (smaller = closer)

    public ReplayCamera(Game game)
    {
        this.game = game;
        mainCamera = game.m_mainCamera;
        cinemachineBrain = mainCamera.GetComponent<CinemachineBrain>();
        virtualCamera = game.m_virtualCamera;
    }

    public void Enter()
    {
        m_active = true;
        // Each Enter starts again from the perspective mode at the default distance.
        m_mode = Mode.PerspectiveGameplay;
        m_distance = 1f;
        EnsureCamera();
        mainCamera.enabled = false;
        cinemachineBrain.enabled = false;
        m_camera.enabled = true;
        m_camera.orthographic = false;
        m_camera.fieldOfView = mainCamera.fieldOfView;
        // Places the camera at once, so its first rendered frame already shows the ball.
        Update();
    }

    public void Exit()
    {
        m_active = false;
        if (m_camera != null) m_camera.enabled = false;
        mainCamera.enabled = true;
        cinemachineBrain.enabled = true;
    }

    public void CycleMode()
    {
        if (!m_active) return;
        switch (m_mode)
        {
            case Mode.PerspectiveGameplay: m_mode = Mode.OrthoGameplay; break;
            case Mode.OrthoGameplay: m_mode = Mode.OrthoTopDown; break;
            default: m_mode = Mode.PerspectiveGameplay; break;
        }
        m_camera.orthographic = m_mode != Mode.PerspectiveGameplay;
        // Switching back to perspective restores the main camera's field of view.
        if (!m_camera.orthographic) m_camera.fieldOfView = mainCamera.fieldOfView;
        Update();
    }

    public void AdjustDistance(float delta)
    {
        if (!m_active) return;
        // Each unit of delta moves the multiplier by 0.05, so 1 with delta 4 becomes 1.2. The
        // result never leaves the range 0.2 to 3.
        m_distance = Mathf.Clamp(m_distance + delta * 0.05f, 0.2f, 3f);
    }

    public void Update()
    {
        if (!m_active || m_camera == null) return;
        Vector3 target = game.getBallPosition(0f);
        var offset = virtualCamera.GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset;
        switch (m_mode)
        {
            case Mode.PerspectiveGameplay:
            case Mode.OrthoGameplay:
            {
                m_camera.transform.position = target + (offset * m_distance);
                break;
            }
            case Mode.OrthoTopDown:
            {
                // Top-down ignores the offset and sits straight above the ball: at height 60 at
                // distance 1, or 30 at distance 0.5.
                m_camera.transform.position = new Vector3(target.x, 60f * m_distance, target.z);
                break;
            }
        }
        if (m_camera.orthographic)
            m_camera.orthographicSize = offset.y * 0.6f * m_distance;
        m_camera.transform.LookAt(target);
    }

    private void EnsureCamera()
    {
        if (m_camera != null) return;
        var go = new GameObject("ReplayCamera");
        // Camera.main while the replay draws, for the screen-space effects (ImpactFramePosition).
        go.tag = "MainCamera";
        m_camera = go.AddComponent<Camera>();
        m_camera.nearClipPlane = 0.1f;
        m_camera.farClipPlane = 200f;
        // One depth step above the main camera, so it renders after it.
        m_camera.depth = mainCamera.depth + 1f;
        m_camera.enabled = false;
    }
}
