/*
 * Inspector-set distance and speed thresholds for Game.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class Game : MonoBehaviour
{
    /// <summary>
    /// Tick drops a grounded super shot to normal power once ball speed falls below this.
    /// </summary>
    public float CATCH_UNTIL;
    public float WOBBLE_UNTIL;
    // --- Magic numbers ---
    public float MINIMUM_DISTANCE;
    public float MINIMUM_DISTANCE_GRAB;
    public float SHOOT_MAX_BALL_DISTANCE;
    public float SPEED_CROSSHAIR_SHIFT;
}
