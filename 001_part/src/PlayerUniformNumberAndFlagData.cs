/*
 * Writes a player's shirt number and team flag into shader properties on the materials of the
 * outfit renderers found under the tops and pants folders. Awake finds the player and caches those
 * renderers. Start applies the values once. LateUpdate applies them again only when the player's
 * index or team id changes. Each Apply splits the number into two digits plus a single-digit flag,
 * then sets them on one material slot of each eligible renderer.
 */
using UnityEngine;

public class PlayerUniformNumberAndFlagData : MonoBehaviour
{
    [Header("References")]
    public SoccerPlayer player;

    [Header("Skin folders")]
    public string topsPath = "Skinning/SGL_Tops";
    public string pantsPath = "Skinning/SGL_Pants";
    public bool onlyActiveSkins = true;

    [Header("Material")]
    public int materialIndex = 0;

    private Renderer[] outfitRenderers;
    /// <summary>
    /// The -999 sentinels differ from any real index or team, so the first LateUpdate always
    /// applies and records the current values.
    /// </summary>
    private int lastPlayerIndex = -999;
    private int lastTeamId = -999;

    private static readonly int LeftNumberID = Shader.PropertyToID("_LeftNumber");
    private static readonly int RightNumberID = Shader.PropertyToID("_RightNumber");
    private static readonly int SingleNumberID = Shader.PropertyToID("_SingleNumber");
    private static readonly int ShowFlagID = Shader.PropertyToID("_ShowFlag");
    private static readonly int FlagImageID = Shader.PropertyToID("_FlagImage");

    private void Awake()
    {
        if (player == null)
        {
            player = GetComponent<SoccerPlayer>();
        }

        CacheOutfitRenderers();
    }

    private void Start()
    {
        Apply();
    }

    private void LateUpdate()
    {
        if (player == null)
        {
            return;
        }

        // Skipping unchanged frames avoids rebuilding material properties every frame.
        if (player.m_playerIndex == lastPlayerIndex && player.m_teamId == lastTeamId)
        {
            return;
        }

        Apply();

        lastPlayerIndex = player.m_playerIndex;
        lastTeamId = player.m_teamId;
    }

    private void OnDestroy()
    {
        // The per-renderer copies that Apply made through Renderer.materials are no assets, so they
        // go with the player.
        if (outfitRenderers == null)
        {
            return;
        }

        foreach (Renderer r in outfitRenderers)
        {
            if (r != null)
            {
                foreach (Material m in r.materials)
                {
                    Destroy(m);
                }
            }
        }
    }

    [ContextMenu("Cache Outfit Renderers")]
    public void CacheOutfitRenderers()
    {
        var list = new System.Collections.Generic.List<Renderer>();

        // A folder that is not found only logs a warning and adds nothing, so the cache can hold
        // renderers from just one folder or none.
        AddRenderersFromPath(topsPath, list);
        AddRenderersFromPath(pantsPath, list);

        outfitRenderers = list.ToArray();
    }

    private void AddRenderersFromPath(string path, System.Collections.Generic.List<Renderer> list)
    {
        Transform t = transform.Find(path);

        if (t == null)
        {
            Debug.LogWarning("[Uniform] Path not found: " + path + " on " + name);
            return;
        }

        // Passing true also collects inactive renderers, so swapped-in skins are already cached
        // and are filtered later in Apply.
        list.AddRange(t.GetComponentsInChildren<Renderer>(true));
    }

    public void Apply()
    {
        if (player == null)
        {
            return;
        }

        // An empty cache, for example when both folders were missing at Awake, makes every Apply
        // search again.
        if (outfitRenderers == null || outfitRenderers.Length == 0)
        {
            CacheOutfitRenderers();
        }

        // The shown number is index plus one, clamped to 0–99: index 6 gives 7 (single digit, left
        // 0, right 7); index 22 gives 23 (left 2, right 3); index 150 gives 99.
        int number = Mathf.Clamp(player.m_playerIndex + 1, 0, 99);

        bool singleDigit = number < 10;

        int left = singleDigit ? 0 : number / 10;
        int right = singleDigit ? number : number % 10;

        Texture flagTexture = GetFlagTexture();

        foreach (Renderer r in outfitRenderers)
        {
            if (r == null)
            {
                continue;
            }

            if (onlyActiveSkins && !r.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (onlyActiveSkins && !r.enabled)
            {
                continue;
            }

            Material[] mats = r.materials;

            // Renderers with fewer material slots than materialIndex are left untouched.
            if (materialIndex < 0 || materialIndex >= mats.Length)
            {
                continue;
            }

            Material m = mats[materialIndex];

            if (m == null)
            {
                continue;
            }

            m.SetFloat(LeftNumberID, left);
            m.SetFloat(RightNumberID, right);
            m.SetFloat(SingleNumberID, singleDigit ? 1f : 0f);

            // Without a team flag texture the flag is hidden by turning _ShowFlag off; the flag
            // image itself is not changed.
            if (flagTexture != null)
            {
                m.SetFloat(ShowFlagID, 1f);
                m.SetTexture(FlagImageID, flagTexture);
            }
            else
            {
                m.SetFloat(ShowFlagID, 0f);
            }
        }
    }

    private Texture GetFlagTexture()
    {
        // A missing team or team asset yields null, which hides the flag.
        TeamSO teamSO = player?.team?.scriptableObject;

        if (teamSO == null)
        {
            return null;
        }

        return teamSO.ingameFlagTexture;
    }
}
