/*
 * Holds one inspector-set speed ratio serialized onto the Game component.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class Game : MonoBehaviour
{
    public float CONTREPIED_SPEED_RATIO;
}
