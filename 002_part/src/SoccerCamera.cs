using Cinemachine;
using UnityEngine;

/// <summary>
/// Follows the ball (or the ball owner with a forward offset) and keeps the Cinemachine
/// confiner sized to the current view distance and angle.
/// </summary>
public class SoccerCamera
{
    private readonly Game game;

    /// <summary>
    /// Y height of the confiner box center.
    /// </summary>
    private const float TARGET_HEIGHT = 0f;

    public Camera MainCamera { get { return mainCamera; } }
    public CinemachineVirtualCamera VirtualCamera { get { return virtualCamera; } }
    public CinemachineVirtualCamera ZoomCamera { get { return zoomCamera; } }

    public readonly SuperFuryCamera superFury = new SuperFuryCamera();

    private readonly Camera mainCamera;
    private readonly CinemachineVirtualCamera virtualCamera;
    private readonly CinemachineVirtualCamera zoomCamera;
    private readonly GameObject tracker;
    internal bool trackingActive = false;

    public SoccerCamera(Game game, Camera mainCamera,
        CinemachineVirtualCamera virtualCamera, CinemachineVirtualCamera zoomCamera,
        GameObject tracker)
    {
        this.game = game;
        this.mainCamera = mainCamera;
        this.virtualCamera = virtualCamera;
        this.zoomCamera = zoomCamera;
        this.tracker = tracker;
    }

    public void Init()
    {
        virtualCamera.Follow = tracker.transform;
        zoomCamera.Follow = tracker.transform;
        LockCameraY lockScript = virtualCamera.GetComponent<LockCameraY>();
        // The LockCameraY clamp is turned off because the confiner below now bounds the camera.
        if (lockScript != null) lockScript.enabled = false;
        ApplyView();
    }

    /// <summary>
    /// Applies the current view distance (constant world distance) and angle (degrees above
    /// horizontal) to the virtual camera. Keeps the bounds confiner in sync.
    /// </summary>
    public void ApplyView()
    {
        float a = SoccerCamera.s_viewAngle * Mathf.Deg2Rad;
        var transposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();
        // Distance 26 at 19 degrees gives an offset of about (0, 8.46, -24.58).
        transposer.m_FollowOffset = new Vector3(
            0f,
            SoccerCamera.s_viewDistance * Mathf.Sin(a),
            -SoccerCamera.s_viewDistance * Mathf.Cos(a)
        );
        // Rotate the camera pitch to match the view angle.
        virtualCamera.transform.rotation = Quaternion.Euler(SoccerCamera.s_viewAngle, 0f, 0f);
        UpdateBounds();
    }

    /// <summary>
    /// Shared across instances. Change them, then call ApplyView to take effect.
    /// </summary>
    public static float s_viewDistance = 26f;
    public static float s_viewAngle = 19f;
    public static float s_boundX = 45f; // camera-X extent (half) the confiner allows
    public static float s_boundZ = 25f; // camera-Z extent (half) the confiner allows

    /// <summary>
    /// The box lives on layer 31 with collisions off against every layer, so its trigger never
    /// reports physics contacts.
    /// </summary>
    private const int BOUNDS_LAYER = 31;
    private BoxCollider m_boundsBox;
    private CinemachineConfiner m_confiner;

    private void EnsureConfiner()
    {
        if (m_boundsBox == null)
        {
            var go = new GameObject("CameraBounds");
            go.layer = BOUNDS_LAYER;
            m_boundsBox = go.AddComponent<BoxCollider>();
            m_boundsBox.isTrigger = true;
            for (int i = 0; i < 32; i++)
                Physics.IgnoreLayerCollision(BOUNDS_LAYER, i, true);
        }
        if (m_confiner == null)
        {
            // Unity's == sees a missing component that ?? would take for one.
            m_confiner = virtualCamera.GetComponent<CinemachineConfiner>();
            if (m_confiner == null) m_confiner = virtualCamera.gameObject.AddComponent<CinemachineConfiner>();
        }
        // Writes the mode, volume and damping every call, so a confiner already on the vcam is
        // overwritten too.
        m_confiner.m_ConfineMode = CinemachineConfiner.Mode.Confine3D;
        m_confiner.m_BoundingVolume = m_boundsBox;
        m_confiner.m_Damping = 0.5f;
    }

