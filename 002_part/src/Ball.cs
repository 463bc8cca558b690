/*
 * Holds the ball's visual-effect state and the kinematic values that other code writes and reads.
 * Trail effects are switched by named booleans on a VisualEffect found on the child "ShaderBall".
 * initFXState switches between the idle and shoot trails, onElementChange swaps the trail to a new
 * element, and onGroundTouch returns everything to the neutral idle trail. Init must run first: it
 * removes any Rigidbody, creates a hidden ground cross and sets the neutral element. CaptureState
 * and ApplyState copy all of this into and out of a BallState, storing enums as ints, elements by
 * asset name and the team as 0, 1 or 2.
 */
using UnityEngine;

/** Class representing the physics properties of the ball
*/
public class Ball : MonoBehaviour
{
    public UnityEngine.VFX.VisualEffectAsset vfxAssetIdle;
    public UnityEngine.VFX.VisualEffectAsset vfxAssetShoot;
    public ElementFXSO neutralElement;
    /// <summary>
    /// In this file it is only copied into and out of snapshots.
    /// </summary>
    internal bool m_wasAirborne;
    /// <summary>
    /// onGround adds 0.065 to this, so the ball counts as grounded at or below y = 0.2.
    /// </summary>
    internal const float GROUND_Y = 0.135f;

    /// <summary>
    /// Defaults to Idle, the first enum value, so a first initFXState(Idle) call returns early and
    /// lights nothing.
    /// </summary>
    private FXState fxstate;

    public GroundCross m_groundCross;
    public Game m_game;


    public Vector3 m_torque;
    public Vector3 m_airControl;
    public float GROUND_FRICTION;
    /// <summary>
    /// Set from m_game.BALL_SPIN_DURATION by applyNewVelocity when the spin angle is non-zero, and
    /// zeroed by stopMovement.
    /// </summary>
    public float spinDurationLeft = 0f;

    /// <summary>
    /// Snapshots store this as an int, so reordering its members changes how stored states are
    /// restored.
    /// </summary>
    public enum FXState
    {
        Idle, Shoot
    }

    //FX to spawn depending on element
    public ElementFXSO previousElementState;
    public ElementFXSO elementState;
    public Team elementTeam; // team of the player that last imbued this element (null for neutral)

    public enum PowerLevel
    {
        /// <summary>
        /// Also stored as an int in snapshots, so the member order must stay fixed.
        /// </summary>
        NORMAL, SHOOT, SHOOT_FURY, SHOOT_SUPER
    }
    internal float m_spinAngle;
    public PowerLevel powerLevel;

    internal Vector3 m_velocity;
    public const float GROUND_IMPACT_MINIMUM_Y_VELOCITY = 2f; //prevent impact sound FX when the ball is just sliding of the ground

    internal Vector3 m_position;
    public Vector3 m_previousPosition = Vector3.zero;

    internal Shadow m_shadow;

    /// <summary>
    /// Instantly stop all flaming vfx, without a graph vfx
    /// </summary>
    public void instantKillAllFx()
    {
        // The `is` pattern checks for a real null, while `!= null` uses Unity's check for
        // destroyed objects. Reinit runs after the booleans are cleared, which restarts the graph,
        // so live particles go at once instead of fading.
        if (transform.Find("ShaderBall").GetComponent<UnityEngine.VFX.VisualEffect>() is UnityEngine.VFX.VisualEffect ve && ve != null)
        {
            fadeOutAllFX();

            ve.Reinit();
        }
        
    }

    public void fadeOutAllFX()
    {
        if (transform.Find("ShaderBall").GetComponent<UnityEngine.VFX.VisualEffect>() is UnityEngine.VFX.VisualEffect ve && ve != null)
        {
            // Only these four fixed property names are cleared here, unlike resetOldTrail, which
            // takes its names from element assets.
            ve.SetBool("idleFire", false);
            ve.SetBool("shootFire", false);

            ve.SetBool("idleIce", false);
            ve.SetBool("shootIce", false);
        }
    }

