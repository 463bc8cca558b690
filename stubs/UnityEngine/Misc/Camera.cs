// Stand-in for the Unity engine: cameras (with Unity's projection for WorldToScreenPoint), lights and render/quality settings (plain holders).
using UnityEngine.Rendering;
namespace UnityEngine
{
    public enum LightType { Directional = 1, Point = 2 }
    public enum LightShadows { Soft = 2 }
    public enum FogMode { ExponentialSquared = 3 }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f, orthographicSize = 5f, depth, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public bool orthographic;
        /// <summary>
        /// Always the screen's width over height and read-only here, unlike Unity, where aspect can
        /// be assigned.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (h == 0f) return new Vector3(0.5f, 0.5f, p.z);
            return new Vector3(0.5f + p.x / (2f * h * aspect), 0.5f + p.y / (2f * h), p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public LightShadows shadows;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f);
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogDensity = 0.01f, fogStartDistance, fogEndDistance = 300f;
        public static Material skybox;
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Does nothing here, while Unity updates the environment lighting from the render
        /// settings.
        /// </summary>
        public static void UpdateEnvironment() { }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }
}
