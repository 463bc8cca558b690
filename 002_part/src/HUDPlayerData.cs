/*
 * Holds one player's HUD widgets and drives them. setPower maps a 0–300 power value onto a fill
 * bar and fury icons. setLifeRatio and update make the red life bar trail the yellow one downward.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HUDPlayerData {
    public TextMeshProUGUI name;
    public Image portrait;
    public Image flag;
    public Image respectYellow;
    public Image respectRed;
    public Image powerSlider;
    public Image[] furyLevels; // 0 = base, 1 = level 1, 2 = level 2, 3 = level 3
    public Image[] furyBlinks; // 0 = level 1, 1 = level 2, 2 = level 3

    public TeamSO teamCard;

    public void setPower(float newPower) {
        //clamp power
        newPower = Mathf.Clamp(newPower, 0f, 300f);
        // For example, power 150 gives a half-filled bar, shows furyLevels[1] and lights only
        // furyBlinks[0].
        powerSlider.fillAmount = newPower / 300f;
        furyLevels[3].gameObject.SetActive(newPower == 300f);
        furyLevels[2].gameObject.SetActive(newPower < 300f && newPower >= 200f);
        furyLevels[1].gameObject.SetActive(newPower < 200f && newPower >= 100f);
        furyLevels[0].gameObject.SetActive(newPower < 100f);
        furyBlinks[0].gameObject.SetActive(newPower >= 100f);
        furyBlinks[1].gameObject.SetActive(newPower >= 200f);
        furyBlinks[2].gameObject.SetActive(newPower >= 300f);
    }

    public void setLifeRatio(float lifeRatio, bool instantRedFollow = false) {
        lifeRatio = Mathf.Clamp(lifeRatio, 0, 1);
        respectYellow.fillAmount = lifeRatio;
        if (instantRedFollow) {
            respectRed.fillAmount = respectYellow.fillAmount;
        }
    }

    /// <summary>
    /// Being a plain serializable class, this gets no Unity frame callback; its owner must call it
    /// every frame for the red bar to drain.
    /// </summary>
    public void update() {
        if (respectRed.fillAmount > respectYellow.fillAmount) {
            // The red bar drains at 0.35 of full width per real second, ignoring Time.timeScale;
            // dropping from 1.0 to 0.3 takes 2 seconds.
            respectRed.fillAmount -= Time.unscaledDeltaTime * 0.35f;
        }
        if (respectRed.fillAmount < respectYellow.fillAmount) {
            respectRed.fillAmount = respectYellow.fillAmount;
        }
    }
}
