using UnityEngine;

/// <summary>
/// Texture widget that draws a filled rectangle with rounded corners and a border into its own
/// texture. margin leaves a transparent band around the shape.
/// </summary>
public class SBRoundedRect : UITexture
{
    public void UpdateTexture(int width, int height, Color fillColor, float borderThickness, Color borderColor, float radius, bool antiAlias = true, int margin = 0)
    {
        this.width = width;
        this.height = height;
        mainTexture = Draw(width, height, fillColor, borderThickness, borderColor, radius, antiAlias, margin);
    }

    /// <summary>
    /// Each pixel takes its distance to the shape's edge (negative inside): within the border band
    /// it is border colored, further in fill colored; anti-aliasing fades the last pixel.
    /// </summary>
    protected static Texture2D Draw(int width, int height, Color fillColor, float borderThickness, Color borderColor, float radius, bool antiAlias, int margin)
    {
        int w = Mathf.Max(1, width), h = Mathf.Max(1, height);
        Texture2D texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
        float halfW = w * 0.5f - margin, halfH = h * 0.5f - margin;
        float r = Mathf.Clamp(radius, 0f, Mathf.Min(halfW, halfH));
        Color[] pixels = new Color[w * h];
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                float qx = Mathf.Abs(x + 0.5f - w * 0.5f) - (halfW - r), qy = Mathf.Abs(y + 0.5f - h * 0.5f) - (halfH - r);
                float outside = new Vector2(Mathf.Max(qx, 0f), Mathf.Max(qy, 0f)).magnitude;
                float d = outside + Mathf.Min(Mathf.Max(qx, qy), 0f) - r;
                Color c = d > -borderThickness ? borderColor : fillColor;
                float coverage = antiAlias ? Mathf.Clamp01(0.5f - d) : (d <= 0f ? 1f : 0f);
                c.a *= coverage;
                pixels[y * w + x] = c;
            }
        }
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}
