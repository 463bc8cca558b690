/*
 * Turns an object toward a direction that each Tick steers using a supplied input function, kept
 * within ±maxRotY degrees of a base direction around the world up axis. Tick does nothing until
 * init has set the base, limit, speed and input function and switched the selector on.
 * CaptureState/RestoreState and SaveCurrentVec/LoadCurrentVec let callers snapshot and reapply the
 * settings and the current direction separately.
 */
using UnityEngine;

public class DirectionSelector : MonoBehaviour
{
    private Vector3 dirBase;
    private Vector3 currentVec;
    private float maxRotY;
    private float rotationSpeed;
    private bool isActive;

    private const float ROTATION_SPEED = 1.0f;

    public delegate Vector3 InputDelegate();
    private InputDelegate inputDelegate;

    public void Tick()
    {
        if (!isActive) return;

        Vector3 delegateUpdate = inputDelegate();
        if (delegateUpdate != Vector3.zero)
        {
            // Each tick turns at most rotationSpeed/60 radians toward the input, so speed 1 gives
            // about 0.95 degrees per tick. The 0 max magnitude delta keeps currentVec's length.
            currentVec = Vector3.RotateTowards(currentVec, delegateUpdate, rotationSpeed * (1f / 60f), 0f);

            // limit Y to current range relative to base
            float angleFromBaseY = Vector3.SignedAngle(dirBase, currentVec, Vector3.up);

            // Clamping snaps to dirBase rotated by the limit. With maxRotY 30 and a signed angle
            // of -34, currentVec becomes dirBase turned -30 degrees about up.
            if (angleFromBaseY < -maxRotY)
            {
                currentVec = Quaternion.Euler(0, -maxRotY, 0) * dirBase;
            }

            if (angleFromBaseY > maxRotY)
            {
                currentVec = Quaternion.Euler(0, +maxRotY, 0) * dirBase;
            }
        }
        this.transform.LookAt(this.transform.position + currentVec);
    }

    public Vector3 SaveCurrentVec()
    {
        return this.currentVec;
    }

    public void LoadCurrentVec(Vector3 v)
    {
        this.currentVec = v;
    }

    public void CaptureState(out Vector3 outDirBase, out float outMaxRotY,
        out bool outActive, out float outRotationSpeed)
    {
        outDirBase       = dirBase;
        outMaxRotY       = maxRotY;
        outActive        = isActive;
        outRotationSpeed = rotationSpeed;
    }

    public void RestoreState(Vector3 inDirBase, float inMaxRotY, bool inActive,
        float inRotationSpeed, InputDelegate inDelegate)
    {
        dirBase       = inDirBase;
        maxRotY       = inMaxRotY;
        isActive      = inActive;
        rotationSpeed = inRotationSpeed;
        // A null delegate keeps the current inputDelegate.
        if (inDelegate != null)
            inputDelegate = inDelegate;
    }

    public void init(Vector3 dirBase, float maxRotY, InputDelegate d, float rotationSpeed = ROTATION_SPEED)
    {
        this.dirBase = dirBase;
        this.maxRotY = maxRotY;
        this.rotationSpeed = rotationSpeed;
        this.currentVec = dirBase;

        isActive = true;
        inputDelegate = d;
    }

    public void hide()
    {
        this.transform.position = new Vector3(1000f, 0, 0);
    }

    public Vector3 getDirection()
    {
        return this.currentVec;
    }

    /// <summary>
    /// Returns the allPlayers index of the SoccerPlayer whose getPlayerMoveInput is
    /// currently bound to this selector's inputDelegate, or -1 if none / no delegate.
    /// </summary>
    public int GetDelegatePlayerIndex()
    {
        if (inputDelegate == null) return -1;
        foreach (SoccerPlayer sp in Team.allPlayers)
        {
            // Delegate equality matches the same method on the same SoccerPlayer instance.
            if (inputDelegate == (InputDelegate)sp.getPlayerMoveInput)
                return Team.allPlayers.IndexOf(sp);
        }
        return -1;
    }
}