    public void triggerTrailShoot()
    {
        resetOldTrail(); //let them end gracefully.
        UnityEngine.VFX.VisualEffect ve = transform.Find("ShaderBall").GetComponent<UnityEngine.VFX.VisualEffect>();
        // Only non-neutral elements are logged; the team shows as "none" when elementTeam is null.
        if (this.elementState != this.neutralElement)
            Debug.Log("[BallFX] shoot trail '" + this.elementState.name + "' lit (team=" + (this.elementTeam?.teamID.ToString() ?? "none") + ")");
        ve.SetBool(this.elementState.triggerBallTrailShoot, true);
        ve.Play();
        // Recorded after the trail is lit, so it always names the element whose trail is currently
        // on.
        this.previousElementState = this.elementState;
    }

    public void triggerTrailIdle()
    {
        resetOldTrail(); //let them end gracefully.
        UnityEngine.VFX.VisualEffect ve = transform.Find("ShaderBall").GetComponent<UnityEngine.VFX.VisualEffect>();
        ve.SetBool(elementState.triggerBallTrailIdle, true);
        ve.Play();
        previousElementState = elementState;
    }

    /// <summary>
    /// Let the previous trail gracefully end.
    /// </summary>
    public void resetOldTrail()
    {
        UnityEngine.VFX.VisualEffect ve = transform.Find("ShaderBall").GetComponent<UnityEngine.VFX.VisualEffect>();
        // Clears the neutral element and every playable team's element. An element not in these
        // lists keeps its booleans.
        resetTrailBools(ve, neutralElement);
        if (SKMain.Instance != null && SKMain.Instance.playableTeams != null)
        {
            foreach (TeamSO t in SKMain.Instance.playableTeams)
            {
                if (t != null && t.elementSO != null)
                    resetTrailBools(ve, t.elementSO);
            }
        }
        ve.Play();
    }

    private static void resetTrailBools(UnityEngine.VFX.VisualEffect ve, ElementFXSO el)
    {
        // The shoot property name is not checked on its own; only an empty idle name skips the
        // element.
        if (el == null || string.IsNullOrEmpty(el.triggerBallTrailIdle)) return;
        ve.SetBool(el.triggerBallTrailIdle, false);
        ve.SetBool(el.triggerBallTrailShoot, false);
    }

    public void onGroundTouch(bool showGroundImpact = false)
    {
        // y is zeroed so the impact effect spawns on the pitch plane, under the ball.
        Vector3 vfxPos = transform.position; vfxPos.y = 0;
        if (showGroundImpact)
            SKFX.addFx(SKFX.SHURIKEN.BALL_TOUCHES_GROUND, vfxPos, Quaternion.Euler(-90, 0, 0));

        // Trace with fxstate Shoot and a fire element: initFXState lights the fire idle trail,
        // then onElementChange switches to neutral and lights the neutral idle trail, and its
        // reset clears the fire booleans. If fxstate is already Idle, only the element change
        // acts.
        initFXState(FXState.Idle);

        //go back to neutral state
        onElementChange(neutralElement, null);
    }

    /// <summary>
    /// Init the state of the ball. If the state is the same, do nothing.
    /// </summary>
    /// <param name="newState"></param>
    public void initFXState(FXState newState)
    {
        // Repeating the current state never relights a trail. An element change while in Shoot
        // lights the idle trail through onElementChange, but fxstate stays Shoot.
        if (newState == fxstate)
        {
            return;
        }

        switch (newState)
        {
            case FXState.Idle:
                triggerTrailIdle();
                break;

            case FXState.Shoot:
                triggerTrailShoot();
                break;

            default:
                break;
        }

        // Assigned after the trail call, so the early return above compares against the state that
        // was last lit.
        fxstate = newState;
    }

    //spawn impact fx
    public void onPlayerImpact(Vector3 impactPosition, SoccerPlayer p)
    {
        // The impact prefab comes from the current element and is spawned with the ball's rotation
        // and no parent.
        GameObject impactFx = elementState.prefabImpact;
        if (impactFx != null)
            GameObject.Instantiate(impactFx, impactPosition, transform.rotation);

        initFXState(FXState.Idle);
    }

    public void onBallShot()
    {
        initFXState(FXState.Shoot);
    }

    public FXState GetFXState()
    {
        return fxstate;
    }

    public Vector3 getVelocity()
    {
        return m_velocity;
    }

    public void Tick()
    {
        // Does nothing while m_shadow is null.
        if (m_shadow != null)
            m_shadow.Tick();
    }

