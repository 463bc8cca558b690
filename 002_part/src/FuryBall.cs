/*
 * Moves a ball in one of two modes. In trajectory mode, BallPhysics plays a precomputed path and
 * supplies position and velocity. In forced mode, setPosition pins the ball to a point and
 * velocity reads as zero. kickBall computes a new path and returns to trajectory mode. Init fills
 * physics from the sibling BallPhysics.
 */
using UnityEngine;

public class FuryBall : MonoBehaviour
{
    public BallPhysics physics;
    public ElementFXSO neutralElement;
    /// <summary>
    /// Starts in trajectory mode, so GetPosition uses physics until setPosition is called.
    /// </summary>
    bool trajectoryMode = true;
    Vector3 lastForcedPosition = Vector3.zero;

    public void killAllFX()
    {

    }

    public void Tick()
    {
        if (trajectoryMode)
            GetComponent<BallPhysics>().updateState();
        else
            this.transform.position = lastForcedPosition;
    }

    public void kickBall(Vector3 newVelocity)
    {
        Vector3 initialPos = GetPosition();
        // Example: a kick from y = 0.2 computes its path from y = 0.5. Starts already at or above
        // 0.5 are left unchanged.
        float floor = 0.5f;
        if (initialPos.y < floor)
            initialPos.y = floor;

        physics.ComputeTrajectory(initialPos, newVelocity, BallPhysics.MAX_STEPS, 0.02f);
        // The timer is zeroed after the new path is computed, so position and velocity are read
        // from the start of the new path.
        physics.timer = 0f;
        trajectoryMode = true;
    }
    public void setPosition(Vector3 newBallPosition)
    {
        trajectoryMode = false;

        // Tick writes this value back every frame, which holds the ball in place against other
        // movement.
        lastForcedPosition = newBallPosition;
        this.transform.position = newBallPosition;
    }

    public void Init()
    {
        physics = this.GetComponent<BallPhysics>();
    }

    /// <summary>
    /// delay is forwarded to physics only in trajectory mode. In forced mode it is ignored.
    /// </summary>
    public Vector3 GetPosition(float delay = 0f)
    {
        if (trajectoryMode)
        {
            return physics.getPosition(delay);
        }
        else
            return lastForcedPosition;
    }
    public Vector3 getVelocity()
    {
        if (trajectoryMode)
            return physics.getVelocityAt(physics.timer);
        else
            return Vector3.zero;
    }

    public void instantKillAllFx()
    {

    }

    public void onElementChange(ElementFXSO elementSO, Team team)
    {

    }
    public void onBallShot()
    {
    }
}
