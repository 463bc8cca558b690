using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.StandIn;

/// <summary>
/// The stadiums, Addressables label "stadium" (Game.LoadStadiumList, Game.LoadStadiumAddressable).
/// Each picks one of its lighting variants at random (RandomLevelSettings); the variant's
/// EnvironmentPresetApplier sets the sky, fog and ambient light; the sky layer follows the camera.
/// </summary>
static partial class GameplayPrefabs
{
    /// <summary>Stadiums in StageSelect's button order: neotokyo, stadium, trainingField.</summary>
    public static readonly string[] STADIUMS = { "Neo Tokyo", "Stadium", "Training Field" };

    [AssetRegistration]
    static void RegisterStadiums()
    {
        foreach (string stadium in STADIUMS)
        {
            string name = stadium;
            AssetRegistry.Addressable(name, () => BuildStadium(name), "stadium");
        }
    }

    static GameObject BuildStadium(string name)
    {
        GameObject go = new GameObject(name);
        Volume volume = new GameObject("Global Volume").AddComponent<Volume>();
        volume.transform.SetParent(go.transform, false);

        Transform settings = new GameObject("Level Settings").transform;
        settings.SetParent(go.transform, false);
        Inspector.Set(go.AddComponent<RandomLevelSettings>(), "settingsParent", settings);
        Variant(settings, volume, name + " Day", false, new Color(0.8f, 0.8f, 0.75f), new Color(0.75f, 0.85f, 0.95f));
        Variant(settings, volume, name + " Night", true, new Color(0.25f, 0.25f, 0.4f), new Color(0.1f, 0.1f, 0.2f));

        GameObject sky = new GameObject("Sky");
        sky.transform.SetParent(go.transform, false);
        sky.AddComponent<FollowCameraXZ>();
        return go;
    }

    // A lighting variant: the preset applied when RandomLevelSettings turns it on.
    static void Variant(Transform settings, Volume volume, string name, bool fog, Color ambient, Color fogColor)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(settings, false);
        go.SetActive(false);
        EnvironmentPresetApplier applier = go.AddComponent<EnvironmentPresetApplier>();
        VolumeProfile profile = ScriptableObject.CreateInstance<VolumeProfile>();
        profile.name = name;
        Inspector.Set(applier, "presets", new[] { new EnvironmentPresetApplier.EnvironmentPreset {
            skybox = Resources.Load<Material>("Skybox/" + name), fogEnabled = fog, fogColor = fogColor,
            ambientMode = AmbientMode.Flat, ambientLight = ambient, volumeProfile = profile } });
        Inspector.Set(applier, "targetVolume", volume);
    }
}
