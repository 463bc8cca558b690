using UnityEngine;

public partial class Game : MonoBehaviour
{
    // Lights the hero's aura while the team's power allows a Super Fury.
    void updateHeroAura(Team team)
    {
        bool on = team.power >= SUPER_FURY_COST;
        ref bool lit = ref (team == team1 ? ref m_heroAura1 : ref m_heroAura2);
        if (lit == on) return;
        lit = on;
        team.getHero().setAuraActivation(on);
    }
}
