/*
 * Plays one-shot entrance and exit animations on a UI element and runs continuous idle motion
 * between them. The one-shot effects are a scale pop, a fade, a CRT-style squash with a flash
 * graphic and a shader RGB offset, a rotation wiggle, a shake and a blink. CacheBaseState records
 * the resting transform, alpha and colors in Awake, and every effect, along with ResetState,
 * computes from that snapshot and returns to it. PlayIn and PlayOut go through StartAnim, which
 * stops any running coroutine, looks up the CRT material again and starts Animate. While Animate
 * runs, isPlayingOneShot keeps Update from layering idle effects on top.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIGameFeelAnimator : MonoBehaviour
{
    /// <summary>
    /// Chooses what SetAlpha writes: the CanvasGroup alpha, the alpha of each entry in graphics,
    /// both, or nothing. With None, every fade, blink and alpha pulse has no effect.
    /// </summary>
    public enum FadeMode
    {
        None,
        CanvasGroup,
        GraphicColorAlpha,
        Both
    }

    /// <summary>
    /// Any value other than None makes the Animate loop use ApplyCrtTurn instead of the scale pop.
    /// ApplyCrtTurn picks its curve from the play direction, so TurnOff with PlayIn still runs the
    /// opening curve, only without TurnOn's collapsed start pose and flash setup.
    /// </summary>
    public enum CrtMode
    {
        None,
        TurnOn,
        TurnOff
    }

    [Header("Auto")]
    public bool playOnEnable = true;
    public bool resetOnDisable = true;
    /// <summary>
    /// When true, one-shot timing, delay and idle effects use unscaled time, so they keep running
    /// while Time.timeScale is 0.
    /// </summary>
    public bool useUnscaledTime = true;
    /// <summary>
    /// Seconds of the timed loop in Animate, not counting delay. At 0 or below the loop is skipped
    /// and the end pose is applied right after the delay.
    /// </summary>
    public float duration = 0.35f;

    [Header("One Shot Effects")]
    public bool scalePop = true;
    public bool fade = true;
    public FadeMode fadeMode = FadeMode.CanvasGroup;

    [Header("Scale Pop")]
    public float startScale = 0.7f;
    public float overshootScale = 1.2f;
    public float endScale = 1f;

    [Header("Fade")]
    public CanvasGroup canvasGroup;
    public Graphic[] graphics;
    /// <summary>
    /// Fade in goes from fadeInStartAlpha to fadeInEndAlpha. Fade out starts from fadeInEndAlpha,
    /// not from the current alpha.
    /// </summary>
    public float fadeInStartAlpha = 0f;
    public float fadeInEndAlpha = 1f;
    public float fadeOutEndAlpha = 0f;

    [Header("Rotation Wiggle")]
    public float rotationAmount = 8f;
    public float rotationFrequency = 4f;
    /// <summary>
    /// Seconds spent holding the start pose, for example fully transparent, before the timed loop
    /// begins.
    /// </summary>
    [Header("Timing")]
    public float delay = 0f;
    /// <summary>
    /// These three run on top of the scale, fade or CRT effect and fall off to nothing by the end
    /// of the duration, except blink.
    /// </summary>
    public bool rotateWiggle = false;
    public bool shake = false;
    public bool blink = false;

    [Header("Shake")]
    public float shakeAmount = 12f;
    public float shakeFrequency = 30f;

    [Header("Blink")]
    public float blinkFrequency = 8f;

    [Header("CRT Turn On / Off")]
    public CrtMode crtMode = CrtMode.None;
    /// <summary>
    /// SetCrtFlash clamps the alpha and turns this graphic off whenever its alpha is at or below
    /// 0.001.
    /// </summary>
    public Graphic crtFlashGraphic;
    public float crtFlashAlpha = 1f;
    /// <summary>
    /// Y multiplier of the thin horizontal line the CRT shape passes through; crtWideScaleX is the
    /// X multiplier at its widest.
    /// </summary>
    public float crtLineScaleY = 0.03f;
    public float crtWideScaleX = 1.25f;
    public bool disableScalePopWhenCrt = true;

    [Header("CRT RGB Offset")]
    public bool animateRgbOffsetWithCrt = true;
    /// <summary>
    /// Tried in order; the first name the material has wins, and empty entries are skipped.
    /// </summary>
    [Tooltip("Noms possibles de la propriété RGB offset dans ton shader.")]
    public string[] rgbOffsetPropertyNames = new string[]
    {
        "_RGB_Offset",
        "_RGBOffset",
        "_RgbOffset",
        "_RGBBleedOffset",
        "_ChromaticOffset",
        "_ChromaticAberration"
    };
    [Tooltip("Offset RGB fort au début du Turn On, en pixels si ton shader utilise TexelWidth * RGB_Offset.")]
    public float crtRgbOffsetStart = 8f;
    [Tooltip("Petit overshoot RGB pendant l'ouverture.")]
    public float crtRgbOffsetMid = 3f;
    [Tooltip("Sur Turn Off, l'offset RGB monte vers cette valeur avant disparition.")]
    public float crtRgbOffsetOutPeak = 10f;
    [Tooltip("Restaure la valeur initiale du material à la fin du Turn On.")]
    public bool restoreRgbOffsetAfterCrt = true;
    [Tooltip("Laisse vide pour auto-détecter dans les Graphics enfants. Sinon assigne le material CRT ici.")]
    public Material crtMaterialOverride;
    [Tooltip("Valeur finale. Si restoreRgbOffsetAfterCrt est ON, la valeur d'origine du material sera restaurée.")]
    public float crtRgbOffsetEnd = 0f;

    [Header("Continuous Effects")]
    public bool continuousRotation = false;
    [Header("Continuous Rotation")]
    public float rotationSpeed = 90f;

    public bool pingPongRotation = false;
    [Header("Ping Pong Rotation")]
    public float pingPongAngle = 10f;
    public float pingPongSpeed = 2f;

    public bool floating = false;
    [Header("Floating")]
    public Vector3 floatAxis = new Vector3(0, 1, 0);
    public float floatAmount = 10f;
    public float floatSpeed = 2f;

    public bool idlePulse = false;
    [Header("Idle Pulse")]
    public float idlePulseAmount = 0.05f;
    public float idlePulseSpeed = 2f;

    public bool idleAlphaPulse = false;
    [Header("Idle Alpha Pulse")]
    public float idleAlphaMin = 0.6f;
    public float idleAlphaMax = 1f;
    public float idleAlphaSpeed = 2f;

    public float idlePulsePhaseOffset;
    public float idleAlphaPhaseOffset;

    /// <summary>
    /// Rest pose from CacheBaseState. Every effect is an offset from it, so calling CacheBaseState
    /// mid-animation would store an animated pose as the rest pose.
    /// </summary>
    private Vector3 baseScale;
    private Vector3 basePosition;
    private Quaternion baseRotation;

    /// <summary>
    /// Indexed in step with graphics; a null entry leaves its slot at the default color.
    /// </summary>
    private Color[] baseColors;
    private float baseCanvasAlpha;

    /// <summary>
    /// Material that SetRgbOffset writes to: either crtMaterialOverride itself or
    /// crtGraphicMaterialCopy.
    /// </summary>
    private Material crtRuntimeMaterial;
    /// <summary>
    /// Instance made from a graphic's material and assigned to that graphic; OnDestroy destroys it.
    /// </summary>
    private Material crtGraphicMaterialCopy;
    /// <summary>
    /// Filled by the lookup in SetupCrtMaterial. When hasRgbOffsetProperty is false, SetRgbOffset
    /// does nothing, and baseRgbOffset holds the value read when the lookup ran.
    /// </summary>
    private string rgbOffsetPropertyName;
    private float baseRgbOffset;
    private bool hasRgbOffsetProperty;

    /// <summary>
    /// Handle of the running Animate coroutine, or null when none runs; StartAnim and ResetState
    /// stop the coroutine through it.
    /// </summary>
    private Coroutine routine;
    private bool isPlayingOneShot;

    /// <summary>
    /// Awake runs before the first OnEnable, so the first PlayIn already has a rest snapshot to
    /// work from.
    /// </summary>
    private void Awake()
    {
        CacheBaseState();
    }

    private void OnEnable()
    {
        if (playOnEnable)
            PlayIn();
    }

    /// <summary>
    /// Restoring the snapshot here means a later enable starts from the rest pose rather than from
    /// a mid-animation pose.
    /// </summary>
    private void OnDisable()
    {
        if (resetOnDisable)
            ResetState();
    }

    private void OnDestroy()
    {
        // The graphic's material copy is no asset, so it goes with this component.
        if (crtGraphicMaterialCopy != null)
            Destroy(crtGraphicMaterialCopy);
    }

    private void Update()
    {
        // With no idle motion on, the transform keeps whatever pose the last animation left.
        if (!isPlayingOneShot && (continuousRotation || pingPongRotation || floating || idlePulse || idleAlphaPulse))
            ApplyContinuousEffects();
    }

    /// <summary>
    /// Public so it can be called again after the element is moved or resized at rest. Unassigned
    /// canvasGroup and graphics are filled in here, and the graphics search includes inactive
    /// children and this object's own Graphic.
    /// </summary>
    public void CacheBaseState()
    {
        baseScale = transform.localScale;
        basePosition = transform.localPosition;
        baseRotation = transform.localRotation;

        if ((fadeMode == FadeMode.CanvasGroup || fadeMode == FadeMode.Both) && canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();

        if (graphics == null || graphics.Length == 0)
            graphics = GetComponentsInChildren<Graphic>(true);

        baseCanvasAlpha = canvasGroup != null ? canvasGroup.alpha : 1f;

        baseColors = new Color[graphics.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            if (graphics[i] != null)
                baseColors[i] = graphics[i].color;
        }

        // Hides and disables the flash graphic from the start.
        SetupCrtMaterial();
        SetCrtFlash(0f);
    }

    /// <summary>
    /// Runs on each CacheBaseState and each StartAnim. It takes crtMaterialOverride if set, else
    /// the first graphic whose material has one of the listed properties, then reads that
    /// property's current value as baseRgbOffset. With animateRgbOffsetWithCrt off, no material is
    /// kept and SetRgbOffset does nothing.
    /// </summary>
    private void SetupCrtMaterial()
    {
        Graphic ownGraphic = GetComponent<Graphic>();
        if (ownGraphic != null && ownGraphic.material != null)
        {
            Material ownMat = ownGraphic.material;
            if (FindRgbProperty(ownMat, out rgbOffsetPropertyName))
            {
                crtRuntimeMaterial = ownMat;
            }
        }

        // Cleared so that a failed lookup leaves SetRgbOffset inactive instead of writing to a
        // material from an earlier lookup.
        crtRuntimeMaterial = null;
        rgbOffsetPropertyName = string.Empty;
        baseRgbOffset = 0f;
        hasRgbOffsetProperty = false;

        if (!animateRgbOffsetWithCrt)
            return;

        if (crtMaterialOverride != null)
        {
            // The override is written as it is, with no copy made.
            crtRuntimeMaterial = crtMaterialOverride;
        }
        else
        {
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] == null)
                    continue;

                Material mat = graphics[i].material;
                if (mat != null && FindRgbProperty(mat, out rgbOffsetPropertyName))
                {
                    // The graphic gets its own copy, so the offset never reaches a shared material.
                    if (mat != crtGraphicMaterialCopy)
                        graphics[i].material = crtGraphicMaterialCopy = new Material(mat);
                    crtRuntimeMaterial = crtGraphicMaterialCopy;
                    break;
                }
            }
        }

        if (crtRuntimeMaterial == null)
            return;

        // For the override no property name has been found yet, so the lookup runs here; for a
        // graphic's copy the name is already set.
        if (string.IsNullOrEmpty(rgbOffsetPropertyName))
            FindRgbProperty(crtRuntimeMaterial, out rgbOffsetPropertyName);

        hasRgbOffsetProperty = !string.IsNullOrEmpty(rgbOffsetPropertyName);

        if (hasRgbOffsetProperty)
            baseRgbOffset = crtRuntimeMaterial.GetFloat(rgbOffsetPropertyName);
    }

    /// <summary>
    /// Returns false with an empty name when nothing matches, and hasRgbOffsetProperty later tests
    /// exactly that empty name.
    /// </summary>
    private bool FindRgbProperty(Material mat, out string propertyName)
    {
        propertyName = string.Empty;

        if (mat == null || rgbOffsetPropertyNames == null)
            return false;

        for (int i = 0; i < rgbOffsetPropertyNames.Length; i++)
        {
            string name = rgbOffsetPropertyNames[i];
            if (string.IsNullOrEmpty(name))
                continue;

            if (mat.HasProperty(name))
            {
                propertyName = name;
                return true;
            }
        }

        return false;
    }

    private void SetRgbOffset(float value)
    {
        if (!animateRgbOffsetWithCrt || crtRuntimeMaterial == null || !hasRgbOffsetProperty)
            return;

        crtRuntimeMaterial.SetFloat(rgbOffsetPropertyName, value);
    }

    public void PlayIn()
    {
        StartAnim(false);
    }

    public void PlayOut()
    {
        StartAnim(true);
    }

    public void Play()
    {
        PlayIn();
    }

    /// <summary>
    /// Any running animation is stopped first so two coroutines never write the transform at the
    /// same time, and its offset is put back, so the lookup redone on each play re-reads
    /// baseRgbOffset from the material's resting value.
    /// </summary>
    private void StartAnim(bool outAnim)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            SetRgbOffset(baseRgbOffset);
        }

        SetupCrtMaterial();
        routine = StartCoroutine(Animate(outAnim));
    }

    /// <summary>
    /// Steps run in this order: reset position and rotation, set the start pose, wait out the
    /// delay, run the timed loop, then set exact end values.
    /// </summary>
    private IEnumerator Animate(bool outAnim)
    {
        isPlayingOneShot = true;

        bool useCrt = crtMode != CrtMode.None;
        // Under CRT the loop and the play-out end pose take the CRT branch first. So even with
        // disableScalePopWhenCrt off, the pop only sets the play-in start scale when crtMode is
        // TurnOff.
        bool useScalePopThisAnim = scalePop && (!useCrt || !disableScalePopWhenCrt);

        transform.localPosition = basePosition;
        transform.localRotation = baseRotation;

        if (!outAnim && crtMode == CrtMode.TurnOn)
        {
            // TurnOn starts at 1% of base width and height with everything hidden.
            transform.localScale = new Vector3(baseScale.x * 0.01f, baseScale.y * 0.01f, baseScale.z);
            SetAlpha(0f);
            SetCrtFlash(0f);
            SetRgbOffset(baseRgbOffset);
        }
        else if (!outAnim && useScalePopThisAnim)
        {
            transform.localScale = baseScale * startScale;
        }

        if (!outAnim && fade && crtMode != CrtMode.TurnOn)
            SetAlpha(fadeInStartAlpha);

        if (delay > 0f)
            yield return Wait(delay);

        if (!outAnim && crtMode == CrtMode.TurnOn)
        {
            // Alpha comes up in one step, and the shape and flash in ApplyCrtTurn carry the
            // reveal.
            SetAlpha(fadeInEndAlpha);
            SetCrtFlash(crtFlashAlpha);
            SetRgbOffset(crtRgbOffsetStart);
        }

        float t = 0f;

        while (t < duration)
        {
            t += DeltaTime();
            // The clamp makes p reach exactly 1 on the last pass. For example, duration 0.35 with
            // 0.1 s frames gives p of 0.29, 0.57, 0.86 and then 1.
            float p = Mathf.Clamp01(t / duration);

            float eased = EaseInOut(p);

            if (useCrt)
            {
                ApplyCrtTurn(p, outAnim);
            }
            else if (useScalePopThisAnim)
            {
                float s;

                if (outAnim)
                {
                    s = Mathf.Lerp(endScale, startScale, eased);
                }
                else
                {
                    // The rise takes the first 60% of the duration and the settle takes the rest.
                    // With the defaults, p 0.3 gives Lerp(0.7, 1.2, 0.5) = 0.95, and p 0.8 gives
                    // Lerp(1.2, 1, 0.5) = 1.1.
                    if (p < 0.6f)
                        s = Mathf.Lerp(startScale, overshootScale, p / 0.6f);
                    else
                        s = Mathf.Lerp(overshootScale, endScale, (p - 0.6f) / 0.4f);
                }

                transform.localScale = baseScale * s;
            }

            if (fade)
            {
                // During a TurnOn play-in, alpha stays at the value set after the delay.
                if (crtMode != CrtMode.TurnOn || outAnim)
                {
                    float alpha = outAnim
                        ? Mathf.Lerp(fadeInEndAlpha, fadeOutEndAlpha, eased)
                        : Mathf.Lerp(fadeInStartAlpha, fadeInEndAlpha, eased);

                    SetAlpha(alpha);
                }
            }

            if (rotateWiggle)
            {
                // The angle goes from 0 to π·frequency, giving frequency/2 full swings; the
                // default 4 gives two. Multiplying by 1 - p brings the angle to zero at the end.
                float wave = Mathf.Sin(p * Mathf.PI * rotationFrequency);
                float endFalloff = 1f - p;
                float rot = wave * rotationAmount * endFalloff;
                transform.localRotation = baseRotation * Quaternion.Euler(0, 0, rot);
            }

            if (shake)
            {
                float falloff = 1f - p;
                // Different rates on x and y keep the offset off a single straight line.
                float sx = Mathf.Sin(t * shakeFrequency) * shakeAmount * falloff;
                float sy = Mathf.Cos(t * shakeFrequency * 1.3f) * shakeAmount * falloff;
                transform.localPosition = basePosition + new Vector3(sx, sy, 0f);
            }

            if (blink)
            {
                // Abs(Sin) repeats every π/blinkFrequency seconds, about 0.39 s at 8, and
                // overrides any fade alpha set earlier this frame. After the loop only a fade end
                // alpha replaces it, so with fade off the last blink value stays.
                float a = Mathf.Abs(Mathf.Sin(t * blinkFrequency));
                SetAlpha(a);
            }

            yield return null;
        }

        if (outAnim)
        {
            if (useCrt)
            {
                // This is the same thin line the last loop frame reached, with x at 0.05 and y at
                // crtLineScaleY.
                transform.localScale = new Vector3(baseScale.x * 0.05f, baseScale.y * crtLineScaleY, baseScale.z);
                SetCrtFlash(0f);
                SetRgbOffset(restoreRgbOffsetAfterCrt ? baseRgbOffset : crtRgbOffsetEnd);
            }
            else if (useScalePopThisAnim)
            {
                transform.localScale = baseScale * startScale;
            }

            if (fade)
                SetAlpha(fadeOutEndAlpha);
        }
        else
        {
            // Play-in ends at baseScale rather than baseScale * endScale, so an endScale other
            // than 1 only shows during the loop.
            transform.localScale = baseScale;
            if (fade)
                SetAlpha(fadeInEndAlpha);

            SetCrtFlash(0f);
            SetRgbOffset(restoreRgbOffsetAfterCrt ? baseRgbOffset : crtRgbOffsetEnd);
        }

        transform.localPosition = basePosition;
        transform.localRotation = baseRotation;

        isPlayingOneShot = false;
        routine = null;
    }

    /// <summary>
    /// Maps p onto a piecewise shape. Turn-on runs a growing dot (0 to 8%), a widening line with
    /// the flash dropping to 0.3 (to 22%), an opening to full height with overshoot (to 55%), then
    /// y settling from 1.08 to 1. Turn-off first widens and flattens while the flash and offset
    /// rise (first 35%), then shrinks to a short line.
    /// </summary>
    private void ApplyCrtTurn(float p, bool outAnim)
    {
        Vector3 scale = baseScale;

        if (!outAnim)
        {
            if (p < 0.08f)
            {
                float t = p / 0.08f;
                scale.x *= Mathf.Lerp(0.001f, 0.04f, t);
                scale.y *= Mathf.Lerp(0.001f, 0.006f, t);
                SetCrtFlash(Mathf.Lerp(0f, crtFlashAlpha, t));
                SetRgbOffset(Mathf.Lerp(0f, crtRgbOffsetStart, t));
            }
            else if (p < 0.22f)
            {
                // Example: p 0.15 gives t 0.5, so x = Lerp(0.04, 1.25, 0.5) = 0.645 with the
                // defaults, and y stays at crtLineScaleY.
                float t = (p - 0.08f) / 0.14f;
                scale.x *= Mathf.Lerp(0.04f, crtWideScaleX, t);
                scale.y *= crtLineScaleY;
                SetCrtFlash(Mathf.Lerp(crtFlashAlpha, 0.3f, t));
                SetRgbOffset(Mathf.Lerp(crtRgbOffsetStart, crtRgbOffsetStart * 0.7f, t));
            }
            else if (p < 0.55f)
            {
                float t = (p - 0.22f) / 0.33f;
                // EaseOutBack passes 1 before settling, and LerpUnclamped keeps that overshoot.
                // For example, t 0.5 eases to about 1.09, which puts x near 0.98 of base with the
                // defaults.
                t = EaseOutBack(t);
                scale.x *= Mathf.LerpUnclamped(crtWideScaleX, 1f, t);
                scale.y *= Mathf.LerpUnclamped(crtLineScaleY, 1.08f, t);
                SetCrtFlash(Mathf.Lerp(0.3f, 0f, t));
                SetRgbOffset(Mathf.Lerp(crtRgbOffsetStart * 0.7f, crtRgbOffsetMid, t));
            }
            else
            {
                float t = (p - 0.55f) / 0.45f;
                t = EaseInOut(t);
                scale.y *= Mathf.Lerp(1.08f, 1f, t);
                SetCrtFlash(Mathf.Lerp(0f, 0f, t));
                SetRgbOffset(Mathf.Lerp(crtRgbOffsetMid, crtRgbOffsetEnd, t));
            }
        }
        else
        {
            if (p < 0.35f)
            {
                float t = p / 0.35f;
                scale.x *= Mathf.Lerp(1f, crtWideScaleX, t);
                scale.y *= Mathf.Lerp(1f, 0.12f, t);
                SetCrtFlash(Mathf.Lerp(0f, 0.9f, t));
                // A fast sine on p adds jitter to the offset, with its amplitude growing from 0.1
                // to 1 across this phase.
                float ripple = Mathf.Sin(p * 170f) * Mathf.Lerp(0.1f, 1f, t);
                SetRgbOffset(Mathf.Lerp(baseRgbOffset, crtRgbOffsetOutPeak, t) + ripple);
            }
            else
            {
                float t = (p - 0.35f) / 0.65f;
                float eased = EaseInOut(t);
                scale.x *= Mathf.Lerp(crtWideScaleX, 0.05f, eased);
                scale.y *= Mathf.Lerp(0.12f, crtLineScaleY, eased);
                SetCrtFlash(Mathf.Lerp(0.9f, 0f, eased));
                SetRgbOffset(Mathf.Lerp(crtRgbOffsetOutPeak, crtRgbOffsetEnd, eased));
            }
        }

        transform.localScale = scale;
    }

    /// <summary>
    /// Rebuilds the pose from the snapshot each frame using absolute time rather than adding to the
    /// last pose, so it never drifts; enabled effects stack. For example, rotationSpeed 90 turns
    /// the element a quarter turn per second.
    /// </summary>
    private void ApplyContinuousEffects()
    {
        float time = useUnscaledTime ? Time.unscaledTime : Time.time;

        Vector3 pos = basePosition;
        Vector3 scale = baseScale;
        Quaternion rot = baseRotation;

        if (continuousRotation)
            rot = rot * Quaternion.Euler(0, 0, time * rotationSpeed);

        if (pingPongRotation)
        {
            float z = Mathf.Sin(time * pingPongSpeed) * pingPongAngle;
            rot = rot * Quaternion.Euler(0, 0, z);
        }

        if (floating)
        {
            // Normalized so floatAmount is the distance whatever the axis length; a zero axis
            // normalizes to zero and stops the motion.
            Vector3 axis = floatAxis.normalized;
            float f = Mathf.Sin(time * floatSpeed) * floatAmount;
            pos += axis * f;
        }

        if (idlePulse)
        {
            float p = 1f + Mathf.Sin(time * idlePulseSpeed + idlePulsePhaseOffset) * idlePulseAmount;
            scale *= p;
        }

        if (idleAlphaPulse)
        {
            // Maps the sine from -1..1 into 0..1, so with the defaults alpha swings between 0.6
            // and 1.
            float a01 = Mathf.Sin(time * idleAlphaSpeed + idleAlphaPhaseOffset) * 0.5f + 0.5f;
            float a = Mathf.Lerp(idleAlphaMin, idleAlphaMax, a01);
            SetAlpha(a);
        }

        transform.localPosition = pos;
        transform.localScale = scale;
        transform.localRotation = rot;
    }

    /// <summary>
    /// Stops the animation without running its end pose. It restores the original CanvasGroup alpha
    /// and graphic colors whatever the fadeMode.
    /// </summary>
    public void ResetState()
    {
        if (routine != null)
            StopCoroutine(routine);

        isPlayingOneShot = false;

        transform.localScale = baseScale;
        transform.localPosition = basePosition;
        transform.localRotation = baseRotation;

        RestoreAlpha();
        SetCrtFlash(0f);
        SetRgbOffset(baseRgbOffset);

        routine = null;
    }

    /// <summary>
    /// Goes through SetAlpha, so it does nothing when fadeMode is None.
    /// </summary>
    public void SetVisible()
    {
        SetAlpha(1f);
    }

    public void SetInvisible()
    {
        SetAlpha(0f);
    }

    /// <summary>
    /// The flags go off before ResetState; otherwise Update would move the element again on the
    /// next frame.
    /// </summary>
    public void StopContinuous()
    {
        continuousRotation = false;
        pingPongRotation = false;
        floating = false;
        idlePulse = false;
        idleAlphaPulse = false;
        ResetState();
    }

    /// <summary>
    /// Only the alpha changes; the red, green and blue of each graphic stay as they are.
    /// </summary>
    private void SetAlpha(float alpha)
    {
        if (fadeMode == FadeMode.None)
            return;

        if (fadeMode == FadeMode.CanvasGroup || fadeMode == FadeMode.Both)
        {
            if (canvasGroup != null)
                canvasGroup.alpha = alpha;
        }

        if (fadeMode == FadeMode.GraphicColorAlpha || fadeMode == FadeMode.Both)
        {
            if (graphics != null)
            {
                for (int i = 0; i < graphics.Length; i++)
                {
                    if (graphics[i] == null)
                        continue;

                    Color c = graphics[i].color;
                    c.a = alpha;
                    graphics[i].color = c;
                }
            }
        }
    }

    /// <summary>
    /// The i &lt; baseColors.Length check covers graphics being set to a longer array after the
    /// snapshot.
    /// </summary>
    private void RestoreAlpha()
    {
        if (canvasGroup != null)
            canvasGroup.alpha = baseCanvasAlpha;

        if (graphics == null || baseColors == null)
            return;

        for (int i = 0; i < graphics.Length; i++)
        {
            if (graphics[i] != null && i < baseColors.Length)
                graphics[i].color = baseColors[i];
        }
    }

    private void SetCrtFlash(float alpha)
    {
        if (crtFlashGraphic == null)
            return;

        alpha = Mathf.Clamp01(alpha);

        Color c = crtFlashGraphic.color;
        c.a = alpha;
        crtFlashGraphic.color = c;

        crtFlashGraphic.enabled = alpha > 0.001f;
    }

    private float DeltaTime()
    {
        return useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
    }

    /// <summary>
    /// Counts with DeltaTime so the delay follows useUnscaledTime like the rest of the animation.
    /// </summary>
    private IEnumerator Wait(float seconds)
    {
        float t = 0f;
        while (t < seconds)
        {
            t += DeltaTime();
            yield return null;
        }
    }

    /// <summary>
    /// Quadratic ease: 0.25 gives 0.125, 0.5 gives 0.5 and 0.75 gives 0.875.
    /// </summary>
    private float EaseInOut(float x)
    {
        return x < 0.5f ? 2f * x * x : 1f - Mathf.Pow(-2f * x + 2f, 2f) / 2f;
    }

    /// <summary>
    /// Maps 0 to 0 and 1 to 1 but rises above 1 in between; c1 sets how far.
    /// </summary>
    private float EaseOutBack(float x)
    {
        const float c1 = 1.70158f;
        const float c3 = c1 + 1f;
        return 1f + c3 * Mathf.Pow(x - 1f, 3f) + c1 * Mathf.Pow(x - 1f, 2f);
    }
}
