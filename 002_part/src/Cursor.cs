/*
 * A per-player marker that recolours its UI label, UI arrow and 3D renderers from one of four
 * player slots, and on each LateUpdate turns a 3D arrow toward the goal its side attacks. setColor
 * picks the colour and also resets the attack side from the slot, so a SetAttackDirection call
 * made after it is what overrides that side. The HUD can switch between its text label and a child
 * named "Shoot", which is looked up once on first use.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Cursor : MonoBehaviour
{

    public enum Color
    {
        P1,
        P2,
        P3,
        P4
    }

    [Header("UI")]
    public TextMeshProUGUI text;
    public Image arrow;

    [Header("3D")]
    public Transform arrowMesh;
    public Renderer[] coloredRenderers;

    [Header("HDR Colors")]
    [ColorUsage(true, true)] public UnityEngine.Color p1Color = UnityEngine.Color.red;
    [ColorUsage(true, true)] public UnityEngine.Color p2Color = UnityEngine.Color.green;
    [ColorUsage(true, true)] public UnityEngine.Color p3Color = UnityEngine.Color.blue;
    [ColorUsage(true, true)] public UnityEngine.Color p4Color = UnityEngine.Color.yellow;
    [Header("Shader")]
    public string colorProperty = "_BaseColor";

    [Header("Goals")]
    public bool attacksRight = true;
    public Vector3 rightGoal = new Vector3(50f, 0f, 0f);
    public Vector3 leftGoal = new Vector3(-50f, 0f, 0f);

    /// <summary>
    /// The last slot given to setColor; it stays P1, the enum default, until then.
    /// </summary>
    private Color m_color;
    private PlayerController pc;
    private Transform m_shootIcon;
    /// <summary>
    /// Marks that the child search has run, so a missing "Shoot" child is not searched for again on
    /// every call.
    /// </summary>
    private bool m_shootIconSearched;

    void LateUpdate()
    {
        // Point the 3D arrow at the attacking goal. Yaw (rotate about Y) is the only
        // meaningful axis — the cursor stays horizontal on the turf. Run in LateUpdate
        // so the cursor's final position has already been applied this frame.
        UpdateArrowDirection();
    }

    private void UpdateArrowDirection()
    {
        if (arrowMesh == null) return;

        // Only the horizontal offset counts: zeroing y keeps the arrow flat even when the cursor
        // sits above or below the goal's height.
        Vector3 toGoal = (attacksRight ? rightGoal : leftGoal) - transform.position;
        toGoal.y = 0f;
        // Below this squared length (about 0.03 units) the arrow keeps its last heading instead of
        // normalizing a near-zero vector.
        if (toGoal.sqrMagnitude < 0.001f) return;

        toGoal.Normalize();
        // Assigning the right axis turns the mesh so that its local +X points at the goal.
        arrowMesh.right = toGoal;
    }

    public void SetAttackDirection(bool right)
    {
        attacksRight = right;
        UpdateArrowDirection();
    }

    public void setColor(Color p_color)
    {
        m_color = p_color;
        UnityEngine.Color col = GetPlayerColor(m_color);

        if (text != null) text.color = col;
        if (arrow != null) arrow.color = col;

        ApplyMaterialColor(col);

        // Initial attack direction by team: P1/P3 attack right, P2/P4 attack left.
        attacksRight = (m_color == Color.P1 || m_color == Color.P3);
        UpdateArrowDirection();
    }

    private UnityEngine.Color GetPlayerColor(Color color)
    {
        switch (color)
        {
            case Color.P1: return p1Color;
            case Color.P2: return p2Color;
            case Color.P3: return p3Color;
            case Color.P4: return p4Color;
            // Reached only for values cast outside the four defined slots.
            default: return UnityEngine.Color.white;
        }
    }

    private void ApplyMaterialColor(UnityEngine.Color color)
    {
        if (coloredRenderers == null) return;

        foreach (Renderer r in coloredRenderers)
        {
            if (r == null) continue;
            // Reading material gives this renderer its own material instance, so the colour change
            // does not spread to other objects that share the asset.
            Material mat = r.material;
            // Materials whose shader lacks the named property are skipped without any warning.
            if (mat != null && mat.HasProperty(colorProperty))
            {
                mat.SetColor(colorProperty, color);
            }
        }
    }

    public void setPlayerController(PlayerController pc)
    {
        this.pc = pc;
    }

    public void setText(string s)
    {
        if (text != null) text.text = s;
    }

    /// <summary>Swap the HUD between position-letter and shoot-icon modes.</summary>
    public void setShootIcon(bool on)
    {
        if (!m_shootIconSearched)
        {
            m_shootIconSearched = true;
            // Passing true includes inactive children, so an icon that is currently hidden can
            // still be found. The search also checks this object itself and stops at the first
            // match.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "Shoot") { m_shootIcon = t; break; }
            }
        }

        // Without the icon, the text is left in whatever state it already has.
        if (m_shootIcon == null) return;
        if (m_shootIcon.gameObject.activeSelf != on)
            m_shootIcon.gameObject.SetActive(on);
        // The text always ends up in the opposite state to the icon.
        if (text != null && text.gameObject.activeSelf != !on)
            text.gameObject.SetActive(!on);
    }

    /// <summary>
    /// Mirror the UI arrow horizontally so it points right or left.
    /// </summary>
    public void setArrowFlip(bool pointingRight)
    {
        // A -1 X scale mirrors the image about its pivot, and Y and Z are reset to 1.
        if (arrow != null)
            arrow.transform.localScale = new UnityEngine.Vector3(pointingRight ? 1f : -1f, 1f, 1f);
    }

    public void applyMaterial(string filename)
    {
        // The name is a path under a Resources folder, given without the file extension.
        Material mat = UnityEngine.Resources.Load<Material>(filename);
        if (mat == null)
        {
            UnityEngine.Debug.LogWarning("Cursor material not found: " + filename);
            return;
        }

        // Only a MeshRenderer on this same object is changed; coloredRenderers are left untouched.
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mr != null) mr.material = mat;
    }
}
