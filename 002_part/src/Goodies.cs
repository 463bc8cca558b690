/*
 * Static helpers that dress the player last passed to setPlayer, which must be called before the
 * others. add loads a prefab from Resources by joining an item name and a colour suffix, then
 * parents the copy under the player's arm or head. setJersey builds a sprite path and passes it to
 * the player's applyMaterial. clearGoodies destroys the head and arm children whose names do not
 * begin with "Bip001".
 */
using UnityEngine;

/** Goodies are items such as headgear or armbands
*/

public class Goodies : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// These arrays are indexed by enum ordinal, so their order must match the enums. BANDANA with
    /// RED loads "bandana_rouge", and Color.NONE maps to "", giving "bandana".
    /// </summary>
    private static string[] GOODIES_NAMES = {"bandana", "brassard", "casquette", "casquetteenvers", "cheveux_dbz", "cheveux_courts_piques",  "cheveux_longs", "cheveux_mi_longs", "cheveux_casquette" };
    private static string[] GOODIES_COLORS = {"_blanc", "_bleu", "_brun", "_jaune", "_noir", "_rouge", "_vert", "" };
    /// <summary>
    /// setJersey("x", HOME, GOAL) builds "Sprites/maillots/x_home_goal".
    /// </summary>
    private static string[] SKINS = {"_1", "_2", "_3", "_4", "_goal" };
    private static string[] JERSEYS_TYPES = {"_home", "_away", "" };
    public enum Type {BANDANA, BRASSARD, CASQUETTE, CASQUETTE_ENVERS, CHEVEUX_DBZ, CHEVEUX_COURTS, CHEVEUX_LONGS, CHEVEUX_MI_LONG, CHEVEUX_CASQUETTE};
    /// <summary>
    /// Inside Goodies this enum hides UnityEngine.Color.
    /// </summary>
    public enum Color {WHITE, BLUE, BROWN, YELLOW, BLACK, RED, GREEN, NONE};
    public enum JerseyType {HOME, AWAY, NONE};
    public enum SkinType {SKIN_1, SKIN_2, SKIN_3, SKIN_4, GOAL}

    private static SoccerPlayer currentPlayer;

    public static void setPlayer(SoccerPlayer p) {
        currentPlayer = p;
    }

    public static void add(Type goodiesType, Color goodiesColor)
    {
        GameObject goodies = (GameObject)Resources.Load("Prefabs/goodies/" + GOODIES_NAMES[(int)goodiesType] + GOODIES_COLORS[(int)goodiesColor]);
        // Armbands go on the arm; every other type goes on the head.
        Transform t = (goodiesType == Type.BRASSARD ? currentPlayer.getArm() : currentPlayer.getHead());
        Instantiate(goodies, t);
    }

    public static void setJersey(string teamName, JerseyType jerseyType, SkinType skinType)
    {
        string png = "Sprites/maillots/" + teamName + JERSEYS_TYPES[(int)jerseyType] + SKINS[(int)skinType];
        currentPlayer.applyMaterial(png);
    }

    public static void clearGoodies()
    {
        foreach (Transform child in currentPlayer.getHead())
        {
            // Only the first six characters of each name are compared.
            if (child.gameObject.name.Substring(0, 6) != "Bip001")
                Destroy(child.gameObject);
        }

        foreach (Transform child in currentPlayer.getArm())
        {
            if (child.gameObject.name.Substring(0, 6) != "Bip001")
                Destroy(child.gameObject);
        }
    }
}