    public void UpdateBounds()
    {
        EnsureConfiner();
        // The camera sits `-viewDistance*cos(angle)` units along Z from its target, so
        // shift the box center by that amount to keep the confined region around the
        // camera's resting offset.
        float forwardBias = -s_viewDistance * Mathf.Cos(s_viewAngle * Mathf.Deg2Rad);
        // A height of 400 leaves Y effectively unconfined.
        m_boundsBox.size = new Vector3(s_boundX * 2f, 400f, s_boundZ * 2f);
        m_boundsBox.center = new Vector3(0f, TARGET_HEIGHT, forwardBias);
    }

    public void SetBlendStyle(CinemachineBlendDefinition.Style style)
    {
        mainCamera.GetComponent<CinemachineBrain>().m_DefaultBlend.m_Style = style;
    }

    public void SetDamping(float d)
    {
        var transposer = virtualCamera.GetCinemachineComponent<CinemachineTransposer>();
        transposer.m_XDamping = d;
        transposer.m_YDamping = d;
        transposer.m_ZDamping = d;
    }

    ///////////////
    // TRACKING  //
    ///////////////

    public void EnableTracking()
    {
        trackingActive = true;
        virtualCamera.Follow = tracker.transform;
        zoomCamera.Follow = tracker.transform;
    }

    public void DisableTracking()
    {
        trackingActive = false;
        // Only the main vcam drops Follow; the zoom camera keeps tracking the tracker.
        virtualCamera.Follow = null;
    }

    /// <summary>
    /// Hard-cut the virtual camera to <paramref name="position"/> plus its follow offset,
    /// without any damping.
    /// </summary>
    public void ForceTo(Vector3 position)
    {
        Vector3 offset = virtualCamera
            .GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset;
        // The current rotation is passed back, so only position is cut.
        virtualCamera.ForceCameraPosition(position + offset, virtualCamera.transform.rotation);
    }

    /// <summary>
    /// Hard-cut the virtual camera's own position to its follow offset from the world origin.
    /// </summary>
    public void ForceToOrigin()
    {
        Vector3 offset = virtualCamera
            .GetCinemachineComponent<CinemachineTransposer>().m_FollowOffset;
        virtualCamera.ForceCameraPosition(offset, virtualCamera.transform.rotation);
    }

    ///////////////////////
    // ZOOM / IMPULSE    //
    ///////////////////////

    public bool IsZoomActive()
    {
        // Zoom is tied to the priorities used here: 100 is active and 10 is idle, above the field
        // vcam.
        return zoomCamera.Priority >= 100;
    }

    public void ActivateZoom()
    {
        zoomCamera.Priority = 100;
    }

    public void DeactivateZoom()
    {
        zoomCamera.Priority = 10;
    }

    public void ToggleZoom()
    {
        // Any priority other than exactly 10 toggles to 10, not 100.
        zoomCamera.Priority = (zoomCamera.Priority == 10) ? 100 : 10;
    }

    public void TriggerImpulse()
    {
        // No camera impacts during replay playback or while seeking.
        if (GameRecorder.IsActive || GameRecorder.IsSeeking) return;
        mainCamera.GetComponent<CinemachineImpulseSource>().GenerateImpulse();
    }

    public Vector3 GetTrackerPosition()
    {
        return tracker.transform.position;
    }

    public void SetTrackerPosition(Vector3 pos)
    {
        tracker.transform.position = pos;
    }

    /////////////////////
    // LATE UPDATE     //
    /////////////////////

    public void Update()
    {
        // Advance the Super Fury cutscene camera timers. Deliberately outside the
        // trackingActive early-out below so they keep running when tracking is off.
        superFury.Update();

        // While tracking is off, the tracker stays where it was last set, for example by
        // SetTrackerPosition.
        if (!trackingActive) return;
        // Freezing during GOAL keeps the camera from chasing the ball after it goes in.
        if (game.m_state == Game.GameState.GOAL) return;

        Vector3 targetPos = game.m_gameBall.transform.position;
        SoccerPlayer owner = game.getBallOwner();
        if (owner != null && owner.hasBall())
        {
            // look further along the ball owner's team forward
            targetPos = owner.transform.position + (owner.team.forward * game.offenseBias);
        }
        // The tracker stays on the ground plane so the follow offset alone sets the camera height.
        targetPos.y = 0;
        tracker.transform.position = targetPos;
    }
}
