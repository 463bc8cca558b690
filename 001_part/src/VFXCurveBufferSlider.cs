/*
 * Feeds a fixed list of 3D points to a Visual Effect graph as a structured GraphicsBuffer and
 * picks the point the graph reads through an integer property. Start builds the points and the
 * buffer. Every Update advances indexSlider when looping, uploads the points, binds the buffer and
 * turns the slider into an index. OnDestroy releases the buffer.
 */
using UnityEngine;
using UnityEngine.VFX;

[RequireComponent(typeof(VisualEffect))]
public class VFXCurveBufferSlider : MonoBehaviour
{
    /// <summary>
    /// Names of the exposed properties on the Visual Effect graph that receive the buffer and the
    /// index.
    /// </summary>
    public string bufferName = "PositionHistory";
    public string indexName = "ReadIndex";

    [Header("Animation Settings")]
    [Range(0, 1)]
    public float indexSlider = 0f;
    public bool isLooping = true;
    /// <summary>
    /// With 0.5, indexSlider sweeps from 0 to 1 in about two seconds of scaled time, then jumps
    /// back to 0.
    /// </summary>
    public float loopSpeed = 0.5f;

    private VisualEffect vfx;
    private GraphicsBuffer buffer;

    public Vector3[] points;

    void Start()
    {
        vfx = GetComponent<VisualEffect>();

        // Replaces any points set in the Inspector with these 30, and the buffer below is sized
        // from this array.
        points = new Vector3[]
{      new Vector3(10f,0f,0f),
        new Vector3(9.8f,0.5f,2.1f),
        new Vector3(9.1f,1f,4.1f),
        new Vector3(8.1f,1.5f,5.9f),
        new Vector3(6.7f,1.8f,7.4f),
        new Vector3(5f,2f,8.7f),
        new Vector3(3.1f,1.8f,9.5f),      // <== ici baisse vers bottom
        new Vector3(1f,1.5f,10f),        // <== baisse progressivement
        new Vector3(-1f,1f,10f),         // <== continue de baisser
        new Vector3(-3.1f,0.5f,9.5f),
        new Vector3(-5f,0f,8.7f),
        new Vector3(-6.7f,-0.5f,7.4f),
        new Vector3(-8.1f,-1f,5.9f),
        new Vector3(-9.1f,-1.5f,4.1f),
        new Vector3(-9.8f,-1.8f,2.1f),
        new Vector3(-10f,-2f,0f),// <== bottom
        new Vector3(-9.8f,-1.8f,-2.1f),
        new Vector3(-9.1f,-1.5f,-4.1f),
        new Vector3(-8.1f,-1f,-5.9f),
        new Vector3(-6.7f,-0.5f,-7.4f),
        new Vector3(-5f,0f,-8.7f),
        new Vector3(-3.1f,0.5f,-9.5f),
        new Vector3(-1f,1f,-10f),
        new Vector3(1f,1.5f,-10f),
        new Vector3(3.1f,1.8f,-9.5f),
        new Vector3(5f,2f,-8.7f),
        new Vector3(6.7f,1.8f,-7.4f),
        new Vector3(8.1f,1.5f,-5.9f),
        new Vector3(9.1f,1f,-4.1f),
        new Vector3(9.8f,0.5f,-2.1f)

        };

        // The stride of 12 bytes matches the three floats of a Vector3.
        buffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, points.Length, sizeof(float) * 3);
        UpdateIndex();
    }

    void Update()
    {
        if (isLooping)
        {
            indexSlider += Time.deltaTime * loopSpeed;
            if (indexSlider > 1f) indexSlider = 0f;
        }

        // Uploaded and bound every frame, so edits to point values show up at once.
        buffer.SetData(points);
        vfx.SetGraphicsBuffer(bufferName, buffer);

        UpdateIndex();
    }

    void UpdateIndex()
    {
        if (points == null || points.Length == 0) return;
        // With 30 points, slider 0.25 gives RoundToInt(7.25) = 7. The clamp keeps values set from
        // code outside 0 to 1 inside the array.
        int newIndex = Mathf.RoundToInt(indexSlider * (points.Length - 1));
        newIndex = Mathf.Clamp(newIndex, 0, points.Length - 1);
        vfx.SetInt(indexName, newIndex);
    }

    /// <summary>
    /// Release frees the GPU memory the buffer holds.
    /// </summary>
    void OnDestroy()
    {
        if (buffer != null)
        {
            buffer.Release();
            buffer = null;
        }
    }
}
