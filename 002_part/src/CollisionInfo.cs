/*
 * Pairs a contact position with the GameObject involved in it.
 */
using UnityEngine;

public struct CollisionInfo {
    public Vector3 position;
    public GameObject gameObject;
}
