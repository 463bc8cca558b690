/*
 * A plain data holder that describes one player action: animation names, aiming, sounds, impact
 * parameters, target choice, power, effects and element flags. It has no logic. The snapshot
 * fields are plain slots with no defaults.
 */
using UnityEngine;

public class SoccerAction
{
    public string anim = "";
    public string animMirrored = "";

    // Rotation / aim
    public bool rotateTowardsTarget = false;
    public float speedRotationToTarget = 8f;
    public bool lookAtGoal = false;
    public bool lookAtBall = false;
    public bool applyFlipZ = false;

    // SFX
    public SFX soundStart;
    public SFX soundImpact = SFX.Shoot;
    public SFX soundWhif;

    // Impact
    public HumanBodyBones impactBone;
    public float impactMaxDistance;
    public Vector3 impactBaseVel;
    /// <summary>
    /// Defaults to zero, so only impactBaseVel counts unless it is set.
    /// </summary>
    public Vector3 impactExtraVel = Vector3.zero;
    public bool invincibleToTackle = false;
    public bool invincibleToPunch = false;

    // Target types
    public enum Target { GOAL, TEAMATE, JOY_DIRECTION }
    /// <summary>
    /// Aims at the goal unless changed.
    /// </summary>
    public Target target = Target.GOAL;
    public bool applyCorridorToReceiver = false;
    public SoccerPlayer.PlayerState transitTo;

    // Misc
    public float spinAngle = 0f;
    public bool releaseBall = false;
    public float randomYRotation = 0f;
    public bool ignoreCrosshair = false;

    // Snapshot state
    public Quaternion savedRotation;
    public Vector3 savedJoyDirection;
    public SoccerPlayer savedTargetPlayer;

    /// <summary>
    /// Actions shoot at SHOOT power by default.
    /// </summary>
    public Ball.PowerLevel powerLevel = Ball.PowerLevel.SHOOT;
    public bool airGlide = false;
    public float airGlideSpeed = 4f;
    public bool slowmotionUntilImpact = false;
    /// <summary>
    /// LastBone is the default for this field.
    /// </summary>
    public HumanBodyBones fxBoneName = HumanBodyBones.LastBone;
    public SKFX.SHURIKEN fxBone;
    public int powerBonus = 0;
    public bool imbueElement = false;
    public bool isGroundedShot = false;
}
