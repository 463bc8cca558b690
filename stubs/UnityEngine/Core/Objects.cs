// Stand-in for the Unity engine: placeholder object-model declarations (the core work replaces this file).
using System.Collections;
namespace UnityEngine
{
    public class Object { public string name { get; set; } public static void Destroy(Object o) { } public static T Instantiate<T>(T o) where T : Object => o; }
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public T GetComponent<T>() => default;
    }
    public class Behaviour : Component { public bool enabled { get; set; } = true; }
    public class MonoBehaviour : Behaviour { public Coroutine StartCoroutine(IEnumerator routine) => null; }
    public sealed class Coroutine { }
    public class Transform : Component { public Vector3 position { get; set; } public Quaternion rotation { get; set; } public Transform parent { get; set; } }
    public sealed class GameObject : Object
    {
        public GameObject() { } public GameObject(string name) { this.name = name; }
        public Transform transform { get; internal set; }
        public T AddComponent<T>() where T : Component, new() => default;
        public T GetComponent<T>() => default;
        public void SetActive(bool value) { }
        public bool activeSelf { get; internal set; }
    }
}
