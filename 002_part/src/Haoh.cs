using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Haoh's Palm projectile — travels in a fixed direction, makes players it
/// reaches wobble, and ejects the player on its last hit before it is destroyed.
/// </summary>
public class Haoh : MonoBehaviour
{
    // ── Static active list ─────────────────────────────────────
    private static readonly List<Haoh> s_active = new List<Haoh>();

    /// <summary>
    /// Clears the static active list.
    /// </summary>
    public static void ResetForTest()
    {
        s_active.Clear();
    }

    // ── Fields ──────────────────────────────────────────────────

    /// <summary>Unit direction the palm is travelling (XZ plane).</summary>
    public Vector3 dir;

    /// <summary>The team being targeted.</summary>
    public Team targetTeam;

    /// <summary>The player who threw the palm (shooter) — excluded from all hits.</summary>
    public SoccerPlayer initiator;

    /// <summary>Reference to the current game instance, used to trigger the freeze frame.</summary>
    public Game game;

    /// <summary>Tracks hits remaining. Initialized to 4 by Init(); decremented on each eject/wobble hit.</summary>
    public int hitsLeft;

    /// <summary>
    /// While this is above zero, nothing can be hit and the palm moves at normal rather than 20x
    /// speed.
    /// </summary>
    public float noHitTimer;
    public void Init()
    {
        // Four hits: the first three make the player wobble and the fourth ejects them.
        hitsLeft = 4;
        noHitTimer = 0f;
        s_active.Add(this);
    }

    // ── Static tick ──────────────────────────────────────────

    /// <summary>
    /// Ticks all active palm projectiles.
    /// The list is maintained by Init() (pushes self) and the removals below.
    /// </summary>
    public static void TickAll()
    {
        // Walks backwards so entries can be removed during the loop without skipping any.
        for (int i = s_active.Count - 1; i >= 0; i--)
        {
            Haoh palm = s_active[i];
            if (palm == null) { s_active.RemoveAt(i); continue; } // destroyed externally
            if (!palm.Tick())
            {
                s_active.RemoveAt(i);
                Object.Destroy(palm.gameObject);
            }
        }
    }

    // ── Tick ──────────────────────────────────────────────────

    /// <summary>
    /// Advances the projectile one frame, and when overlapping a player
    /// triggers a wobble (hits 1–3) or an eject (hit 4).
    /// Returns false when hitsLeft reaches 0 to self-destruct the GameObject.
    /// </summary>
    private bool Tick()
    {
        noHitTimer -= Game.DT;
        if (noHitTimer < 0f) noHitTimer = 0f;

        foreach (SoccerPlayer p in Team.allPlayers)
        {
            if (p == initiator)   continue;
            // These checks do not depend on the player; at most one player is hit per tick because
            // of the break below.
            if (noHitTimer > 0f) continue;
            if (hitsLeft <= 0)    continue;
            if (p.isInvincible()) continue;
            // The hit radius is a 3D distance of 2 units.
            if ((p.transform.position - transform.position).magnitude < 2f)
            {
                // Alternate wobble states; the last hit ejects
                var state = p.m_state == SoccerPlayer.PlayerState.WOBBLE_STOMACH
                    ? SoccerPlayer.PlayerState.WOBBLE_WAIST
                    : SoccerPlayer.PlayerState.WOBBLE_STOMACH;
                if (hitsLeft == 1)
                {
                    state = SoccerPlayer.PlayerState.EJECTED;
                }
                else
                {
                    // After a wobble hit there is a 0.1 s lockout and a freeze frame; the ejecting
                    // hit skips both.
                    noHitTimer = 0.1f;
                    game.enableFreeze(0.1f);
                }
                // The hit player is turned to face back toward where the palm came from.
                p.transform.LookAt(p.transform.position + dir * -1f);
                p.initState(state);
                hitsLeft--;
                SFSound.play(SFX.PlayerPunched);
                break;
            }
        }

        // Slow the palm down

        var factor = noHitTimer <= 0 ? 20f : 1f;
        transform.position += dir * Game.DT * factor;

        return hitsLeft > 0;
    }
}
