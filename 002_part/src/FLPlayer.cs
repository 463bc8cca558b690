using UnityEngine;

/// <summary>
/// Watches its own transform each frame and reports any movement to the editor, which records it
/// only in edit mode.
/// </summary>
public class FLPlayer : MonoBehaviour
{

    private Vector3 previousPos; // Variable to store the previous position


    public float direction;
    public bool isGoalKeeper;

    public int roleIndex;

    public FormationEditor lab;
    // Start is called before the first frame update
    void Start()
    {
        previousPos = transform.position; // Set the initial previous position on Start

    }
     void Update() {

            if (previousPos != transform.position)
        {
            lab.playerPositionChanged(this);
        }
        // Updated every frame, so one move is reported once rather than on every later frame.
        previousPos = transform.position;
    }

}
