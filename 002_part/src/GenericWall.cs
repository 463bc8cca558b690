using UnityEngine;

/// <summary>
/// Component with a color field only.
/// </summary>
public class GenericWall : MonoBehaviour
{
    public Color m_debugColor = Color.red;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
