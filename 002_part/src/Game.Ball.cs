using System;
using UnityEngine;

// Partial class holding ball tuning values.
public partial class Game : MonoBehaviour
{
    public float REBOUND_REDUCE;
    public float CROSS90_THRESOLD;
    [Range(0, 5)]
    public float BALL_SPIN_DURATION;
    [Range(-90, 90)]
    public float BALL_SPIN_ROTATION;
}
