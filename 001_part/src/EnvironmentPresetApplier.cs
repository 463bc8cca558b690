/*
 * Copies one serialized environment preset into the global RenderSettings (skybox, fog, ambient)
 * and can also swap the profile of a URP Volume. Start applies the preset chosen by index.
 * ApplyPreset accepts any preset at runtime and ends by refreshing environment lighting, so the
 * new skybox and ambient take effect.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class EnvironmentPresetApplier : MonoBehaviour
{
    [Serializable]
    public class EnvironmentPreset
    {
        public string name;

        [Header("Skybox")]
        public Material skybox;

        [Header("Fog")]
        public bool fogEnabled;
        public FogMode fogMode = FogMode.ExponentialSquared;
        public Color fogColor = Color.gray;
        public float fogDensity = 0.01f;
        public float fogStartDistance = 0f;
        public float fogEndDistance = 100f;

        [Header("Ambient")]
        public AmbientMode ambientMode = AmbientMode.Flat;
        public Color ambientLight = Color.white;

        [Header("Optional URP Volume")]
        public VolumeProfile volumeProfile;
    }

    [SerializeField] private EnvironmentPreset[] presets;
    [SerializeField] private int selectedPresetIndex = 0;
    [SerializeField] private Volume targetVolume;
    [SerializeField] private bool autoUpdateInEditor = true;

    private void Start()
    {
        ApplySelectedPreset();
    }

    public void ApplySelectedPreset()
    {
        if (presets == null || presets.Length == 0)
        {
            return;
        }

        // The clamped value is written back to the field, so later calls use the corrected index.
        // With three presets, index 5 becomes 2 and -1 becomes 0.
        selectedPresetIndex = Mathf.Clamp(selectedPresetIndex, 0, presets.Length - 1);
        ApplyPreset(presets[selectedPresetIndex]);
    }

    public void ApplyPreset(EnvironmentPreset preset)
    {
        if (preset == null)
        {
            return;
        }

        // Skybox
        RenderSettings.skybox = preset.skybox;

        // Fog
        RenderSettings.fog = preset.fogEnabled;
        // Every fog value is written even when fog is off, so the preset fully replaces the
        // previous fog settings.
        RenderSettings.fogMode = preset.fogMode;
        RenderSettings.fogColor = preset.fogColor;
        RenderSettings.fogDensity = preset.fogDensity;
        RenderSettings.fogStartDistance = preset.fogStartDistance;
        RenderSettings.fogEndDistance = preset.fogEndDistance;

        // Ambient
        RenderSettings.ambientMode = preset.ambientMode;
        RenderSettings.ambientLight = preset.ambientLight;

        // URP Volume
        if (targetVolume != null && preset.volumeProfile != null)
        {
            targetVolume.profile = preset.volumeProfile;
        }

        DynamicGI.UpdateEnvironment();
    }
}
