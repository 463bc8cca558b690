/*
 * Lists the calls a HUD must accept: team cards, timer, life and power, a big label and radar
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IHUD {
    /// <summary>
    /// Per-player calls pick one of just these two sides.
    /// </summary>
    public enum Player {
        ONE,
        TWO
    }
    void setCard(IHUD.Player player, TeamSO teamCard, Material palette);
    void setTimer(int timer);
    void setLifeRatio(IHUD.Player player, float lifeRatio);
    void setPower(IHUD.Player player, int power);

    void setBigLabel(string text);

    void setPlayersForRadar(List<SoccerPlayer> players, float pitchLength, float pitchWidth);
    void setBallForRadar(GameObject ball);
}
