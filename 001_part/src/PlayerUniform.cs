/*
 * Writes a jersey number and a flag texture into shader properties on the outfit materials found
 * under the tops and pants paths. Values come from manual calls (the instance setters or their
 * static team/index lookups). By default they come from the formation manager's number for the
 * player index and from the team's flag texture. A stored number below zero means automatic mode,
 * and in that mode LateUpdate reapplies whenever the player's index or team changes. Every path
 * ends in Apply, which edits per-renderer material instances.
 */
using UnityEngine;

/// <summary>
/// Gestion du numéro de maillot en runtime + affichage dynamique sur le material du maillot.
/// - SetNumber(int)        : applique le numéro sur le uniform
/// - SetFlag(Texture)      : applique une texture de flag
/// - SetNumberAndFlag(...) : applique les deux
/// Le shader doit utiliser _LeftNumber, _RightNumber, _SingleNumber, _ShowFlag et _FlagImage.
/// </summary>
public class PlayerUniform : MonoBehaviour
{
    [Header("Skin folders")]
    public string topsPath = "Skinning/SGL_Tops";
    public string pantsPath = "Skinning/SGL_Pants";
    public bool onlyActiveSkins = true;

    [Header("References")]
    public SoccerPlayer player;

    [Header("Material")]
    public int materialIndex = 0;

    /// <summary>
    /// Filled by CacheOutfitRenderers in Awake, and again by Apply if empty. It includes inactive
    /// renderers, which Apply may then skip.
    /// </summary>
    private Renderer[] outfitRenderers;

    /// <summary>
    /// Set by ApplyFromPlayerData after each automatic apply. LateUpdate compares them with the
    /// player's current index and team to detect a change.
    /// </summary>
    private int lastPlayerIndex = -999;
    private int lastTeamId = -999;

    /// <summary>
    /// -1 means no manual number. SetNumber and SetNumberAndFlag store values clamped to 0 to 99,
    /// which keeps manual mode on.
    /// </summary>
    private int currentNumber = -1;
    private Texture currentFlagTexture = null;

    private static readonly int LeftNumberID = Shader.PropertyToID("_LeftNumber");
    private static readonly int RightNumberID = Shader.PropertyToID("_RightNumber");
    private static readonly int SingleNumberID = Shader.PropertyToID("_SingleNumber");
    private static readonly int ShowFlagID = Shader.PropertyToID("_ShowFlag");
    private static readonly int FlagImageID = Shader.PropertyToID("_FlagImage");

    void Awake()
    {
        if (player == null)
            player = GetComponent<SoccerPlayer>();

        CacheOutfitRenderers();
    }

    void Start()
    {
        ApplyFromPlayerData();
    }

    void OnDestroy()
    {
        // The per-renderer copies that Apply made through renderer.materials are no assets, so
        // they go with the player.
        if (outfitRenderers == null)
            return;

        foreach (Renderer renderer in outfitRenderers)
            if (renderer != null)
                foreach (Material mat in renderer.materials)
                    Destroy(mat);
    }

    void LateUpdate()
    {
        if (player == null)
            return;

        // A manual number stops automatic updates until ClearManualNumber resets it.
        if (currentNumber >= 0)
            return;

        if (player.m_playerIndex == lastPlayerIndex && player.m_teamId == lastTeamId)
            return;

        ApplyFromPlayerData();
    }

    public static bool SetNumber(int teamId, int playerIndex, int number)
    {
        // Each static setter scans every SoccerPlayer in the scene and acts on the first one whose
        // team and index match. If none matches, it logs and returns false. It also returns false
        // when the matching player has no PlayerUniform.
        SoccerPlayer[] players = Object.FindObjectsByType<SoccerPlayer>(
            FindObjectsSortMode.None
        );

        for (int i = 0; i < players.Length; i++)
        {
            SoccerPlayer p = players[i];

            if (p.m_teamId == teamId && p.m_playerIndex == playerIndex)
            {
                PlayerUniform uniform = p.GetComponent<PlayerUniform>();

                if (uniform == null)
                {
                    Debug.LogWarning("[PlayerUniform] Aucun PlayerUniform sur " + p.name, p);
                    return false;
                }

                uniform.SetNumber(number);
                return true;
            }
        }

        Debug.LogWarning(
            "[PlayerUniform] Joueur introuvable team=" +
            teamId +
            " index=" +
            playerIndex
        );

        return false;
    }

