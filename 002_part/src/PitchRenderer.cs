/*
 * Paints a football pitch into a Texture2D: grass stripes in two greens, then half-transparent
 * white markings for the outline, halfway line, centre circle and the boxes at both ends. All
 * measurements are in pitch units. They become pixels through texture width over m_length
 * horizontally and texture height over m_width vertically. setSize must run first, because it
 * creates the texture and sets non-zero sizes, and it repaints only when the size changes.
 */
using UnityEngine;

public class PitchRenderer
{
    public int m_length;
    public int m_width;

    public Texture2D tex;

    /// <summary>
    /// Texture resolution is separate from pitch size and only takes effect when the pitch size
    /// changes, so a same-size call keeps the old texture and its pixels. Since both sizes start at
    /// zero, the first call with non-zero sizes always rebuilds.
    /// </summary>
    public void setSize(int p_length, int p_width, int texL=1024, int texH=512)
    {
            bool changed = p_length != m_length || p_width != m_width;
            m_length = p_length;
            m_width = p_width;

            if (changed)
            {
                // The texture of the previous size goes.
                if (tex != null) Object.Destroy(tex);
                tex = new Texture2D(texL, texH);
                renderPitchTexture();
            }
        }

    private void setScale() { }

    public void clearAll(Color c)
    {
        // This only writes pixels; nothing shows until Apply is called, as renderPitchTexture
        // does.
        for (int x = 0; x < tex.width; ++x)
        {
            for (int y = 0; y < tex.height; y++)
            {
                tex.SetPixel(x, y, c);
            }
        }
    }

    /// <summary>
    /// Plots res separate dots, not a joined line, with angles in degrees filtered by
    /// minAngle..maxAngle. The x and y offsets are scaled separately: a 1024-px width over length
    /// 100 gives 10.24 px per unit and 512 px over width 64 gives 8, so radius 1 offsets by 10 px
    /// in x and 8 px in y.
    /// </summary>
    public void drawCircle(int cx, int cy, float radius, int res, Color c, int minAngle=0, int maxAngle=360)
    {
        int texW = tex.width;
        int texH = tex.height;

        float scaleW = (float)texW / m_length;
        float scaleH = (float)texH / m_width;

        for (int i = 0; i < res; i++)
        {
            float angle = i * 360.0f / res;
            float cosv = Mathf.Round(Mathf.Cos(Mathf.Deg2Rad * angle) * radius * scaleW);
            float sinv = Mathf.Round(Mathf.Sin(Mathf.Deg2Rad * angle) * radius * scaleH);

            if (angle >= minAngle && angle <= maxAngle)
                tex.SetPixel((int)(cx + cosv), (int)(cy + sinv), c);
        }
    }

    public void drawRect(float x, float y, float w, float h, Color c)
    {
        drawRect((int)x, (int)y, (int)w, (int)h, c);
    }

    /// <summary>
    /// Ends are inclusive, so each edge is w+1 or h+1 pixels; a width of 0 draws one vertical line,
    /// which is how the halfway line is made.
    /// </summary>
    public void drawRect(int x, int y, int w, int h, Color c)
    {
        for (int dx = 0; dx <= w; dx++)
        {
            tex.SetPixel(x + dx, y, c);
            tex.SetPixel(x + dx, y + h, c);
        }
        for (int dy = 0; dy <= h; dy++)
        {
            tex.SetPixel(x, y + dy, c);
            tex.SetPixel(x + w, y + dy, c);
        }
    }

    public void renderLines()
    {
        Color lc = new Color(1, 1, 1, 0.5f);
        int texW = tex.width;
        int texH = tex.height;

        float scaleW = (float)texW / m_length;
        float scaleH = (float)texH / m_width;

        int centerTX = texW / 2;
        int centerTY = texH / 2;

        // Sizes are in pitch units; each box is given as depth from the goal line by extent across
        // the pitch, and is centred vertically on the texture.
        float centerCircleR = 9.15f;
        float crossSize = 1f;

        Vector2 penaltyBox = new Vector2(16.5f, 40.3f);
        Vector2 goalBox = new Vector2(5.5f, 18.3f);

        drawCircle(centerTX, centerTY, centerCircleR, 400, lc);
        drawCircle(0, 0, crossSize, 20, lc);

        drawRect(0, centerTY - penaltyBox.y * scaleH / 2, penaltyBox.x * scaleW, penaltyBox.y * scaleH, lc);
        drawRect(texW - penaltyBox.x * scaleW, centerTY - penaltyBox.y * scaleH / 2, penaltyBox.x * scaleW, penaltyBox.y * scaleH, lc);

        drawRect(0, centerTY - goalBox.y * scaleH / 2, goalBox.x * scaleW, goalBox.y * scaleH, lc);
        drawRect(texW - goalBox.x * scaleW, centerTY - goalBox.y * scaleH / 2, goalBox.x * scaleW, goalBox.y * scaleH, lc);

        // texW-1 and texH-1 put the far edges on the last pixel column and row.
        drawRect(0, 0, texW - 1, texH - 1, lc);
        drawRect(centerTX, 0, 0, texH, lc);
    }

    public void renderPitchTexture()
    {
        int texW = tex.width;
        int texH = tex.height;

        float scaleW = (float)texW / m_length;

        Color32 grass1 = new Color32(106, 172, 49, 255);
        Color32 grass2 = new Color32(74, 123, 32, 255);
        for (int x = 0; x < texW; x++)
        {
            for (int y = 0; y < texH; y++)
            {
                // Stripes are 5 pitch units wide: at 10.24 px per unit a stripe is 51.2 px, so
                // x=60 gives index 1, which is odd and takes grass2.
                Color32 stripeColor = ((int)(x / (scaleW * 5f))) % 2 == 0 ? grass1 : grass2;
                tex.SetPixel(x, y, stripeColor);
            }
        }

        renderLines();
        // Uploads every pixel write, lines included, to the GPU in one step.
        tex.Apply();
    }
}
