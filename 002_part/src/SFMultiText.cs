using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Empty placeholder component with no behaviour yet.
/// </summary>
public class SFMultiText : MonoBehaviour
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
