using UnityEngine;

/// <summary>
/// A marker type used to fetch and instantiate the crossbar prefab.
/// </summary>
public class GoalBar : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
