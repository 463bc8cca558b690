using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match HUD on the "HUD" prefab: both team cards with life and power, the timer, the big
/// centre label and the radar.
/// </summary>
public class HUD4K : MonoBehaviour, IHUD
{
    /// <summary>
    /// Debug switch: Update skips its body while set.
    /// </summary>
    public static bool s_skipUpdate;

    public HUDPlayerData player1;
    public HUDPlayerData player2;

    public TMP_Text tmpMainLabel;
    public TMP_Text tmpTimer;

    [Header("Radar")]
    public RectTransform radar;
    public Image radarDotTeam1; // inactive templates, one dot is cloned per player
    public Image radarDotTeam2;
    public Image radarBall;
    public float radarCaptainScale = 1.5f;

    private List<SoccerPlayer> m_radarPlayers;
    private List<Image> m_radarDots = new List<Image>();
    private GameObject m_radarBallTarget;
    private float m_pitchLength;
    private float m_pitchWidth;

    private HUDPlayerData getPlayerData(IHUD.Player player)
    {
        return player == IHUD.Player.ONE ? player1 : player2;
    }

    public void setCard(IHUD.Player player, TeamSO teamCard, Material palette)
    {
        HUDPlayerData data = getPlayerData(player);
        data.teamCard = teamCard;
        data.flag.sprite = teamCard.flag;
        data.portrait.sprite = teamCard.heroHUD;
        data.name.text = teamCard.teamName;
        data.portrait.material = palette;
    }

    /// <summary>
    /// timer is the remaining match time in percent (100 at kickoff).
    /// </summary>
    public void setTimer(int timer)
    {
        tmpTimer.text = timer.ToString();
    }

    public void setLifeRatio(IHUD.Player player, float lifeRatio)
    {
        getPlayerData(player).setLifeRatio(lifeRatio);
    }

    public void setPower(IHUD.Player player, int power)
    {
        getPlayerData(player).setPower(power);
    }

    public void setBigLabel(string text)
    {
        tmpMainLabel.text = text;
    }

    public void setPlayersForRadar(List<SoccerPlayer> players, float pitchLength, float pitchWidth)
    {
        m_radarPlayers = players;
        m_pitchLength = pitchLength;
        m_pitchWidth = pitchWidth;

        foreach (SoccerPlayer p in players)
        {
            Image dot = Instantiate(p.m_teamId == 1 ? radarDotTeam1 : radarDotTeam2, radar);
            dot.gameObject.SetActive(true);
            // The captain's dot stands out on the radar.
            if (p.m_playerIndex == p.team.scriptableObject.captainIndex)
            {
                dot.rectTransform.localScale = Vector3.one * radarCaptainScale;
            }
            m_radarDots.Add(dot);
        }
    }

    public void setBallForRadar(GameObject ball)
    {
        m_radarBallTarget = ball;
    }

    void Update()
    {
        if (s_skipUpdate) return;

        player1.update();
        player2.update();
        updateRadar();
    }

    private void updateRadar()
    {
        if (m_radarPlayers != null)
        {
            for (int i = 0; i < m_radarDots.Count && i < m_radarPlayers.Count; i++)
            {
                if (m_radarPlayers[i] == null) continue;
                m_radarDots[i].rectTransform.anchoredPosition = toRadar(m_radarPlayers[i].transform.position);
            }
        }
        if (m_radarBallTarget != null)
        {
            radarBall.rectTransform.anchoredPosition = toRadar(m_radarBallTarget.transform.position);
        }
    }

    // Pitch x runs along the radar's width and pitch z along its height, both centred.
    private Vector2 toRadar(Vector3 worldPos)
    {
        Vector2 size = radar.sizeDelta;
        return new Vector2(worldPos.x / m_pitchLength * size.x, worldPos.z / m_pitchWidth * size.y);
    }
}
