/*
 * Copies up to five colors and five floats from the inspector into named properties of a material
 * on every Update, in edit mode as well as in play mode. The material is either read from a UI
 * Graphic on the same object or taken from the hand-assigned field when autoGrabFromGraphic is
 * off. The Graphic is cached on Awake, OnEnable and OnValidate, and the material reference is
 * re-synced at those points and again at the start of each Update. Name slot i in each names array
 * pairs with field dynamicColor i or dynamicFloat i. Empty names, and properties the shader does
 * not have, are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class AutomaticShaderControl : MonoBehaviour
{
    [Header("Source du material")]
    [Tooltip("Si activé, le script prend automatiquement le Material depuis le composant UI (Image/RawImage/Text...).")]
    public bool autoGrabFromGraphic = true;

    [Tooltip("Material utilisé pour écrire les valeurs (ignoré si autoGrabFromGraphic est actif).")]
    public Material material;

    /// <summary>
    /// Filled once by TryCacheGraphic. It stays null when the object has no Graphic, and then the
    /// material field is never overwritten.
    /// </summary>
    private Graphic _graphic;
    /// <summary>
    /// Last material read from the Graphic. The material field is only overwritten when the
    /// Graphic's material differs from this one.
    /// </summary>
    private Material _cachedMat;

    // --------------------
    // Couleurs dynamiques
    // --------------------
    [Header("Couleurs dynamiques")]
    public string[] dynamicColorNames = new string[5];

    /// <summary>
    /// GetDynamicColor pairs index i of dynamicColorNames with dynamicColor i. ColorUsage(true,
    /// true) shows alpha and allows HDR values above 1.
    /// </summary>
    [ColorUsage(true, true)] public Color dynamicColor0;
    [ColorUsage(true, true)] public Color dynamicColor1;
    [ColorUsage(true, true)] public Color dynamicColor2;
    [ColorUsage(true, true)] public Color dynamicColor3;
    [ColorUsage(true, true)] public Color dynamicColor4;

    // --------------------
    // Floats dynamiques
    // --------------------
    [Header("Floats dynamiques")]
    public string[] dynamicFloatNames = new string[5];

    /// <summary>
    /// GetDynamicFloat pairs index i of dynamicFloatNames with dynamicFloat i.
    /// </summary>
    public float dynamicFloat0;
    public float dynamicFloat1;
    public float dynamicFloat2;
    public float dynamicFloat3;
    public float dynamicFloat4;

    private void Awake()
    {
        TryCacheGraphic();
        TrySyncMaterialReference();
    }

    private void OnEnable()
    {
        TryCacheGraphic();
        TrySyncMaterialReference();
    }

    private void OnValidate()
    {
        // OnValidate n'appelle pas Update, donc on réagit aux changements dans l'éditeur.
        TryCacheGraphic();
        TrySyncMaterialReference();
    }

    public void Update()
    {
        TrySyncMaterialReference();

        // Covers the case where auto-grab is off and no material is assigned, and the case where
        // the Graphic has no material.
        if (material == null) return;

        // The loop follows the length of the names array, which can be resized in the inspector.
        // Slots past index 4 receive the defaults from the getters.
        for (int i = 0; i < dynamicColorNames.Length; i++)
        {
            string propertyName = dynamicColorNames[i];
            if (string.IsNullOrEmpty(propertyName)) continue;

            Color c = GetDynamicColor(i);
            // Names that are set but absent from the shader are ignored silently instead of being
            // written.
            if (material.HasProperty(propertyName))
                material.SetColor(propertyName, c);
        }

        for (int i = 0; i < dynamicFloatNames.Length; i++)
        {
            string propertyName = dynamicFloatNames[i];
            if (string.IsNullOrEmpty(propertyName)) continue;

            float v = GetDynamicFloat(i);
            if (material.HasProperty(propertyName))
                material.SetFloat(propertyName, v);
        }
    }

    private void TryCacheGraphic()
    {
        if (_graphic == null)
            _graphic = GetComponent<Graphic>();
    }

    private void TrySyncMaterialReference()
    {
        if (!autoGrabFromGraphic) return;
        // With no Graphic on the object, the material chosen by hand is kept even while auto-grab
        // is on.
        if (_graphic == null) return;

        Material mat = _graphic.material;
        // Example: the cached material is A and someone assigns B by hand; the Graphic still
        // returns A, so B stays in use until the Graphic's material changes.
        if (mat != _cachedMat)
        {
            _cachedMat = mat;
            material = _cachedMat;
        }
    }

    private Color GetDynamicColor(int i)
    {
        switch (i)
        {
            case 0: return dynamicColor0;
            case 1: return dynamicColor1;
            case 2: return dynamicColor2;
            case 3: return dynamicColor3;
            case 4: return dynamicColor4;
            // Reached for name slots 5 and above, which then receive white.
            default: return Color.white;
        }
    }

    private float GetDynamicFloat(int i)
    {
        switch (i)
        {
            case 0: return dynamicFloat0;
            case 1: return dynamicFloat1;
            case 2: return dynamicFloat2;
            case 3: return dynamicFloat3;
            case 4: return dynamicFloat4;
            // Reached for name slots 5 and above, which then receive 0.
            default: return 0f;
        }
    }
}
