using UnityEngine;
using UnityEngine.UI;

public class HUDPortrait : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Image img = GetComponent<Image>();
        // Copies the material so the shader change affects only this image, not every image
        // sharing the asset.
        img.material = new Material(img.material);
        img.material.SetFloat("_Sketch_Effect", 0.0f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
