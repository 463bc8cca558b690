/*
 * Keeps one persistent table of normalized player positions, keyed by formation, team state, ball
 * zone and role, plus jersey numbers per formation and role. Lookups without a stored entry fall
 * back to a computed grid. GetOptimalPositionOnPitch turns the ball's world position into a zone,
 * reads the table and scales the result back to world units mirrored for the player's side. The
 * table and jersey numbers round-trip through a comma-separated text file under streaming assets.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class FormationManager : MonoBehaviour
{
    // Singleton instance
    private static FormationManager instance;

    public struct PlayerPosition
    {
        public float x, z;
        public PlayerPosition(float x, float z) { this.x = x; this.z = z; }
    }

    public enum FormationEditorMode { DisplayMode, EditMode }
    /// <summary>
    /// Values are normalized pitch coordinates, x along the length and z across the width, before
    /// any side mirroring.
    /// </summary>
    public Dictionary<(Formation, TeamState, FieldZone, PlayerRole), PlayerPosition> formationData = new Dictionary<(Formation, TeamState, FieldZone, PlayerRole), PlayerPosition>();

    public Dictionary<(Formation, PlayerRole), int> jerseyNumbers = BuildDefaultJerseyNumbers();
    public string filePath;

    public const Formation ACTIVE_FORMATION = Formation.F442;

    private static Dictionary<(Formation, PlayerRole), int> BuildDefaultJerseyNumbers()
    {
        int[] f442 = { 1,  3,  5,  4,  2, 11,  6,  8,  7,  9, 10 };
        int[] f433 = { 1,  3,  5,  4,  2,  6,  8,  9,  7, 11, 10 };
        var dict = new Dictionary<(Formation, PlayerRole), int>();
        // Both arrays hold 11 entries, one per PlayerRole, so every role of both formations gets a
        // default.
        for (int i = 0; i < f442.Length; i++)
        {
            dict[(Formation.F442, (PlayerRole)i)] = f442[i];
            dict[(Formation.F433, (PlayerRole)i)] = f433[i];
        }
        return dict;
    }

    public int GetJerseyNumber(Formation formation, PlayerRole role)
    {
        if (jerseyNumbers.TryGetValue((formation, role), out int n)) return n;
        return (int)role + 1;
    }

    public int GetJerseyNumberForPlayerIndex(int playerIndex)
        => GetJerseyNumber(ACTIVE_FORMATION, (PlayerRole)(10 - playerIndex));
    public enum Formation { F442, F433 }
    public enum TeamState { Defending, Attacking }
    public enum FieldZone { DEF5, DEF4, DEF3, DEF2, DEF1, CENTER, ATK1, ATK2, ATK3, ATK4, ATK5 }
    public enum PlayerRole { Goalkeeper , Player1 , Player2 , Player3 , Player4 , Player5 , Player6 , Player7 , Player8 , Player9 , Player10  }

    public static FormationManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Find existing instance in the scene, or create a new one if not found
                instance = FindFirstObjectByType<FormationManager>();
                // AddComponent runs Awake at once on the new active object, so filePath is set
                // before LoadFromFile reads it.
                if (instance == null)
                {
                    GameObject obj = new GameObject("FormationManager");
                    instance = obj.AddComponent<FormationManager>();
                    instance.LoadFromFile();
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject); // Destroy duplicate instances
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject); // Keep instance alive across scenes

        // filePath is set only for the surviving instance, after duplicates return early.
        filePath = Application.streamingAssetsPath + "/formation.dat";
    }
    public void Update()
    {

    }
     // Save formation data to file
    public void SaveToFile()
    {

        StreamWriter writer = new StreamWriter(filePath);
        int lineCount = 0;
        foreach (var entry in formationData)
        {
            var position = entry.Value;
            lineCount++;
            // Position lines hold the formation, state, zone and role as integers, then x and z in
            // invariant culture so the decimal point reads back on any locale.
            writer.WriteLine($"{(int)entry.Key.Item1},{(int)entry.Key.Item2},{(int)entry.Key.Item3},{(int)entry.Key.Item4},{position.x.ToString(CultureInfo.InvariantCulture)},{position.z.ToString(CultureInfo.InvariantCulture)}");
        }
        foreach (var entry in jerseyNumbers)
        {
            // Jersey lines are prefixed with N, which is how LoadFromFile tells them apart.
            writer.WriteLine($"N,{(int)entry.Key.Item1},{(int)entry.Key.Item2},{entry.Value}");
        }
        Debug.Log("number of lines written:" + lineCount);
        writer.Flush();
        writer.Close();
    }

    // Load formation data from file
    public int LoadFromFile()
    {
        Debug.Log("loading from JSON:" + filePath);
        // When the file is missing, the data in memory is kept and 0 is returned.
        if (File.Exists(filePath))
        {
            formationData = new();
            // Loaded entries override fresh defaults, so jersey numbers absent from the file keep
            // their built-in values.
            jerseyNumbers = BuildDefaultJerseyNumbers();
            // Closed at the end of this block even when a malformed line throws.
            using var fileReader = new StreamReader(filePath);
            int lineCounter = 0;
            while (!fileReader.EndOfStream)
            {
                // A line with too few fields or a non-numeric field throws here and ends the load
                // part-way.
                string[] properties = fileReader.ReadLine().Split(',');

                if (properties[0] == "N")
                {
                    var f = (Formation)int.Parse(properties[1]);
                    var r = (PlayerRole)int.Parse(properties[2]);
                    jerseyNumbers[(f, r)] = int.Parse(properties[3]);
                    continue;
                }

                var formation = (Formation)(int.Parse(properties[0]));
                var teamState = (TeamState)(int.Parse(properties[1]));
                var zone = (FieldZone)(int.Parse(properties[2]));
                var role = (PlayerRole)(int.Parse(properties[3]));

                float x = float.Parse(properties[4], CultureInfo.InvariantCulture);
                float z = float.Parse(properties[5], CultureInfo.InvariantCulture);


                SetOptimalPosition(formation, teamState, zone, role, new PlayerPosition(x, z));
                lineCounter++;
            }
            fileReader.Close();
            Debug.Log("loading of formation done");
            // The count covers position lines only, not jersey lines.
            return lineCounter;
        }
        return 0;
    }

    public PlayerPosition GetOptimalPosition(Formation formation, TeamState teamState, FieldZone ballPosition, PlayerRole playerRole)
    {
        var key = (formation, teamState, ballPosition, playerRole);

        if (formationData.ContainsKey(key))
        {
            return formationData[key];
        }
        else
        {
            // The fallback spreads roles along x and zones along z. For example, Player10 in
            // CENTER gives (-0.1, 0), and the Goalkeeper in DEF5 gives (-1, -1).
            return new PlayerPosition((-1f) + (0.09f * ((int)(playerRole))), (-1f) + (0.2f * (int)ballPosition));
        }

    }


    public Vector3 GetOptimalPositionOnPitch(Formation f, Vector3 ballWorldPos, PlayerRole playerRole, float pitchHalfLength, float pitchHalfWidth, float playerDirection, float attackDirection)
    {

        Vector3 playerWorldPos = new();



        // The team attacks when its facing matches the attack direction, and the zone is measured
        // in that attack frame.
        var teamState = (playerDirection == attackDirection) ? TeamState.Attacking : TeamState.Defending;
        var zone = getFieldZone(ballWorldPos, pitchHalfLength*2, attackDirection);
        var pb = GetOptimalPosition(f, teamState, zone, playerRole);

        // The result is mirrored by side, then scaled. For example, (0.5, 0.2) for direction -1
        // with half-sizes 420 and 200 gives (-210, 0, -40). The height stays 0.
        playerWorldPos.x = pb.x * playerDirection;
        playerWorldPos.z = pb.z * playerDirection;

        playerWorldPos.x *= pitchHalfLength;
        playerWorldPos.z *= pitchHalfWidth; 


        return playerWorldPos;

    }

    // Function to update or add position for a given key
    public void SetOptimalPosition(Formation formation, TeamState teamState, FieldZone ballPosition, PlayerRole playerRole, PlayerPosition newPosition)
    {
        var key = (formation, teamState, ballPosition, playerRole);
        formationData[key] = newPosition;
    }

   public FieldZone getFieldZone(Vector3 ballWorldPos, float pitchLength, float attackDirection){
      // Flipping x makes DEF zones always lie behind the attacking team.
      ballWorldPos.x *= attackDirection;
      int zones = 11;
      float zoneLength = pitchLength / zones;

      // The ball's x is measured in zone widths. At length 840 each zone is about 76.4, so x = 200
      // with attack direction -1 gives -2.62, which is DEF3.
      float fieldBallPOs = ballWorldPos.x / zoneLength;

      FieldZone zone = FieldZone.CENTER;
      if (fieldBallPOs < -4.5f)   zone = FieldZone.DEF5; 
      else if (fieldBallPOs < -3.5f)  zone = FieldZone.DEF4; 
      else if (fieldBallPOs < -2.5f)  zone = FieldZone.DEF3; 
      else if (fieldBallPOs < -1.5f)  zone = FieldZone.DEF2; 
      else if (fieldBallPOs < -0.5f)  zone = FieldZone.DEF1; 
      else if (fieldBallPOs < 0.5f)   zone = FieldZone.CENTER; 
      else if (fieldBallPOs < 1.5f)   zone = FieldZone.ATK1; 
      else if (fieldBallPOs < 2.5f)   zone = FieldZone.ATK2; 
      else if (fieldBallPOs < 3.5f)   zone = FieldZone.ATK3; 
      else if (fieldBallPOs < 4.5f)   zone = FieldZone.ATK4; 
      else zone = FieldZone.ATK5;
      return zone;


   }





}
