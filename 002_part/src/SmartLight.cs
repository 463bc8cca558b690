using UnityEngine;

/// <summary>
/// Runs in the editor, so the light moves while being placed.
/// </summary>
[ExecuteInEditMode]
public class SmartLight : MonoBehaviour
{
    public Transform target;
    [Range(0f, 5f)]
    public float distance = 0f;
    [Range(0f, 360f)]
    public float angle = 0f;
    [Range(-2f, 2f)]
    public float deltaY = 0f;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Placed in the editor before a target is set, it waits for one.
        if (target == null) return;
        Vector3 desiredVector = new Vector3(distance, 0, 0);
        Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
        this.transform.position = target.position + rotation * desiredVector;
        // Aims deltaY above or below the target's centre.
        this.transform.LookAt(target.position + new Vector3(0, deltaY, 0));
    }
}
