/*
 * Asset for one element's visuals: an aura VFX asset, three aura material layers, two trail
 * trigger names, an impact prefab and body references, created from the Assets menu.
 */
using UnityEngine;
using UnityEngine.VFX;

[CreateAssetMenu]
public class ElementFXSO : ScriptableObject
{

    public VisualEffectAsset playerAuraVFXAsset;

    public Material playerAuraMaterialLayer1;
    public Material playerAuraMaterialLayer2;
    public Material playerAuraMaterialLayer3;

    public string triggerBallTrailIdle;
    public string triggerBallTrailShoot;

    public GameObject prefabImpact;
    public GameObject elementBodyGameobject;
    public Transform elementBodyTransform;
}