    /// <summary>
    /// Permet de définir une texture de flag spécifique.
    /// Si flagTexture est null, le flag sera masqué (ShowFlag = 0).
    /// </summary>
    public static bool SetFlag(int teamId, int playerIndex, Texture flagTexture)
    {
        SoccerPlayer[] players = Object.FindObjectsByType<SoccerPlayer>(
            FindObjectsSortMode.None
        );

        for (int i = 0; i < players.Length; i++)
        {
            SoccerPlayer p = players[i];

            if (p.m_teamId == teamId && p.m_playerIndex == playerIndex)
            {
                PlayerUniform uniform = p.GetComponent<PlayerUniform>();

                if (uniform == null)
                {
                    Debug.LogWarning("[PlayerUniform] Aucun PlayerUniform sur " + p.name, p);
                    return false;
                }

                uniform.SetFlag(flagTexture);
                return true;
            }
        }

        Debug.LogWarning(
            "[PlayerUniform] Joueur introuvable team=" +
            teamId +
            " index=" +
            playerIndex
        );

        return false;
    }

    /// <summary>
    /// Permet de définir le numéro ET la texture du flag en même temps.
    /// </summary>
    public static bool SetNumberAndFlag(int teamId, int playerIndex, int number, Texture flagTexture)
    {
        SoccerPlayer[] players = Object.FindObjectsByType<SoccerPlayer>(
            FindObjectsSortMode.None
        );

        for (int i = 0; i < players.Length; i++)
        {
            SoccerPlayer p = players[i];

            if (p.m_teamId == teamId && p.m_playerIndex == playerIndex)
            {
                PlayerUniform uniform = p.GetComponent<PlayerUniform>();

                if (uniform == null)
                {
                    Debug.LogWarning("[PlayerUniform] Aucun PlayerUniform sur " + p.name, p);
                    return false;
                }

                uniform.SetNumberAndFlag(number, flagTexture);
                return true;
            }
        }

        Debug.LogWarning(
            "[PlayerUniform] Joueur introuvable team=" +
            teamId +
            " index=" +
            playerIndex
        );

        return false;
    }

    public void SetNumber(int number)
    {
        // For example, 150 becomes 99. The flag stays whatever is current, either the manual one
        // or the team's.
        currentNumber = Mathf.Clamp(number, 0, 99);
        Apply(currentNumber, GetCurrentFlagTexture());
    }

    /// <summary>
    /// Permet de définir une texture de flag spécifique.
    /// Si flagTexture est null, le flag sera masqué.
    /// </summary>
    public void SetFlag(Texture flagTexture)
    {
        currentFlagTexture = flagTexture;
        Apply(GetCurrentNumber(), currentFlagTexture);
    }

    /// <summary>
    /// Permet de définir le numéro ET le flag en même temps.
    /// </summary>
    public void SetNumberAndFlag(int number, Texture flagTexture)
    {
        currentNumber = Mathf.Clamp(number, 0, 99);
        currentFlagTexture = flagTexture;
        Apply(currentNumber, currentFlagTexture);
    }

    /// <summary>
    /// Repasse sur la logique automatique basée sur player.m_playerIndex.
    /// </summary>
    public void ClearManualNumber()
    {
        currentNumber = -1;
        ApplyFromPlayerData();
    }

    /// <summary>
    /// Utilise la texture par défaut du joueur/équipe.
    /// </summary>
    public void ClearManualFlag()
    {
        // With the manual texture cleared, GetCurrentFlagTexture falls back to the team's flag. If
        // that is missing too, no texture is passed and the flag is hidden.
        currentFlagTexture = null;
        ApplyFromPlayerData();
    }

    /// <summary>
    /// Reapplies the current values, for example after turning on a renderer that onlyActiveSkins
    /// had skipped.
    /// </summary>
    public void Refresh()
    {
        Apply(GetCurrentNumber(), GetCurrentFlagTexture());
    }

