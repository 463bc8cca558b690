/*
 * Asset that holds one team's display data: names, sprites and textures for several screens, a
 * captain index, an element effect asset, palette materials and an outfit colour.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "DradaVex/TeamSO")]
public class TeamSO : ScriptableObject
{
    [Space(20)]
    [Header("Main Data")]
    public string teamName;
    public string aceName;
    public Sprite flag;
    
    public Sprite heroPortrait;
    
    public Sprite heroCharSelect;
    
    public Sprite heroHUD;
    
    public Sprite heroSD;
    
    public Texture2D ingameFlagTexture;
    [Space(20)]
    [Header("Radar")]
    [Range(0, 10)]
    public int captainIndex;
    public ElementFXSO elementSO;
    
    public Material[] palettes;
    [Space(20)]
    [Header("Outfit")]
    public Color outfitColor = Color.white;
    public enum PALETTE
    {
        Home,
        Away,
    }
}
