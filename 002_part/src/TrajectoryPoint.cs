/*
 * Defines the value types BallPhysics passes around: a timed sample of the ball's path and the
 * result of one collision test.
 */
using UnityEngine;

/**
 * Class representing points in time in the ball's trajectory
 */
public struct TrajectoryPoint
{
    public Vector3 position;
    public Vector3 velocity;
    public float elapsedTime;
    /// <summary>
    /// Null for ordinary steps; set only on points recorded at a contact.
    /// </summary>
    public GameObject collidedObject;

    public TrajectoryPoint(float elapsedTime, Vector3 position, Vector3 velocity, GameObject collidedObject = null)
    {
        this.elapsedTime = elapsedTime;
        this.position = position;
        this.velocity = velocity;
        this.collidedObject = collidedObject;
    }
}

public struct CollisionResult
{
    public bool happened;
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 normal;
    public float time;
    public float COR;
    public GameObject collidingObject;

    public CollisionResult(bool happened = false)
    {
        this.happened = happened;
        // The constructor leaves position at negative infinity and the normal pointing up until a
        // collision test fills them.
        this.position = Vector3.negativeInfinity;
        this.velocity = Vector3.zero;
        this.normal = Vector3.up;
        this.time = 0;
        // Restitution defaults to 0.8, the same value every collision test sets.
        this.COR = 0.8f;
        this.collidingObject = null;
    }
}
