/*
 * Shows frames per second in a TextMeshPro label: Update counts frames and unscaled time, and a
 * coroutine turns those counts into a reading and resets them once per real second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
public class FPSDisplay : MonoBehaviour
{
    public TextMeshProUGUI fpsText; 
    private int frameCount = 0;
    private float elapsedTime = 0.0f;
    private float fps;

    void Start()
    {
        // Replaces any reference set in the inspector with the component on this object; if there
        // is none, the null check below skips the text update.
        fpsText = GetComponent<TextMeshProUGUI>();
        StartCoroutine(UpdateFPS());
    }

    void Update()
    {
        frameCount++;
        elapsedTime += Time.unscaledDeltaTime;
    }

    IEnumerator UpdateFPS()
    {
        while (true)
        {
            // Real time, so the reading refreshes through a pause at timeScale zero.
            yield return new WaitForSecondsRealtime(1.0f);
            // For example, 58 frames over 0.97 s gives 59.8, which the "0." format shows as "60
            // fps".
            fps = frameCount / elapsedTime;
            if (fpsText != null)
                fpsText.text = $"{fps:0.} fps";
            frameCount = 0;
            elapsedTime = 0f;
        }
    }
}