    public void Init()
    {
        // With the Rigidbody gone, the engine's physics no longer moves the ball; position comes
        // from setNewPosition and ApplyState. Destroy takes effect at the end of the frame.
        var rb0 = GetComponent<Rigidbody>();
        if (rb0 != null) Destroy(rb0);

        // The cross is created at the origin and hidden until other code activates it.
        GroundCross groundCrossPrefab = Assets.Get<GroundCross>("Ground Cross");
        m_groundCross = Instantiate(groundCrossPrefab, Vector3.zero, Quaternion.identity);
        m_groundCross.gameObject.SetActive(false);

        fxstate = FXState.Idle;

        elementState = neutralElement;
        // Both element fields start equal, so the first trail change has a consistent previous
        // element.
        previousElementState = this.elementState;
    }

    public void onElementChange(ElementFXSO newElement, Team elementTeam = null)
    {
        // The team is overwritten on every call, even when the element stays the same.
        this.elementTeam = elementTeam;
        // A different element relights the idle trail; the same element changes only the team.
        if (newElement != elementState)
        {
            elementState = newElement;

            //on revient à l'état initial si besoin
            triggerTrailIdle();
        }
    }

    public bool onGround()
    {
        return transform.position.y <= GROUND_Y + 0.065f;
    }

    public Vector2 getNormalizedPosition()
    {
        // Maps pitch coordinates to the range -1..1 on each axis when the ball is inside the
        // pitch; x = PITCH_SIZE.x / 2 gives 1. World z is divided by PITCH_SIZE.y.
        return new Vector2(transform.position.x / (Game.PITCH_SIZE.x / 2f), transform.position.z / (Game.PITCH_SIZE.y / 2f));
    }

    public void updateSpin()
    {
    }

    public void stopMovement()
    {
        m_previousPosition = transform.position;
        spinDurationLeft = 0f;
        SKFX.removeFX(transform, "---all---");
    }

    public void applyNewVelocity(Vector3 newVelocity, PowerLevel level = PowerLevel.NORMAL, float spinAngle = 0f)
    {
        m_velocity = newVelocity;
        m_spinAngle = spinAngle;
        // A zero angle leaves spinDurationLeft as it was.
        if (spinAngle != 0f)
        {
            spinDurationLeft = m_game.BALL_SPIN_DURATION;
        }

        SKFX.removeFX(transform, "---all---");
        this.powerLevel = level;
    }

    /// <summary>
    /// Set position of ball without it interfering physics calculation. Should not be ran everyframe.
    /// </summary>
    /// <param name="newBallPosition"></param>
    internal void setNewPosition(Vector3 newBallPosition)
    {
        // Writes both the stored position and the transform, so the two agree right after the
        // call.
        m_position = newBallPosition;
        transform.position = newBallPosition;
    }

    // ---- Multiverse rollback ----
    public BallState CaptureState()
    {
        // A null element is stored as "". The team is stored as 1 for T1, 2 for any other team,
        // and 0 for none.
        return new BallState
        {
            position = m_position, velocity = m_velocity, rotation = transform.rotation,
            previousPosition = m_previousPosition, wasAirborne = m_wasAirborne,
            spinDurationLeft = spinDurationLeft, spinAngle = m_spinAngle,
            powerLevel = (int)powerLevel, fxState = (int)fxstate,
            elementStateName = elementState != null ? elementState.name : "",
            previousElementStateName = previousElementState != null ? previousElementState.name : "",
            elementTeamId = elementTeam == null ? 0 : (elementTeam.teamID == Team.ID.T1 ? 1 : 2)
        };
    }

    public void ApplyState(BallState s, Game game)
    {
        // Fields are assigned directly and no trail booleans are set, so restoring fxstate does
        // not go through initFXState.
        m_position = s.position; m_velocity = s.velocity;
        transform.position = s.position; transform.rotation = s.rotation;
        m_previousPosition = s.previousPosition; m_wasAirborne = s.wasAirborne;
        spinDurationLeft = s.spinDurationLeft; m_spinAngle = s.spinAngle;
        powerLevel = (PowerLevel)s.powerLevel; fxstate = (FXState)s.fxState;
        // 1 maps to game.team1, 2 to game.team2, and any other value to null.
        elementTeam = s.elementTeamId == 1 ? game.team1 : (s.elementTeamId == 2 ? game.team2 : null);
        // Elements are looked up by the names CaptureState saved.
        elementState = game.ResolveElement(s.elementStateName);
        previousElementState = game.ResolveElement(s.previousElementStateName);
    }
}
