using UnityEngine;

/// <summary>
/// One-shot particle effects placed in the world; each effect object removes itself once its
/// particle system's duration has run.
/// </summary>
public static class SKFX
{
    public enum SHURIKEN
    {
        BALL_TOUCHES_GROUND,
        IMPACT_BALL_GK_CATCH_SPEED_LOW,
        IMPACT_BALL_GK_CATCH_SPEED_MID,
        IMPACT_BALL_GK_CATCH_SPEED_HIGH,
        IMPACT_BALL_GK_REJECT_SPEED_LOW,
        IMPACT_BALL_GK_REJECT_SPEED_MID,
        IMPACT_BALL_GK_REJECT_SPEED_HIGH,
    }

    /// <summary>
    /// Passed as the name to removeFX to remove every effect under a transform.
    /// </summary>
    public const string ALL = "---all---";

    public static GameObject addFx(SHURIKEN fx, Vector3 position, Quaternion rotation)
    {
        GameObject go = new GameObject(fx.ToString());
        go.transform.position = position;
        go.transform.rotation = rotation;
        ParticleSystem ps = go.AddComponent<ParticleSystem>();
        ps.Play();
        Object.Destroy(go, ps.main.duration);
        return go;
    }

    /// <summary>
    /// Removes the effects (children holding a particle system) of t with the given name, or all
    /// of them for "---all---".
    /// </summary>
    public static void removeFX(Transform t, string fxName)
    {
        foreach (Transform child in t)
        {
            if (child.GetComponent<ParticleSystem>() == null) continue;
            if (fxName == ALL || child.name == fxName)
                Object.Destroy(child.gameObject);
        }
    }
}
