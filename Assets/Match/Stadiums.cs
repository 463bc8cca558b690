using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// The stadiums, Addressables label "stadium" (Game.LoadStadiumList, Game.LoadStadiumAddressable).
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
            AssetRegistry.Addressable(name, () => new GameObject(name), "stadium");
        }
    }
}
