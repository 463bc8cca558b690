using UnityEngine;

// Partial class holding dead-ball position settings.
public partial class Game : MonoBehaviour
{
    // --- Game Positions ---
    public Vector3 GOALKICK_DELTA;
    public Vector3 CORNERKICK_DELTA;
}
