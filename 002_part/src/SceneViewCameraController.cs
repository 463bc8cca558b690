/*
 * Free-fly camera driven by input each frame: arrow keys move it along its own axes, middle-mouse
 * drag pans it, and right-mouse drag turns it.
 */
using UnityEngine;

public class SceneViewCameraController : MonoBehaviour
{
    private Vector3 lastMousePosition;

    public float moveSpeed = 5f;
    public float lookSpeed = 2f;
    public float panSpeed = 0.2f;

    void Update()
    {
        // --- Keyboard arrow-key movement ---
        Vector3 move = Vector3.zero;
        if (Input.GetKey(KeyCode.UpArrow)) move += transform.forward;
        if (Input.GetKey(KeyCode.DownArrow)) move -= transform.forward;
        if (Input.GetKey(KeyCode.LeftArrow)) move -= transform.right;
        if (Input.GetKey(KeyCode.RightArrow)) move += transform.right;

        // Normalizing keeps a diagonal move, such as Up plus Right, at moveSpeed units per second.
        transform.position += move.normalized * moveSpeed * Time.deltaTime;

        // --- Pan with middle mouse ---
        if (Input.GetMouseButton(2))
        {
            Vector3 delta = Input.mousePosition - lastMousePosition;
            transform.Translate(-delta.x * panSpeed, -delta.y * panSpeed, 0);
        }

        // --- Rotate with right mouse ---
        if (Input.GetMouseButton(1))
        {
            float yaw = Input.GetAxis("Mouse X") * lookSpeed;
            float pitch = Input.GetAxis("Mouse Y") * lookSpeed;

            transform.Rotate(Vector3.up, yaw, Space.World);
            // Yaw turns about world up and pitch about the local right axis, which avoids roll.
            transform.Rotate(Vector3.right, -pitch, Space.Self);
        }

        // This is stored every frame, even with no button held, so the first pan frame measures
        // only that frame's mouse movement.
        lastMousePosition = Input.mousePosition;
    }
}
