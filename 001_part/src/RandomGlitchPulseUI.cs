/*
 * Makes a UI RawImage glitch at random. After a random pause, a short burst writes fresh random
 * shader values several times, then the values return to idle. Awake gives the image its own copy
 * of its material and disables the component when there is no RawImage or material. OnEnable
 * starts the loop, and OnDisable stops it and restores idle, so toggling the component pauses and
 * resumes the effect. OnDestroy frees the copy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RandomGlitchPulseUI : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private RawImage targetImage;

    [Header("Timing")]
    [SerializeField] private Vector2 delayBetweenGlitches = new Vector2(2f, 6f);
    [SerializeField] private Vector2 glitchDuration = new Vector2(0.05f, 0.18f);
    [SerializeField] private Vector2 refreshRate = new Vector2(0.015f, 0.04f);

    [Header("Glitch Values")]
    [SerializeField] private Vector2 glitchAmountRange = new Vector2(0.05f, 0.25f);
    [SerializeField] private Vector2 glitchHeightRange = new Vector2(0.005f, 0.035f);
    [SerializeField] private Vector2 rgbOffsetRange = new Vector2(0.005f, 0.04f);
    [SerializeField] private Vector2 rgbBleedRange = new Vector2(1.1f, 2.2f);
    [SerializeField] private Vector2 glitchStrengthRange = new Vector2(0.00005f, 0.001f);

    [Header("Idle Values")]
    [SerializeField] private float idleGlitchAmount = 0f;
    [SerializeField] private float idleGlitchHeight = 0.01f;
    [SerializeField] private float idleRgbOffset = 0f;
    [SerializeField] private float idleRgbBleed = 1.3f;
    [SerializeField] private float idleGlitchStrength = 0.000065f;

    [Header("Debug")]
    [SerializeField] private bool debugShaderProperties = false;
    [SerializeField] private bool debugRandomValues = false;

    private static readonly int GlitchAmountID = Shader.PropertyToID("_GlitchAmount");
    private static readonly int GlitchHeightID = Shader.PropertyToID("_GlitchHeight");
    private static readonly int RGBOffsetID = Shader.PropertyToID("_RGBOffset");
    private static readonly int RGBBleedID = Shader.PropertyToID("_RGBBleed");
    private static readonly int GlitchStrengthID = Shader.PropertyToID("_GlitchStrength");

    /// <summary>
    /// Created in Awake and owned by this component. It stays null if Awake bails out, and
    /// ApplyValues, OnEnable and OnDisable check for that.
    /// </summary>
    private Material runtimeMaterial;
    private Coroutine glitchCoroutine;

    private void Awake()
    {
        if (targetImage == null)
        {
            targetImage = GetComponent<RawImage>();
        }

        if (targetImage == null)
        {
            Debug.LogError("RandomGlitchPulseUI : aucun RawImage trouvé sur " + gameObject.name + ".");
            enabled = false;
            return;
        }

        if (targetImage.material == null)
        {
            Debug.LogError("RandomGlitchPulseUI : la RawImage n'a pas de material.");
            enabled = false;
            return;
        }

        // Copying the material keeps the shared asset, and any other image using it, unchanged.
        runtimeMaterial = new Material(targetImage.material);
        runtimeMaterial.name = targetImage.material.name + "_RuntimeInstance";
        targetImage.material = runtimeMaterial;

        if (debugShaderProperties)
        {
            CheckShaderProperties();
        }

        // Idle values are written once before the first burst, so the image doesn't start with
        // whatever values the asset held.
        ApplyIdle();
    }

    private void OnEnable()
    {
        // Awake runs before the first OnEnable, so the copy already exists here. The coroutine
        // handle is kept so OnDisable can stop it.
        if (runtimeMaterial != null)
        {
            glitchCoroutine = StartCoroutine(GlitchLoop());
        }
    }

    private void OnDisable()
    {
        if (glitchCoroutine != null)
        {
            StopCoroutine(glitchCoroutine);
            glitchCoroutine = null;
        }

        if (runtimeMaterial != null)
        {
            // Without this, disabling mid-burst would leave the last random values on screen.
            ApplyIdle();
        }
    }

    private IEnumerator GlitchLoop()
    {
        while (true)
        {
            float delay = Random.Range(delayBetweenGlitches.x, delayBetweenGlitches.y);
            yield return new WaitForSeconds(delay);

            float duration = Random.Range(glitchDuration.x, glitchDuration.y);
            // Yielding the nested IEnumerator makes this loop wait until the burst has finished.
            yield return GlitchBurst(duration);

            ApplyIdle();
        }
    }

    private IEnumerator GlitchBurst(float duration)
    {
        float timer = 0f;

        while (timer < duration)
        {
            float glitchAmount = Random.Range(glitchAmountRange.x, glitchAmountRange.y);
            float glitchHeight = Random.Range(glitchHeightRange.x, glitchHeightRange.y);
            float rgbOffset = Random.Range(rgbOffsetRange.x, rgbOffsetRange.y);
            float rgbBleed = Random.Range(rgbBleedRange.x, rgbBleedRange.y);
            float glitchStrength = Random.Range(glitchStrengthRange.x, glitchStrengthRange.y);

            ApplyValues(glitchAmount, glitchHeight, rgbOffset, rgbBleed, glitchStrength);

            if (debugRandomValues)
            {
                Debug.Log(
                    "GLITCH " + name + " | " +
                    "Amount:" + glitchAmount.ToString("F4") + " | " +
                    "Height:" + glitchHeight.ToString("F4") + " | " +
                    "RGBOffset:" + rgbOffset.ToString("F4") + " | " +
                    "RGBBleed:" + rgbBleed.ToString("F4") + " | " +
                    "Strength:" + glitchStrength.ToString("F6")
                );
            }

            float wait = Random.Range(refreshRate.x, refreshRate.y);
            // The timer adds up the random waits rather than measuring real time. A 0.1 s burst
            // with waits between 0.015 and 0.04 gets three to seven updates, and the last wait can
            // run past the duration.
            timer += wait;

            yield return new WaitForSeconds(wait);
        }
    }

    private void ApplyIdle()
    {
        ApplyValues(
            idleGlitchAmount,
            idleGlitchHeight,
            idleRgbOffset,
            idleRgbBleed,
            idleGlitchStrength
        );
    }

    private void ApplyValues(
        float glitchAmount,
        float glitchHeight,
        float rgbOffset,
        float rgbBleed,
        float glitchStrength
    )
    {
        // Guards against calls made before the copy exists or after OnDestroy has cleared it.
        if (runtimeMaterial == null)
        {
            return;
        }

        runtimeMaterial.SetFloat(GlitchAmountID, glitchAmount);
        runtimeMaterial.SetFloat(GlitchHeightID, glitchHeight);
        runtimeMaterial.SetFloat(RGBOffsetID, rgbOffset);
        runtimeMaterial.SetFloat(RGBBleedID, rgbBleed);
        runtimeMaterial.SetFloat(GlitchStrengthID, glitchStrength);
    }

    /// <summary>
    /// Runs only when debugShaderProperties is on. It logs whether the copied material's shader has
    /// each property this component writes.
    /// </summary>
    private void CheckShaderProperties()
    {
        Debug.Log("--- RandomGlitchPulseUI shader check on " + gameObject.name + " ---");
        Debug.Log("Material : " + runtimeMaterial.name);
        Debug.Log("Has _GlitchAmount : " + runtimeMaterial.HasProperty(GlitchAmountID));
        Debug.Log("Has _GlitchHeight : " + runtimeMaterial.HasProperty(GlitchHeightID));
        Debug.Log("Has _RGBOffset : " + runtimeMaterial.HasProperty(RGBOffsetID));
        Debug.Log("Has _RGBBleed : " + runtimeMaterial.HasProperty(RGBBleedID));
        Debug.Log("Has _GlitchStrength : " + runtimeMaterial.HasProperty(GlitchStrengthID));
    }

    private void OnDestroy()
    {
        if (runtimeMaterial != null)
        {
            // The copy was made with new Material, so it has to be destroyed here explicitly.
            Destroy(runtimeMaterial);
            runtimeMaterial = null;
        }
    }
}
