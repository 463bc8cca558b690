/*
 * Each LateUpdate places this object at the camera's X and Z, heightOffset above its Y. With no
 * camera set, it looks up Camera.main each frame until one exists, then keeps it.
 */
using UnityEngine;

public class FollowCameraXZ : MonoBehaviour
{
    public Transform targetCamera;
    public float heightOffset = 10f;
    private void LateUpdate()
    {
        if (targetCamera == null)
        {
            Camera main = Camera.main;
            if (main == null)
            {
                return;
            }

            targetCamera = main.transform;
        }

        Vector3 camPos = targetCamera.position;
        transform.position = new Vector3(
            camPos.x,
            camPos.y + heightOffset,
            camPos.z
        );
    }
}
