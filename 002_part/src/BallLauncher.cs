using UnityEngine;

/**
- show path given initial velocity
- depending on the target, calculate a velocity to apply so that the ball hits it
*/

public class BallLauncher : MonoBehaviour
{
    public Rigidbody ball; //the ball object
    /// <summary>
    /// gravity must be negative and h positive, or the square roots in CalculateLaunchData give
    /// NaN.
    /// </summary>
    public float h = 25, gravity = -18; //max height of the ball trajectory, and gravity to apply to the ball when launched
    public Transform target; //the location the ball should land on

    
    public Vector3 m_debugBall;
    public Vector3 m_debugTarget;
    public bool debugPath; //show trajectory

    private void Start()
    {
        ball.useGravity = false;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            Launch();
        }
        if(debugPath)
            DrawPath();
    }

    //calculate vel and launch it
    public void Launch()
    {
        // Start and target are frozen at launch so DrawPath keeps showing the launched arc.
        m_debugBall = ball.transform.position;
        m_debugTarget = target.transform.position;
        ball.useGravity = true;
        // The engine pulls the ball with the gravity the launch velocity is computed for.
        Physics.gravity = Vector3.up * gravity;
        ball.linearVelocity = CalculateLaunchData().initialVelocity;
    }

    private struct LaunchData
    {
        public readonly Vector3 initialVelocity;
        public readonly float timeToTarget;

        public LaunchData(Vector3 initialVelocity, float timeToTarget)
        {
            this.initialVelocity = initialVelocity;
            this.timeToTarget = timeToTarget;
        }
    }

    //for this game, => gravity is negative on Y and target.pos < ball.pos
    //do the maths according to constant acceleration formula
    private LaunchData CalculateLaunchData()
    {
        float displacementY = m_debugTarget.y - m_debugBall.y;
        Vector3 displacementXZ = new Vector3(m_debugTarget.x - m_debugBall.x, 0, m_debugTarget.z - m_debugBall.z);
        // Rise time to apex height h plus fall time from h to the target height; example: h=25,
        // gravity=-18, target 1 below start gives about 1.67 + 1.70 = 3.37 s.
        float time = Mathf.Sqrt(-2 * h / gravity) + Mathf.Sqrt(2 * (displacementY - h) / gravity);
        // Vertical launch speed needed to climb exactly h; with the defaults sqrt(900) = 30.
        Vector3 velocityY = Vector3.up * Mathf.Sqrt(-2 * gravity * h);
        // Horizontal speed is constant, so distance over total flight time.
        Vector3 velocityXZ = displacementXZ / time;

        // With negative gravity the sign factor is +1, so the vertical part points up.
        return new LaunchData(velocityXZ + velocityY * -Mathf.Sign(gravity), time);
    }

    //this function uses laws of kinematics to display a trajectory
    void DrawPath()
    {
        LaunchData launchData = CalculateLaunchData();
        Vector3 previousDrawPoint = m_debugBall;

        // The arc is drawn as 30 straight segments evenly spaced in time.
        int resolution = 30;
        for (int i = 1; i <= resolution; i++)
        {
            float simulationTime = i / (float)resolution * launchData.timeToTarget;
            // Constant-acceleration position p = v·t + g·t²/2.
            Vector3 displacement = launchData.initialVelocity * simulationTime + Vector3.up * gravity * simulationTime * simulationTime / 2f;
            Vector3 drawPoint = m_debugBall + displacement;
            Debug.DrawLine(previousDrawPoint, drawPoint, Color.green);
            previousDrawPoint = drawPoint;
        }
    }

}
