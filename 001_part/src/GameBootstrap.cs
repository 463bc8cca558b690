/*
 * Drives a loading screen. It warms up shader variants, spawns each listed FX prefab briefly so
 * its VFX and particle systems initialise, then loads the next scene in the background and
 * switches to it. Start is a coroutine that yields between steps so the bar can redraw. Progress
 * runs 0 to 0.05 for shaders, 0.1 to 0.7 for prefabs and 0.75 to 1 for the scene load.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;

public class GameBootstrap : MonoBehaviour
{
    [Header("Loading UI")]
    [SerializeField] private Slider loadingBar;
    [SerializeField] private TextMeshProUGUI loadingText;

    [Header("Shaders")]
    [SerializeField] private ShaderVariantCollection shaderVariants;

    [Header("FX Prefabs To Prewarm")]
    [SerializeField] private GameObject[] fxPrefabsToPrewarm;

    [Header("Hidden Root")]
    [SerializeField] private Transform hiddenRoot;

    [Header("Editor Debug")]
    [SerializeField] private bool skipWarmupInEditor = true;

    [Header("Next Scene")]
    [SerializeField] private string nextScene = "MainMenu";

    private IEnumerator Start()
    {
        SetProgress(0f, "Initialisation...");
        yield return null;

        if (shaderVariants != null && !shaderVariants.isWarmedUp)
        {
            SetProgress(0.05f, "Preparation des shaders...");
            shaderVariants.WarmUp();
        }

        yield return null;

        int fxCount = fxPrefabsToPrewarm != null ? fxPrefabsToPrewarm.Length : 0;

        for (int i = 0; i < fxCount; i++)
        {
            GameObject prefab = fxPrefabsToPrewarm[i];
            // A null entry is skipped with no progress update and no frame wait.
            if (prefab == null)
            {
                continue;
            }

            // (i + 1) / fxCount spreads the prefabs across 0.1 to 0.7. With four prefabs, the
            // second shows 0.1 + 0.6 × 0.5 = 0.4.
            SetProgress(
                Mathf.Lerp(0.1f, 0.7f, (i + 1f) / fxCount),
                "Prechargement FX (" + (i + 1) + "/" + fxCount + ")..."
            );

            GameObject instance = hiddenRoot != null
                ? Instantiate(prefab, hiddenRoot)
                : Instantiate(prefab);

            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            instance.SetActive(true);

            // Force real initialization of VFX/particles.
            VisualEffect[] vfxList = instance.GetComponentsInChildren<VisualEffect>(true);
            foreach (VisualEffect vfx in vfxList)
            {
                vfx.gameObject.SetActive(true);
                vfx.Reinit();
                vfx.Play();
            }

            ParticleSystem[] particleList = instance.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem ps in particleList)
            {
                ps.gameObject.SetActive(true);
                ps.Play(true);
            }

            // Waiting two frames lets the effects actually run before they are stopped and the
            // instance is destroyed.
            yield return null;
            yield return null;

            foreach (VisualEffect vfx in instance.GetComponentsInChildren<VisualEffect>(true))
            {
                vfx.Stop();
            }

            foreach (ParticleSystem ps in instance.GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }

            Destroy(instance);

            yield return null;
        }

        AsyncOperation loadOp = SceneManager.LoadSceneAsync(nextScene);
        // While activation is held back, Unity stops load progress at 0.9, so that value marks the
        // end of loading. Dividing by 0.9 rescales it to 0 to 1, so a progress of 0.45 shows as
        // 0.875 on the bar.
        loadOp.allowSceneActivation = false;

        while (loadOp.progress < 0.9f)
        {
            float real = Mathf.Clamp01(loadOp.progress / 0.9f);

            SetProgress(
                Mathf.Lerp(0.75f, 1f, real),
                "Chargement..."
            );

            yield return null;
        }

        SetProgress(1f, "Termine");
        yield return new WaitForSeconds(0.2f);

        // The scene switches only here, after the final 100% label has been shown for 0.2 seconds.
        loadOp.allowSceneActivation = true;
    }

    private void SetProgress(float value, string label)
    {
        if (loadingBar != null)
        {
            loadingBar.value = value;
        }

        if (loadingText != null)
        {
            // The value is appended as a rounded percent, so 0.4 shows as "40%".
            loadingText.text = label + " " + Mathf.RoundToInt(value * 100f) + "%";
        }
    }
}