    /// <summary>
    /// The ContextMenu attribute makes this callable from the component's inspector menu, to
    /// rebuild the list after the hierarchy changes.
    /// </summary>
    [ContextMenu("Cache Outfit Renderers")]
    public void CacheOutfitRenderers()
    {
        System.Collections.Generic.List<Renderer> list = new System.Collections.Generic.List<Renderer>();

        AddRenderersFromPath(topsPath, list);
        AddRenderersFromPath(pantsPath, list);

        outfitRenderers = list.ToArray();
    }

    void AddRenderersFromPath(string path, System.Collections.Generic.List<Renderer> list)
    {
        Transform folder = transform.Find(path);

        if (folder == null)
        {
            Debug.LogWarning("[PlayerUniform] Path not found: " + path + " on " + name);
            return;
        }

        // Adds every renderer under the folder, inactive ones included. A missing folder only logs
        // a warning, so the list can end up empty.
        list.AddRange(folder.GetComponentsInChildren<Renderer>(true));
    }

    private void ApplyFromPlayerData()
    {
        Apply(GetCurrentNumber(), GetCurrentFlagTexture());

        if (player != null)
        {
            lastPlayerIndex = player.m_playerIndex;
            lastTeamId = player.m_teamId;
        }
    }

    public void Apply(int number, Texture flagTexture)
    {
        if (outfitRenderers == null || outfitRenderers.Length == 0)
            CacheOutfitRenderers();

        number = Mathf.Clamp(number, 0, 99);

        // For example, 7 gives left 0, right 7 and single 1, while 23 gives left 2, right 3 and
        // single 0.
        bool isSingle = number < 10;

        int leftValue = isSingle ? 0 : number / 10;
        int rightValue = isSingle ? number : number % 10;

        for (int r = 0; r < outfitRenderers.Length; r++)
        {
            Renderer renderer = outfitRenderers[r];

            if (renderer == null)
                continue;

            // With onlyActiveSkins on, hidden or disabled renderers keep their old values until
            // Apply runs again.
            if (onlyActiveSkins && (!renderer.gameObject.activeInHierarchy || !renderer.enabled))
                continue;

            // Reading renderer.materials gives this renderer its own material instances, so the
            // changes reach neither the shared asset nor other players.
            Material[] mats = renderer.materials;

            if (materialIndex < 0 || materialIndex >= mats.Length)
                continue;

            Material mat = mats[materialIndex];

            // A material without _LeftNumber is skipped entirely, including the flag.
            if (mat == null || !mat.HasProperty(LeftNumberID))
                continue;

            mat.SetFloat(LeftNumberID, leftValue);
            mat.SetFloat(RightNumberID, rightValue);
            mat.SetFloat(SingleNumberID, isSingle ? 1f : 0f);

            // Gestion du flag
            if (flagTexture != null && mat.HasProperty(FlagImageID))
            {
                mat.SetFloat(ShowFlagID, 1f);
                mat.SetTexture(FlagImageID, flagTexture);
            }
            else if (mat.HasProperty(ShowFlagID))
            {
                mat.SetFloat(ShowFlagID, 0f);
            }
        }
    }

    private int GetCurrentNumber()
    {
        // Order of precedence: the manual number first, then 0 when there is no player, then the
        // formation manager's number for the player index.
        if (currentNumber >= 0)
            return currentNumber;

        if (player == null)
            return 0;

        return FormationManager.Instance.GetJerseyNumberForPlayerIndex(player.m_playerIndex);
    }

    private Texture GetCurrentFlagTexture()
    {
        if (currentFlagTexture != null)
            return currentFlagTexture;

        return GetFlagTextureFromTeam();
    }

    private Texture GetFlagTextureFromTeam()
    {
        // The null-conditional chain yields null when the player, its team or the team's asset is
        // null, and the flag is then hidden.
        TeamSO teamSO = player?.team?.scriptableObject;

        if (teamSO == null)
            return null;

        return teamSO.ingameFlagTexture;
    }
}
