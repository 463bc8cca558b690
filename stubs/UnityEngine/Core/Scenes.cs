// Stand-in for the Unity engine: SceneManager and Scene (scenes are the builders registered from Assets/).
using System;
using System.Linq;
using UnityEngine.StandIn;
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly Engine.SceneData d;
        internal Scene(Engine.SceneData data) { d = data; }
        public string name => d?.name;
        public bool isLoaded => d != null && d.loaded;
        public int handle => d == null ? 0 : d.GetHashCode();
        public bool IsValid() => d != null;
        /// <summary>
        /// Roots are returned in creation order, and nothing checks that the scene is loaded. Unity
        /// lists them in hierarchy order and throws an ArgumentException for a scene that is not
        /// loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() { var s = d; return Engine.s_live.Where(g => !g.m_dead && g.m_scene == s && g.m_transform.m_parent == null).ToArray(); }
        public bool Equals(Scene o) => d == o.d;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.s_active);
        public static Scene GetSceneByName(string name) => new Scene(Engine.s_scenes.FirstOrDefault(d => d.name == name));
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid()) throw new ArgumentException("SceneManager.SetActiveScene failed; invalid scene");
            if (!scene.isLoaded) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            Engine.s_active = scene.d;
            return true;
        }
        // Unity loads a scene asked for with LoadScene at the next frame; LoadSceneAsync over a few frames.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, mode, 0f);
        static AsyncOperation Queue(string name, LoadSceneMode mode, float progress)
        {
            if (!SceneRegistry.s_builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return Engine.QueueScene(new Engine.SceneOp { name = name, mode = mode, progress = progress });
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded) { Debug.LogError("Scene to unload is invalid"); return null; }
            return Engine.QueueScene(new Engine.SceneOp { name = scene.name, unload = scene.d });
        }
    }
}
