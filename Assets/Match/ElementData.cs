using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// The element assets (ElementFXSO): neutral for the ball and Game, one per team element for
/// TeamSO.elementSO. Blank art; the trail trigger names are the ball VFX's bools.
/// </summary>
public static class ElementData
{
    static ElementFXSO s_neutral, s_bolt, s_evil, s_ice, s_fire;

    public static ElementFXSO Neutral => s_neutral ??= Create("Neutral");
    public static ElementFXSO Bolt => s_bolt ??= Create("Bolt");
    public static ElementFXSO Evil => s_evil ??= Create("Evil");
    public static ElementFXSO Ice => s_ice ??= Create("Ice");
    public static ElementFXSO Fire => s_fire ??= Create("Fire");

    static ElementFXSO Create(string element)
    {
        ElementFXSO so = ScriptableObject.CreateInstance<ElementFXSO>();
        so.name = element;
        so.playerAuraVFXAsset = Resources.Load<VisualEffectAsset>("fx/aura" + element);
        so.playerAuraMaterialLayer1 = Resources.Load<Material>("fx/aura" + element + "Layer1");
        so.playerAuraMaterialLayer2 = Resources.Load<Material>("fx/aura" + element + "Layer2");
        so.playerAuraMaterialLayer3 = Resources.Load<Material>("fx/aura" + element + "Layer3");
        so.triggerBallTrailIdle = "idle" + element;
        so.triggerBallTrailShoot = "shoot" + element;
        return so;
    }
}
