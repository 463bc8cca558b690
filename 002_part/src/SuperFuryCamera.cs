using UnityEngine;

// Priority arbitration over the scene's VCamSF1..5 virtual cameras for the
// Super Fury cutscene. Raising a vcam's Priority overlays it over the game
// camera; blend length and style are set through the brain's m_DefaultBlend,
// which is saved on Activate() and restored after Deactivate().
public class SuperFuryCamera
{
    /// <summary>
    /// Must stay above the zoom priority, or the zoom camera would override the cutscene.
    /// </summary>
    const int PRIORITY_ACTIVE = 200;  // above the zoom camera (100)
    const int PRIORITY_IDLE = 0;      // below the field camera (10)

    // Blend times (seconds).
    public static float SF_BLEND_IN = 0.35f;
    public static float SF_BLEND_NEXT = 0.55f;
    public static float SF_BLEND_OUT = 0.45f;

    Cinemachine.CinemachineVirtualCamera[] m_vcams;  // lazy; [0]=SF1 ... [4]=SF5
    int m_active = -1;

    Cinemachine.CinemachineBrain m_brain;
    Cinemachine.CinemachineBlendDefinition m_savedBlend;
    /// <summary>
    /// Stops a second Activate from saving the cutscene's own blend as the default.
    /// </summary>
    bool m_brainSaved = false;

    bool m_armEntry = false;
    /// <summary>
    /// The entry blend needs a later frame. Blending on the same frame as the cut would blend from
    /// the pre-cut camera.
    /// </summary>
    int m_activateFrame = 0;
    float m_restoreTimer = 0.0f;

    void EnsureVCams()
    {
        if (m_vcams != null) return;
        m_vcams = new Cinemachine.CinemachineVirtualCamera[5];
        for (int i = 0; i < m_vcams.Length; i++)
        {
            var go = GameObject.Find(string.Format("VCamSF{0}", i + 1));
            m_vcams[i] = (go != null) ? go.GetComponent<Cinemachine.CinemachineVirtualCamera>() : null;
            if (m_vcams[i] == null)
                Debug.LogWarning(string.Format("[SuperFuryCamera] scene vcam 'VCamSF{0}' not found", i + 1));
        }
    }

    // Starts the cutscene cameras: SF1 is the opener, SF2..SF5 follow and
    // look at the hero.
    public void Activate(Transform hero)
    {
        EnsureVCams();
        // Resets state and cancels any pending restore, so reactivating during the blend-out keeps
        // the saved blend.
        m_active = -1;
        m_armEntry = false;
        m_restoreTimer = 0.0f;

        for (int i = 0; i < m_vcams.Length; i++)
        {
            var vcam = m_vcams[i];
            if (vcam == null) continue;

            vcam.Priority = PRIORITY_IDLE;
            if (i == 0)
            {
                // OPENER - static camera, never tracks the hero.
                vcam.Follow = null;
                vcam.LookAt = null;
            }
            else
            {
                vcam.Follow = hero;
                vcam.LookAt = hero;
            }
        }

        // Save the brain's default blend once so Deactivate() can restore it.
        m_brain = null;
        for (int i = 0; i < m_vcams.Length && m_brain == null; i++)
        {
            if (m_vcams[i] != null)
                m_brain = Cinemachine.CinemachineCore.Instance.FindPotentialTargetBrain(m_vcams[i]);
        }
        if (m_brain != null && !m_brainSaved)
        {
            m_savedBlend = m_brain.m_DefaultBlend;
            m_brainSaved = true;
        }

        // Start the OPENER from the current camera pose and lens, then cut to it.
        var first = m_vcams.Length > 0 ? m_vcams[0] : null;
        if (first == null)
        {
            Debug.LogWarning("[SuperFuryCamera] no VCamSF1 — skipping cutscene camera");
            return;
        }
        if (m_brain != null)
        {
            first.transform.position = m_brain.transform.position;
            first.transform.rotation = m_brain.transform.rotation;
            // Copying the live pose and lens makes the Cut to SF1 look seamless.
            first.m_Lens = m_brain.CurrentCameraState.Lens;
        }
        SetBlend(Cinemachine.CinemachineBlendDefinition.Style.Cut, 0.0f);
        Raise(0);

        // On a later frame, Update() blends from the OPENER to SF2 over SF_BLEND_IN.
        m_armEntry = true;
        m_activateFrame = Time.frameCount;
    }

    // Advances to the next shot. While the entry is still armed the next shot
    // is SF2; slots without a camera end the sequence.
    // NextShot() uses the default NEXT blend; NextShot(seconds) overrides it.
    public void NextShot() { NextShot(SF_BLEND_NEXT); }
    public void NextShot(float blendSeconds)
    {
        if (m_vcams == null) return;
        // An armed entry forces SF2, so an early NextShot does not skip it or go to SF3.
        int next = m_armEntry ? 1 : m_active + 1;
        m_armEntry = false;
        // Past SF5 this does nothing: the last shot holds until Deactivate.
        if (next < 0 || next >= m_vcams.Length) return;
        if (m_vcams[next] == null) return;
        SetBlend(Cinemachine.CinemachineBlendDefinition.Style.EaseInOut, blendSeconds);
        Raise(next);
    }

    // Cutscene over: blend back to the game camera in SF_BLEND_OUT, then
    // restore the brain's saved default blend once that blend has resolved.
    public void Deactivate()
    {
        if (m_brain != null)
            SetBlend(Cinemachine.CinemachineBlendDefinition.Style.EaseInOut, SF_BLEND_OUT);
        if (m_vcams != null)
        {
            for (int i = 0; i < m_vcams.Length; i++)
            {
                if (m_vcams[i] != null)
                    m_vcams[i].Priority = PRIORITY_IDLE;
            }
        }
        m_active = -1;
        m_armEntry = false;
        // Restores 0.25 s after the blend ends, so the out-blend runs with its own settings.
        m_restoreTimer = (m_brain != null) ? (SF_BLEND_OUT + 0.25f) : 0.0f;
    }

    // Called from SoccerCamera's Update: fires the armed entry blend and the
    // post-cutscene brain-blend restore.
    public void Update()
    {
        if (m_armEntry && Time.frameCount > m_activateFrame)
            NextShot(SF_BLEND_IN);

        if (m_restoreTimer > 0.0f)
        {
            // Unscaled time lets the restore finish even when timeScale is 0.
            m_restoreTimer -= Time.unscaledDeltaTime;
            if (m_restoreTimer <= 0.0f)
            {
                if (m_brain != null && m_brainSaved)
                    m_brain.m_DefaultBlend = m_savedBlend;
                m_brainSaved = false;
                m_brain = null;
            }
        }
    }

    void Raise(int idx)
    {
        for (int i = 0; i < m_vcams.Length; i++)
        {
            if (m_vcams[i] != null)
                m_vcams[i].Priority = (i == idx) ? PRIORITY_ACTIVE : PRIORITY_IDLE;
        }
        m_active = idx;
    }

    void SetBlend(Cinemachine.CinemachineBlendDefinition.Style style, float time)
    {
        if (m_brain != null)
            m_brain.m_DefaultBlend = new Cinemachine.CinemachineBlendDefinition(style, time);
    }
}
