using Cinemachine;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// Scene "SKScene": the match. Game with its tuning values (a 100 x 60 pitch at 60 ticks a
/// second), the cameras Game and SuperFuryCamera bind, the camera tracker and the pause menu.
/// </summary>
static class SKScene
{
    [AssetRegistration]
    static void Register()
    {
        SceneRegistry.Register("SKScene", Build);
        AssetRegistry.Resource("Prefabs/Shadow", BuildShadow);
    }

    static void Build()
    {
        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.tag = "MainCamera";
        Camera camera = mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<CinemachineBrain>();
        mainCamera.AddComponent<CinemachineImpulseSource>();

        GameObject tracker = new GameObject("CameraTracker");
        // The zoom camera idles at priority 10 (SoccerCamera.DeactivateZoom); the field camera is
        // made after it so it is the live one of the two.
        CinemachineVirtualCamera zoom = VirtualCamera("CM Zoom Camera", 10, new Vector3(0f, 4f, -10f));
        CinemachineVirtualCamera field = VirtualCamera("CM Field Camera", 10, Vector3.zero);
        // Super Fury cutscene cameras, idle below the field camera (SuperFuryCamera).
        for (int i = 1; i <= 5; i++)
        {
            new GameObject("VCamSF" + i).AddComponent<CinemachineVirtualCamera>().Priority = 0;
        }

        GameObject pauseCanvas = new GameObject("PauseCanvas", typeof(RectTransform));
        pauseCanvas.AddComponent<Canvas>().sortingOrder = 100;
        GameObject pause = new GameObject("PauseMenu", typeof(RectTransform));
        pause.transform.SetParent(pauseCanvas.transform, false);
        SFMenu pauseMenu = pause.AddComponent<SFMenu>();
        pause.SetActive(false);

        Game game = new GameObject("Game").AddComponent<Game>();
        game.m_mainCamera = camera;
        game.m_virtualCamera = field;
        game.m_virtualZoomCamera = zoom;
        game.cameraTracker = tracker;
        game.ingamePauseMenu = pauseMenu;
        game.shadowPrefab = Resources.Load<Shadow>("Prefabs/Shadow");
        game.m_neutralElement = ElementData.Neutral;

        game.GAME_TIME = 90;
        game.GOAL_WIDTH = 7.32f;
        game.GOAL_HEIGHT = 2.44f;
        game.CURSOR_SHIFT = new Vector3(0f, 2.5f, 0f);

        // Ball speeds: x = along the ground, y = upward (m/s).
        game.VEL_PASS = new Vector2(16f, 2f);
        game.VEL_CROSS = new Vector2(18f, 9f);
        game.VEL_GOALKICK = new Vector2(22f, 12f);
        game.VEL_CORNERKICK = new Vector2(18f, 8f);
        game.VEL_CORNERKICK_EXTRA = new Vector2(4f, 3f);
        game.EXTRA_FORCE_PASS = new Vector2(6f, 1f);
        game.EXTRA_FORCE_SHOOT = new Vector2(8f, 3f);
        game.EXTRA_FORCE_CROSS = new Vector2(5f, 4f);
        game.VEL_THROWIN_LIGHT = new Vector2(9f, 4f);
        game.VEL_THROWIN_STRONG = new Vector2(15f, 7f);
        game.THROUGH_PASS_SHIFT = new Vector3(4f, 0f, 0f);

        game.PLAYER_ACCEL = 40f;
        game.PLAYER_SPEED = 8f;
        game.PLAYER_ROTATION_SPEED = 720f;
        game.WOBBLE_DISTANCE = 1.0f;
        game.MINIMUM_DISTANCE = 1.0f;
        game.SPEED_CROSSHAIR_SHIFT = 10f;

        game.GK_DIVE_THREAT_TIME = 0.6f;
        game.GK_STRAFE_SPEED = 6f;
        game.GK_DIVE_DELTA_Z = 0.8f;
        game.BALL_SPIN_DURATION = 1.5f;

        // Written for the -x/-z corner; the kicker stands just outside the pitch behind the ball.
        game.CORNERKICK_DELTA = new Vector3(-0.7f, 0f, -0.7f);
        // Scaled by the kicking team's forward x: the keeper stands behind the ball.
        game.GOALKICK_DELTA = new Vector3(-1f, 0f, 0f);

        // Ball speed classes for impacts: below CATCH_UNTIL Low, below WOBBLE_UNTIL Mid, else High.
        game.CATCH_UNTIL = 12f;
        game.WOBBLE_UNTIL = 22f;
        game.CONTREPIED_SPEED_RATIO = 0.5f;
        MatchTools.AddToMatch();
    }

    static CinemachineVirtualCamera VirtualCamera(string name, int priority, Vector3 followOffset)
    {
        GameObject go = new GameObject(name);
        CinemachineVirtualCamera vcam = go.AddComponent<CinemachineVirtualCamera>();
        vcam.Priority = priority;
        vcam.AddCinemachineComponent<CinemachineTransposer>().m_FollowOffset = followOffset;
        return vcam;
    }

    static GameObject BuildShadow()
    {
        GameObject go = new GameObject("Shadow");
        go.AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("shadow");
        go.AddComponent<Shadow>();
        return go;
    }
}
