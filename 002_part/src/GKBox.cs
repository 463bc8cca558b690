using UnityEngine;

/// <summary>
/// Goalkeeper box whose renderer visibility follows the global display flag.
/// </summary>
public class GKBox : MonoBehaviour
{
    public SoccerPlayer player;

    /// <summary>
    /// Static, so the flag applies to every box at once.
    /// </summary>
    public static bool displayActive;
    private Renderer m_renderer;

    // Caches the renderer.
    public void Init()
    {
        m_renderer = GetComponent<Renderer>();
    }

    /// <summary>
    /// Per-frame update.
    /// </summary>
    public void Tick()
    {
        if (m_renderer != null)
            m_renderer.enabled = displayActive;
    }
}
