using UnityEngine;

/// <summary>
/// Texture widget that draws a filled circle with a border (a stadium in a non-square rect).
/// </summary>
public class SBCircle : SBRoundedRect
{
    public void UpdateTexture(int width, int height, Color fillColor, float borderThickness, Color borderColor, int margin)
    {
        UpdateTexture(width, height, fillColor, borderThickness, borderColor, Mathf.Min(width, height) * 0.5f, true, margin);
    }
}
