using UnityEngine;

/// <summary>
/// Shows the picture a mosaic is made from, scaled to fit, with the crop rect over it.
/// </summary>
public class Mosaic_Preview : MonoBehaviour
{
    /// <summary>
    /// Pictures are worked on at most this many pixels on their longer side.
    /// </summary>
    public const int k_MaxAdjustedSize = 1024;

    public static Mosaic_Preview Current;

    public UITexture m_UITexture_Preview;
    public Mosaic_CropRect mosaic_CropRect;

    /// <summary>
    /// The picture's size scaled down, keeping its ratio, so the longer side is at most
    /// k_MaxAdjustedSize; smaller pictures keep their size.
    /// </summary>
    public static Vector2Int GetAdjutedTetureSize(Texture2D texture)
    {
        float scale = Mathf.Min(1f, (float)k_MaxAdjustedSize / Mathf.Max(texture.width, texture.height));
        return new Vector2Int(Mathf.Max(1, Mathf.RoundToInt(texture.width * scale)), Mathf.Max(1, Mathf.RoundToInt(texture.height * scale)));
    }

    private void Awake()
    {
        Current = this;
    }
}
