/*
 * Registers three float fields with a FieldMonitor at start, then changes two of them every frame
 * so the monitor has moving values to show.
 */
using UnityEngine;

public class TestValues : MonoBehaviour
{
    public float speed;
    public float health;
    public float distance;

    public FieldMonitor fieldMonitor;
    
    void Start()
    {
        fieldMonitor.AddFieldToMonitor(this, "speed" ,"Alex");
        fieldMonitor.AddFieldToMonitor(this, "health" ,"Sam");
        fieldMonitor.AddFieldToMonitor(this, "distance", "Sam");
    }

    void Update()
    {
        // Speed wraps to 0 once past 100, and health resets to 100 once below 0; distance is never
        // changed.
        speed += 0.3f;
        if (speed > 100) { speed = 0;}
        
        health -= 0.1f;
        if (health < 0) { health = 100f;}
    }
}
