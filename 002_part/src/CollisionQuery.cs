/*
 * Describes one collision test: a radius, two positions with times, the object hit and a shape
 * pairing.
 */
using UnityEngine;

public enum CollisionType {
    Sphere_Sphere,
    Sphere_Capsule,
    Sphere_Box
}

public struct CollisionQuery {
    public float radius;
    public Vector3 pos1;
    public float time1;
    public Vector3 pos2;
    public float time2;
    public GameObject collidingObject;
    public CollisionType type;
}
