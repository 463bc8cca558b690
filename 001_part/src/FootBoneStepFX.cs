/*
 * Fires a footstep VFX event when a foot bone comes down to groundY while the object moves
 * horizontally faster than minSpeed. A foot is armed once it rises above liftThreshold and
 * disarmed after firing, so each step gives one event. A foot that starts on the ground fires only
 * after its first lift.
 */
using UnityEngine;
using UnityEngine.VFX;

public class FootBoneStepFX : MonoBehaviour
{
    public Transform leftFoot;
    public Transform rightFoot;
    
    public VisualEffect vfx;

    public float touchThreshold = 0.05f;
    public float liftThreshold = 0.15f;
    public float minSpeed = 1f;
    public float groundY = 0f;

    bool leftArmed;
    bool rightArmed;

    Vector3 lastPos;

    void Start()
    {
        lastPos = transform.position;
    }

    void Update()
    {
        Vector3 delta = transform.position - lastPos;
        delta.y = 0;

        // Only horizontal movement counts, and the floor on deltaTime prevents division by zero.
        // For example, moving 0.02 in 0.016 s gives 1.25, which is above the default minSpeed of
        // 1.
        float speed = delta.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);

        lastPos = transform.position;

        CheckFoot(leftFoot, ref leftArmed, speed);
        CheckFoot(rightFoot, ref rightArmed, speed);
    }

    void CheckFoot(Transform foot, ref bool armed, float speed)
    {
        float relativeY = foot.position.y - groundY;

        if (relativeY > liftThreshold)
        {
            armed = true;
        }

        if (armed &&
            relativeY <= touchThreshold &&
            speed > minSpeed)
        {
            vfx.SetVector3(
                "FootPosition",
                new Vector3(
                    foot.position.x,
                    groundY,
                    foot.position.z
                )
            );

            vfx.SendEvent("Footstep");

            armed = false;
        }
    }
}
