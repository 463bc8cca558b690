// Stand-in for the Unity engine: physics settings, colliders and rigidbodies (holders; the game moves the ball itself).
namespace UnityEngine
{
    public enum PhysicsMaterialCombine { Average = 0, Minimum = 2 }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>
        /// Does nothing here, while in Unity it stops collisions between the two layers.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
    }

    public class PhysicsMaterial : Object
    {
        public float bounciness, dynamicFriction = 0.6f, staticFriction = 0.6f;
        public PhysicsMaterialCombine frictionCombine, bounceCombine;
        public PhysicsMaterial(string name) { this.name = name; }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public PhysicsMaterial sharedMaterial;
    }
    public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public class SphereCollider : Collider { public float radius = 0.5f; }
    public class CapsuleCollider : Collider { public Vector3 center; public float radius = 0.5f, height = 2f; public int direction = 1; }
    public class MeshCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public bool useGravity = true;
    }
}
