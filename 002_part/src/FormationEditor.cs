/*
 * Runs a formation editing scene on top of the shared FormationManager. In display mode it moves
 * every player each frame to the stored position for the ball's current zone. In edit mode it pins
 * the ball to the selected zone and records where a dragged player is left. Players report
 * movement through playerPositionChanged, and Start must wire each player's side, role and back
 * reference first.
 */
using System.Collections.Generic;
using UnityEngine;
using static FormationManager;

public class FormationEditor : MonoBehaviour
{
    public FormationManager.FormationEditorMode mode;
    public FormationManager.FieldZone ballPos;
    public FormationManager.Formation blueFormation;
    public FormationManager.Formation redFormation;
    public float PITCH_HALF_WIDTH = 200f;
    public float PITCH_HALF_LENGTH = 420f;
    public FLPlayer[] blues;
    public FLPlayer[] reds;
    public GameObject ball;

    public FLPlayer ballOwner;

    private FormationManager formationManager;

    public List<FLPlayer> allPlayers = new List<FLPlayer>();


/// <summary>
/// The position is divided by the pitch half-sizes to get roughly -1..1, then multiplied by
/// direction so red data lands in the unmirrored frame that GetOptimalPositionOnPitch mirrors back.
/// For example, a red player at x = -210 gives -0.5, then 0.5.
/// </summary>
public void SetOptimalPosition(FLPlayer player) {
        var formation = player.direction > 0f ? blueFormation : redFormation;

        var teamstate =  (FormationManager.TeamState) (player.direction>0f ? 1 : 0);

        var ballPB = new PlayerPosition( player.transform.position.x / PITCH_HALF_LENGTH,  player.transform.position.z / PITCH_HALF_WIDTH);

        var role = (PlayerRole) player.roleIndex;
        ballPB.x *= player.direction;
        ballPB.z *= player.direction;

        formationManager.SetOptimalPosition(formation, teamstate, ballPos, role, ballPB);
    }
    void Start()
    {

        formationManager = FormationManager.Instance;

        formationManager.LoadFromFile();


        // Role index follows array order, so element 0 of each team gets the Goalkeeper role.
        int roleIdx = 0;
        foreach (var p in blues) {
            p.direction = 1f;
            allPlayers.Add(p);
            p.roleIndex = roleIdx;
            roleIdx++;
            p.lab = this;
        }

        roleIdx = 0;
        foreach (var p in reds) {
            p.direction = -1f;
            allPlayers.Add(p);
            p.roleIndex = roleIdx;
            roleIdx++;
            p.lab = this;
        }

        blues[0].isGoalKeeper = true;
        reds[0].isGoalKeeper = true;
    }
    void Update()
    {
        if (mode ==FormationManager.FormationEditorMode.DisplayMode){
        // Writing these positions makes each FLPlayer report a change, which playerPositionChanged
        // ignores outside edit mode.
        foreach (var p in allPlayers) {
            var dirAttack = -1f;
            p.transform.position = formationManager.GetOptimalPositionOnPitch(
                p.direction>0f? blueFormation: redFormation, 
                ball.transform.position,
                (FormationManager.PlayerRole) p.roleIndex,
                 PITCH_HALF_LENGTH,
                 PITCH_HALF_WIDTH,
                 p.direction,
                 dirAttack);

        }
        }

        if (mode == FormationManager.FormationEditorMode.EditMode) {
            //set the ball in the right place


            float  slicew = 2f / System.Enum.GetNames(typeof(FormationManager.FieldZone)).Length;
            float  slicewd2 = slicew /2;
            // Centres the ball in its zone's slice of -1..1. With 11 zones, CENTER (5) gives -1 +
            // 5·0.18 + 0.09 = 0 and DEF5 gives -0.91, or about -382 at half length 420.
            ball.transform.position = new Vector3((-1f + (int) ballPos * slicew + slicewd2)  * PITCH_HALF_LENGTH, 1f, 0);

        }




    }

    public void playerPositionChanged(FLPlayer player) {

        // The whole table is rewritten on disk for every frame a player moves.
        if (mode == FormationManager.FormationEditorMode.EditMode){
            SetOptimalPosition(player);


            Debug.Log("Saving new pos for: " + player);
            formationManager.SaveToFile();
        }


    }


}
