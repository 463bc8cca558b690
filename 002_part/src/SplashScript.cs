using UnityEngine;
using UnityEngine.SceneManagement;
using SF;

public class SplashScript : MonoBehaviour
{
    public static bool gameStarted = false;

    public SpriteRenderer rdr_credit;
    public SpriteRenderer rdr_message;
    float timer = 0;

    UnityEngine.Sprite[] elements;
    UnityEngine.Sprite insertCoin;
    UnityEngine.Sprite pressStart;

    /// <summary>
    /// Clears the static gameStarted flag on SplashScript between tests.
    /// </summary>
    public static void ResetForTest()
    {
        gameStarted = false;
    }

    // Use this for initialization
    void Start()
    {
        // Needs a loaded scene named splashscreenarcade.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("splashscreenarcade"));
        
        timer = 0;

        elements = Resources.LoadAll<Sprite>("hud");
        // Indices 11 and 13 depend on the order of the sprites in the hud resource.
        insertCoin = elements[11];
        pressStart = elements[13];

        SFSound.play(BGM.Intro, false);
    }

    // Update is called once per frame
    void Update()
    {
        // Tick the blinking-prompt clock first so the prompt phases off a
        // monotonically advancing timer.
        timer += Time.deltaTime;

        if (rdr_message != null)
        {
            // Arcade with no credits shows INSERT COIN; everything else
            // (console + arcade-with-credits) shows PRESS START.
            bool showInsertCoin = (SKMain.s_bios == SKMain.BIOS.Arcade) && !SKMain.s_freeplay && !(SKMain.s_credits > 0);
            rdr_message.sprite = showInsertCoin ? insertCoin : pressStart;

            // Blink: the lowest bit of (2x timer) flips every 0.5s.
            bool visible = ((int)(timer * 2f) & 1) == 0;
            rdr_message.enabled = visible;
        }
    }
}
