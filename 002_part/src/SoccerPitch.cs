/*
 * Keeps a pitch texture and scales its own transform to a given pitch size. setSize rebuilds the
 * texture only when the size changes, clears it through renderPitchTexture, and assigns it to this
 * object's renderer material. The drawing helpers write texels with SetPixel and do not call
 * Apply, so their marks appear only after a later Apply.
 */
using UnityEngine;

public class SoccerPitch : MonoBehaviour
{

    public int m_length;
    public int m_width;
    public Texture2D tex;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void setSize(int p_length, int p_width, int texL = 1024, int texH = 512)
    {

        bool sizeChanged = (p_length != m_length || p_width != m_width);
        m_length = p_length;
        m_width = p_width;

        // Calling again with the same size keeps the current texture and scale.
        if (sizeChanged)
        {
            // A length of 105 scales to 10.5.
            transform.localScale = new Vector3(m_length / 10f, 0.01f, m_width / 10f);

            // The texture of the previous size goes.
            if (tex != null) Destroy(tex);
            // The texture is created before renderPitchTexture runs, because that method reads its
            // size.
            tex = new Texture2D(texL, texH);

            renderPitchTexture();

            // Reading material gives this renderer its own material instance.
            GetComponent<Renderer>().material.mainTexture = tex;
        }

    }

    void setScale()
    {

    }

    public void clearAll(Color c)
    {

        // The outer variable walks the x coordinate across the width and the inner one walks y,
        // because SetPixel takes (x, y).
        for (int y = 0; y < tex.width; y++)
        {
            for (int x = 0; x < tex.height; x++)
            {
                tex.SetPixel(y, x, c);
            }
        }
    }

    public void drawCircle(int cx, int cy, float radius, int res, Color c, int minAngle = 0, int maxAngle = 360)
    {

        int w = tex.width;
        int h = tex.height;

        // Texels per unit, with their fractions.
        float wr = (float)w / m_length;
        float hr = (float)h / m_width;

        for (int i = 0; i < res; i++)
        {

            // The res points are spaced evenly starting at 0 degrees; with res at 8 they fall
            // every 45 degrees, with none at 360.
            float angle = ((float)i) * 360f / res;
            float x = Mathf.Round(Mathf.Cos(Mathf.Deg2Rad * angle) * radius * wr);
            float y = Mathf.Round(Mathf.Sin(Mathf.Deg2Rad * angle) * radius * hr);

            // Only points whose angle lies within minAngle to maxAngle are drawn, which gives an
            // arc; cx and cy are texel coordinates.
            if (angle >= minAngle && angle <= maxAngle)
            {
                tex.SetPixel((int)(cx + x), (int)(cy + y), c);
            }
        }

    }

    public void drawRect(float x, float y, float w, float h, Color c)
    {
        // Each value is truncated toward zero before the rectangle is drawn.
        drawRect((int)x, (int)y, (int)w, (int)h, c);
    }

    public void drawRect(int x, int y, int w, int h, Color c)
    {

        // The inclusive bounds draw w + 1 texels per edge, so the far corner at (x + w, y + h) is
        // filled.
        for (int i = 0; i <= w; i++)
        {
            tex.SetPixel(x + i, y, c);
            tex.SetPixel(x + i, y + h, c);
        }

        for (int i = 0; i <= h; i++)
        {
            tex.SetPixel(x, y + i, c);
            tex.SetPixel(x + w, y + i, c);
        }

    }

    public void renderLines()
    {
    }


    public void renderPitchTexture()
    {

        int w = tex.width;
        int h = tex.height;
        int hw = w / 2;
        int hh = h / 2;

        float wr = w / m_length;
        float hr = h / m_width;

        Vector2 penaltySquare = new Vector2(16.5f, 40.3f);
        Vector2 echoSquare = new Vector2(5.5f, 18.3f);

        Color32 greenCol = new Color32(106, 172, 49, 255);
        Color32 greenCol2 = new Color32(74, 123, 32, 255);
        Color white = new Color(1, 1, 1, 0);

        // Clear the whole texture to transparent.
        for (int y = 0; y < w; y++)
        {
            for (int x = 0; x < h; x++)
            {
                // Color.clear is transparent black.
                tex.SetPixel(y, x, Color.clear);
            }
        }


        renderLines();

        // Apply uploads the cleared texture to the GPU.
        tex.Apply();

    }


}
