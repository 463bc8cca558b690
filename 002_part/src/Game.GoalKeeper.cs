/*
 * Adds three goalkeeper tuning floats to Game, grouped under one inspector header and set per
 * scene.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class Game : MonoBehaviour
{
    // Goal Keeper behaviors
    [HeaderAttribute("Goal Keeper")]
    public float GK_DIVE_THREAT_TIME;
    public float GK_STRAFE_SPEED;
    public float GK_DIVE_DELTA_Z;
}
