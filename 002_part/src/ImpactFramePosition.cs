/*
 * Each frame, projects the object's position plus offset to screen space, divides it by the screen
 * size, and writes the result to the VFX graph's "CenterPos". Example: pixel (960, 540) on a
 * 1920x1080 screen gives (0.5, 0.5).
 */
using UnityEngine;
using UnityEngine.VFX;

public class ImpactFramePosition : MonoBehaviour
{
    public Transform target;

    public Vector3 offset;
    public Vector2 centerPos;

    public VisualEffect vfxGraph;

    void Start()
    {
        if (vfxGraph == null)
        {
            vfxGraph = GetComponent<VisualEffect>();
        }
        // Replaces any target assigned in the inspector with this object's own transform.
        target = GetComponent<Transform>();
        Vector3 screenPos = Camera.main.WorldToScreenPoint(target.position + offset);
        centerPos = new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height);
     
    }

    private void Update()
    {
        vfxGraph.GetVector2("CenterPos");
        Vector3 screenPos = Camera.main.WorldToScreenPoint(target.position + offset);
        centerPos = new Vector2(screenPos.x / Screen.width , screenPos.y / Screen.height);
        vfxGraph.SetVector2("CenterPos", centerPos);


    }
}
