/*
 * Precomputes a ball flight as a list of timed points and replays it. ComputeTrajectory advances
 * the ball with explicit Euler steps and tests each step's segment against obstacles collected in
 * Start from the children of a scene object. On the earliest hit it records a point at the contact
 * and reflects the velocity about the hit normal, scaled by the restitution. checkCollision sends
 * each test to a sphere, capsule or box routine that solves for the first contact inside the
 * segment. updateState advances a fixed 1/60 s timer and, in Trajectory state, moves the transform
 * to the interpolated position. getPosition, getVelocityAt and getNextCollidingObject read the
 * same list, and Start must run before ComputeTrajectory because it creates the obstacle list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallPhysics : MonoBehaviour
{
    [SerializeField]
    private float ballRadius = 0.15f;
    [SerializeField]
    private float kickPower = 1f;

    /// set of colors
    public Color[] colors =
    {
        Color.red, Color.blue, Color.green, Color.yellow, Color.cyan,
        Color.magenta, Color.white, Color.black, Color.gray, Color.grey,
        Color.clear, new Color(1f, 0.5f, 0f),
        new Color(0.5f, 1f, 0f), new Color(0f, 0.5f, 1f),
        new Color(1f, 0f, 0.5f), new Color(0.5f, 0f, 1f),
        new Color(1f, 1f, 0.5f), new Color(0.5f, 1f, 1f),
        new Color(1f, 0.5f, 1f), new Color(0.75f, 0.25f, 0.5f)
    };

    /// <summary>
    /// Inside BallPhysics this nested enum hides any outer type also called BallState. Trajectory
    /// lets updateState drive the transform; Fixed leaves the transform alone.
    /// </summary>
    public enum BallState
    {
        Trajectory,
        Fixed
    }

    [SerializeField]
    public Vector3 kickDirection;
    
    public Vector3 initialPos;
    public BallState state;
    public GameObject ball;
    private Vector3 initialVelocity;
    /// <summary>
    /// Replaced on every ComputeTrajectory call. The time stored in each point never decreases from
    /// one point to the next.
    /// </summary>
    private List<TrajectoryPoint> trajectory;
    public const int MAX_STEPS = 1000;
    private List<GameObject> gameObjects;
    private List<GameObject> collidedObjects;
    /// <summary>
    /// Seconds along the trajectory. updateState advances it, and getPosition samples the path at
    /// it plus an optional delay.
    /// </summary>
    public float timer;
    private Vector3 position;
    private Vector3 velocity;
    // this method returs the actual position of the ball at moment t (e notation in the report)
    public Vector3 getPosition(float delay = 0f)
    {
        return this.computeInterpolatedPosition(this.timer + delay);
    }
    public CollisionResult checkCollision_SphereSphere(CollisionQuery cq)
    {
               
        SphereCollider sphereCollider = cq.collidingObject.GetComponent<SphereCollider>();
        if (sphereCollider == null) {
            return new CollisionResult(false);       
        }

        // The scale is taken from localScale.x only.
        float sphereRadius = sphereCollider.radius * cq.collidingObject.transform.localScale.x;
        float combinedRadius = cq.radius + sphereRadius;
        float timeInterval = cq.time2 - cq.time1;
        if (timeInterval <= 0) {
            return new CollisionResult(false);
        }
        // Obstacles are treated as static, so this is simply the ball's velocity over the segment
        // in units per second.
        Vector3 relativeVelocity = (cq.pos2 - cq.pos1) / timeInterval;
        Vector3 sphereCenter = cq.collidingObject.transform.position;

        Vector3 relativePosition = cq.pos1 - sphereCenter;

        // Solve quadratic equation for collision time
        float a = Vector3.Dot(relativeVelocity, relativeVelocity);
        float b = 2 * Vector3.Dot(relativeVelocity, relativePosition);
        float c = Vector3.Dot(relativePosition, relativePosition) - combinedRadius * combinedRadius;

        float discriminant = b * b - 4 * a * c;
        if (discriminant < 0) {
            return new CollisionResult(false);
        } 

        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        // The smaller root is the first touch. If the ball already overlaps at the segment start,
        // c is negative, this root is negative, and the test below rejects it.
        float t = (-b - sqrtDiscriminant) / (2 * a);

        if (t < 0 || t > timeInterval) {
            return new CollisionResult(false); // Collision happens outside the interval
        }

        float collisionTime = cq.time1 + t;
        Vector3 collisionPosition = cq.pos1 + relativeVelocity * t;
        // The normal points from the obstacle centre to the ball centre; ComputeTrajectory
        // reflects the velocity about it.
        Vector3 normal = (collisionPosition - sphereCenter).normalized;

        return new CollisionResult(true)
        {
            time = collisionTime,
            position = collisionPosition,
            velocity = relativeVelocity,
            normal = normal,
            COR = 0.8f,
            collidingObject = cq.collidingObject
        };
    }

    public CollisionResult checkCollision_SphereCapsule(CollisionQuery cq)
    {
        CapsuleCollider capsuleCollider = cq.collidingObject.GetComponent<CapsuleCollider>();
        if (capsuleCollider == null)
        {
            return new CollisionResult(false);
        }

        Transform transform = cq.collidingObject.transform;
        Vector3 scale = transform.lossyScale;

        // Extract transform parameters
        float capsuleRadius = capsuleCollider.radius * Mathf.Max(scale.x, scale.z);
        // This is the length of the axis between the two hemisphere centres, clamped at 0.
        // Example: height 2, radius 0.5 and unit scale give 1, so the ends lie 0.5 above and below
        // the centre.
        float capsuleHeight = Mathf.Max(0, capsuleCollider.height - 2 * capsuleCollider.radius) * scale.y;
        // The centre offset is local, so it turns and scales with the transform.
        Vector3 worldCenter = transform.TransformPoint(capsuleCollider.center);

        // The axis is taken as the transform's up vector.
        Vector3 capsuleUp = transform.up * (capsuleHeight / 2);
        Vector3 capsulePointTop = worldCenter + capsuleUp;
        Vector3 capsulePointBottom = worldCenter - capsuleUp;

        float timeInterval = cq.time2 - cq.time1;
        if (timeInterval <= 0)
        {
            return new CollisionResult(false);
        }

        // Relative velocity
        Vector3 relativeVelocity = (cq.pos2 - cq.pos1) / timeInterval;

        // Find the closest point on the capsule axis to the trajectory
        Vector3 closestPoint = ClosestPointOnSegment(capsulePointTop, capsulePointBottom, cq.pos1);

        // Solve for collision
        float combinedRadius = cq.radius + capsuleRadius;
        Vector3 relativePosition = cq.pos1 - closestPoint;

        float a = Vector3.Dot(relativeVelocity, relativeVelocity);
        float b = 2 * Vector3.Dot(relativeVelocity, relativePosition);
        float c = Vector3.Dot(relativePosition, relativePosition) - combinedRadius * combinedRadius;
        float discriminant = b * b - 4 * a * c;

        if (discriminant < 0)
        {
            return new CollisionResult(false);
        } 

        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        // As in the sphere test, the smaller root is the first contact, measured in seconds from
        // time1.
        float t = (-b - sqrtDiscriminant) / (2 * a);
        if (t < 0 || t > timeInterval)
        {
            return new CollisionResult(false); // Collision happens outside the interval
        } 

        float collisionTime = cq.time1 + t;
        Vector3 collisionPosition = cq.pos1 + relativeVelocity * t;
        Vector3 normal = (collisionPosition - closestPoint).normalized;

        return new CollisionResult(true)
        {
            time = collisionTime,
            position = collisionPosition,
            velocity = relativeVelocity,
            normal = normal,
            COR = 0.8f,
            collidingObject = cq.collidingObject
        };
    }

    /// <summary>
    /// Projects P onto AB and clamps the parameter to 0..1. Example: A = (0,1,0), B = (0,-1,0), P =
    /// (2,3,0) gives -4 / 4 = -1, which clamps to 0 and returns A.
    /// </summary>
    private Vector3 ClosestPointOnSegment(Vector3 A, Vector3 B, Vector3 P)
    {
        var segment = B - A;
        var t = Vector3.Dot(P - A, segment) / Vector3.Dot(segment, segment);
        return A + Mathf.Clamp01(t) * segment;
    }

    public CollisionResult checkCollision_SphereBox(CollisionQuery cq)
    {
        BoxCollider box = cq.collidingObject.GetComponent<BoxCollider>();
        if (box == null)
        {
            return new CollisionResult(false);
        }

        // Obtain box dimensions
        Transform boxTransform = box.transform;
        Vector3 boxCenter = box.center;
        Vector3 boxSize = box.size * 0.5f; // Half extents

        // Compute rectangle vertices in world space
        Vector3[] rectVertices = new Vector3[4];
        // Only the rectangle through the box centre spanning local X and Y is built; the box's Z
        // extent plays no part, so the box is tested as a thin plate.
        rectVertices[0] = boxTransform.TransformPoint(boxCenter + new Vector3(-boxSize.x, -boxSize.y, 0)); // Bottom-left
        rectVertices[1] = boxTransform.TransformPoint(boxCenter + new Vector3(-boxSize.x, boxSize.y, 0)); // Top-left
        rectVertices[2] = boxTransform.TransformPoint(boxCenter + new Vector3(boxSize.x, boxSize.y, 0)); // Top-right
        rectVertices[3] = boxTransform.TransformPoint(boxCenter + new Vector3(boxSize.x, -boxSize.y, 0)); // Bottom-right

        // Compute plane normal
        Vector3 v1 = rectVertices[1] - rectVertices[0];
        Vector3 v2 = rectVertices[2] - rectVertices[0];
        Vector3 normal = Vector3.Cross(v1, v2).normalized;

        // Plane equation: normal.x * x + normal.y * y + normal.z * z + d = 0
        float d = -Vector3.Dot(normal, rectVertices[0]);

        // Check if trajectory intersects the plane
        float t1 = Vector3.Dot(normal, cq.pos1) + d;
        // t1 and t2 are the signed distances from the plate's plane to the segment ends.
        float t2 = Vector3.Dot(normal, cq.pos2) + d;

        // Early rejection: Both points on the same side
        if ((t1 > cq.radius && t2 > cq.radius) || (t1 < -cq.radius && t2 < -cq.radius))
        {
            return new CollisionResult(false);
        }

        // Find collision time where sphere intersects the plane, on the side the ball comes from
        float contactDistance = t1 >= 0 ? cq.radius : -cq.radius;
        float collisionAlpha = (contactDistance - t1) / (t2 - t1);
        // Alpha outside 0..1 means the contact distance is not reached within this step.
        if (collisionAlpha < 0 || collisionAlpha > 1)
        {
            return new CollisionResult(false);
        }

        Vector3 collisionPoint = Vector3.Lerp(cq.pos1, cq.pos2, collisionAlpha);

        // Check if collision point is within rectangle bounds
        bool insideRectangle = PointInRectangle(collisionPoint, rectVertices[0], rectVertices[1], rectVertices[2], rectVertices[3]);
        if (!insideRectangle)
        {
            return new CollisionResult(false);
        }

        Vector3 velocity = (cq.pos2 - cq.pos1) / (cq.time2 - cq.time1);
        
        // Return collision result
        return new CollisionResult(true)
        {
            time = cq.time1 + (collisionAlpha * (cq.time2 - cq.time1)),
            position = collisionPoint,
            velocity = velocity,
            normal = normal,
            COR = 0.8f,
            collidingObject = cq.collidingObject
        };
    }

    private bool PointInRectangle(Vector3 point, Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        // The point is inside when all four edge cross products point the same way along the
        // normal. Points on an edge count as inside, and p1..p4 must run around the rectangle in
        // order.
        Vector3 normal = Vector3.Cross(p2 - p1, p3 - p1).normalized;
        float d1 = Vector3.Dot(Vector3.Cross(p2 - p1, point - p1), normal);
        float d2 = Vector3.Dot(Vector3.Cross(p3 - p2, point - p2), normal);
        float d3 = Vector3.Dot(Vector3.Cross(p4 - p3, point - p3), normal);
        float d4 = Vector3.Dot(Vector3.Cross(p1 - p4, point - p4), normal);
        return (d1 >= 0 && d2 >= 0 && d3 >= 0 && d4 >= 0) || (d1 <= 0 && d2 <= 0 && d3 <= 0 && d4 <= 0);
    }

    private void setupObstacles(string parentName = "Obstacles")
    {
        // If no such object exists, the list stays empty and trajectories have no collisions.
        var parent = GameObject.Find(parentName);
        if (parent == null) {
            return;
        }

        // Only direct children become obstacles.
        foreach (Transform child in parent.transform) {
            gameObjects.Add(child.gameObject);
        }
    }

    private void Start()
        {
            ball = this.gameObject;
            this.initialPos = transform.position;

            this.gameObjects = new List<GameObject>();
            this.setupObstacles();
    
            // Overrides the serialized radius with the scaled SphereCollider radius, so the ball
            // object needs a SphereCollider.
            ballRadius = ball.GetComponent<SphereCollider>().radius * ball.transform.localScale.x;
        }

        /// <summary>
        /// Scans from the first point whose time is at or after the given time and returns the
        /// first object hit from there on, or null if there is none.
        /// </summary>
        public GameObject getNextCollidingObject(float time)
        {
            bool toBeParsed = false;
            for (int i = 0; i < trajectory.Count; i++)
            {
                if (time <= trajectory[i].elapsedTime)
                {
                    toBeParsed = true;
                }

                if (toBeParsed && trajectory[i].collidedObject != null)
                {
                    return trajectory[i].collidedObject;
                }
            }

            return null;
        }

        public Vector3 computeInterpolatedPosition(float elapsedTime)
        {
            if (trajectory == null) return Vector3.zero;

            // Returns the segment containing elapsedTime; times before the first point fall into
            // the first segment and are extrapolated by Lerp's clamp to p1, and times after the
            // last point stay at the last point.
            for (var i = 0; i < trajectory.Count - 1; i++)
            {
                var p1 = trajectory[i];
                var p2 = trajectory[i + 1];

                if (elapsedTime <= p2.elapsedTime)
                {
                    if (elapsedTime == p2.elapsedTime)
                    {
                        return p2.position;
                    }
                    else if (elapsedTime == p1.elapsedTime)
                    {
                        return p1.position;
                    }

                    // Interpola linearmente la posizione
                    var t = (elapsedTime - p1.elapsedTime) /
                            (p2.elapsedTime - p1.elapsedTime);
                    return Vector3.Lerp(p1.position, p2.position, t);
                }
            }

            return trajectory.Count > 0 ? trajectory[trajectory.Count - 1].position : Vector3.zero;
        }

        /// <summary>
        /// Returns the velocity of the first point whose time is at or after elapsedTime, scanning
        /// up to the second-to-last point. Later times give zero.
        /// </summary>
        public Vector3 getVelocityAt(float elapsedTime)
        {
            if (trajectory == null) return Vector3.zero;

            for (var i = 0; i < trajectory.Count - 1; i++)
            {
                var p1 = trajectory[i];
                var p2 = trajectory[i + 1];

                if (elapsedTime <= p1.elapsedTime)
                {
                    return p1.velocity;
                }
            }

            return Vector3.zero;
        }

        private void Update()
        {
        }

        private void hack()
        {
            var pos = new Vector3(40f, 0.5f, 0f);
            trajectory = ComputeTrajectory(
                pos,
                this.kickDirection * this.kickPower,
                MAX_STEPS,
                0.02f
            );

            if (Input.GetKey(KeyCode.Return))
            {
                timer = 0;
            }
        }

        public void updateState()
        {
            // The timer advances by a fixed 1/60 s per call, not by the real frame time.
            this.timer += 1f / 60f;
            if (state == BallState.Trajectory)
            {
                var pos = this.computeInterpolatedPosition(this.timer);
                ball.transform.position = pos;
            }
        }

        public CollisionResult checkCollision(CollisionQuery cq)
        {
            var default_res = new CollisionResult(false);
            // A query type with no case here returns a no-hit result.
            switch (cq.type)
            {
                case CollisionType.Sphere_Sphere:
                    return checkCollision_SphereSphere(cq);
                case CollisionType.Sphere_Capsule:
                    return checkCollision_SphereCapsule(cq);
                case CollisionType.Sphere_Box:
                    return checkCollision_SphereBox(cq);
            }

            return default_res;
        }

        public List<TrajectoryPoint> ComputeTrajectory(
        Vector3 startPos,
        Vector3 initialVelocity,
        int steps = MAX_STEPS,
        float timeStep = 0.02f
    )
        {
            // Each call resets the stored list, the hit list and the integration position and
            // velocity.
            this.trajectory = new List<TrajectoryPoint>();
            this.collidedObjects = new List<GameObject>();
            this.position = startPos;
            this.velocity = initialVelocity;

            // Gravity is read once, so changes made during the computation are not seen.
            var gravity = Physics.gravity;

            var currentTime = 0f;
            GameObject lastCollidedObject = null;
            // The loop runs the steps asked for; at 0.02 s per step, MAX_STEPS covers about 20 s
            // of flight.
            for (var step = 0; step < steps; step++)
            {
                if (step == 0)
                {
                    // Step 0 only records the start, so N steps produce N points and N - 1 moves.
                    // A step that ends in a hit covers less than timeStep, so the total time can
                    // fall short of N times the step.
                    this.trajectory.Add(new TrajectoryPoint(currentTime, this.position, this.velocity, null));
                    continue;
                }

                // tentative new position
                var nextPosition = this.position + this.velocity * timeStep;
                var nextTime = currentTime + timeStep;


                // happened stays false, so if nothing is hit the check below takes the
                // no-collision branch.
                var earliestCollision = new CollisionResult
                {
                    time = Mathf.Infinity,
                };

                // One query is reused; only the obstacle and the collision type change per
                // obstacle.
                var earliestCollisionQuery = new CollisionQuery()
                {
                    radius = this.ballRadius,
                    pos1 = this.position,
                    pos2 = nextPosition,
                    time1 = currentTime,
                    time2 = nextTime,
                };

                // we look for the earliest collision
                foreach (var go in this.gameObjects)
                {
                    // we dont want to test the same collision two times in a row
                    if (go == lastCollidedObject) {
                        lastCollidedObject = null;
                        continue;
                    }

                    earliestCollisionQuery.collidingObject = go;
                    
                    // Colliders are checked in the order sphere, capsule, box, so an object with
                    // several is tested as the first one found.
                    if (go.GetComponent<SphereCollider>() != null)
                    {
                        earliestCollisionQuery.type = CollisionType.Sphere_Sphere;
                    } else if (go.GetComponent<CapsuleCollider>() != null) {
                        earliestCollisionQuery.type = CollisionType.Sphere_Capsule;
                    } else if (go.GetComponent<BoxCollider>() != null) {
                        earliestCollisionQuery.type = CollisionType.Sphere_Box;
                    }
                    
                    var colRes = checkCollision(earliestCollisionQuery);

                    // Only a strictly earlier hit replaces the current one; on equal times the
                    // obstacle earlier in the list wins.
                    if (colRes.happened && colRes.time < earliestCollision.time)
                    {
                        earliestCollision = colRes;
                    }
                }

                if (!earliestCollision.happened) // no collisions
                {
                    // we store the new position/velocity
                    this.trajectory.Add(new TrajectoryPoint(nextTime, nextPosition, this.velocity, null));
                    currentTime = nextTime;
                    this.position = nextPosition;
                    this.velocity += gravity * timeStep;
                    lastCollidedObject = null;
                    
                }
                else // a collision happened
                {
                    // The contact point records the velocity from before the bounce.
                    this.trajectory.Add(
                        new TrajectoryPoint(
                            earliestCollision.time,
                            earliestCollision.position,
                            this.velocity,
                            earliestCollision.collidingObject
                        )
                    );
                    currentTime = earliestCollision.time;
                    this.position = earliestCollision.position;
                    // Example: velocity (3,-4,0) against normal up reflects to (3,4,0), and COR
                    // 0.8 gives (2.4,3.2,0). No gravity is added on a step that ends in a bounce.
                    this.velocity = Vector3.Reflect(this.velocity, earliestCollision.normal) * earliestCollision.COR;
                    this.collidedObjects.Add(earliestCollision.collidingObject);
                    lastCollidedObject = earliestCollision.collidingObject;
                }


            }

            return this.trajectory;
        }

        public void KickBall(Vector3 initialVelocity)
        {
            initialVelocity = new Vector3(0, 10, 0); // Example kick velocity
            trajectory = ComputeTrajectory(
                new Vector3(0, 2, 0),
                initialVelocity,
                MAX_STEPS,
                0.02f
            );
        }
}
