using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.VFX;

/// <summary>
/// Lab scenes a developer starts on their own (stubs/Player --scene NAME): "testVfx" (keys 1-0 play
/// the element effects on the ball's shader effect), "VFXCurveBufferSlider" (the ring of points
/// fed to an effect), "SmartLight" (a light orbiting its target) and "BallLauncher" (Space launches
/// a ball onto the target).
/// </summary>
static class Labs
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("testVfx", BuildTestVfx);
        SceneRegistry.Register("VFXCurveBufferSlider", BuildCurveBuffer);
        SceneRegistry.Register("SmartLight", BuildSmartLight);
        SceneRegistry.Register("BallLauncher", BuildBallLauncher);
    }

    static void BuildTestVfx()
    {
        GameObject go = new GameObject("ShaderBall");
        go.AddComponent<VisualEffect>();
        go.AddComponent<testVfx>();
    }

    static void BuildCurveBuffer()
    {
        GameObject go = new GameObject("Curve VFX");
        go.AddComponent<VisualEffect>();
        go.AddComponent<VFXCurveBufferSlider>();
    }

    static void BuildSmartLight()
    {
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(0f, 1f, 0f);
        GameObject go = new GameObject("Smart Light");
        SmartLight light = go.AddComponent<SmartLight>();
        light.target = target.transform;
        light.distance = 3f;
        light.angle = 45f;
        light.deltaY = 1f;
    }

    static void BuildBallLauncher()
    {
        GameObject ball = new GameObject("Ball");
        ball.transform.position = new Vector3(0f, 1f, 0f);
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(0f, 0f, 30f);
        BallLauncher launcher = new GameObject("Ball Launcher").AddComponent<BallLauncher>();
        launcher.ball = ball.AddComponent<Rigidbody>();
        launcher.target = target.transform;
        launcher.debugPath = true;
    }
}
