using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives the size of a part image for the BOM at a scale.
/// </summary>
public interface ITextureSizeCalculator
{
    Vector2 GetSize(LDrawPart part, float partScale);
}

/// <summary>
/// Renders part images for the BOM at one scale for the whole document, trimmed to the part, and
/// remembers each image's size by part and scale.
/// </summary>
public class TextureSizeManager : ITextureSizeCalculator
{
    public static TextureSizeManager Instance { get; } = new TextureSizeManager();

    private static readonly Dictionary<(string, float), Vector2> s_sizes = new Dictionary<(string, float), Vector2>();

    /// <summary>
    /// The canvas fits the part's diagonal at the same-scale camera, whose pixels per LDU are the
    /// document height times the scale over 1100.
    /// </summary>
    public static Texture CreateTexture(LDrawPart part, float partScale, int componentScale, out Vector2 size)
    {
        float scale = partScale * componentScale;
        float pixelsPerLDU = Ins_InsData.Current.DocumentHeight * scale / 1100f;
        int canvas = Mathf.CeilToInt(part.Model.Bounds.size.magnitude * pixelsPerLDU) + 2;

        Texture texture = RenderTextureGenerator.makeTexture(part, canvas, canvas, true, true, scale, null, true);
        size = new Vector2(texture.width, texture.height);
        s_sizes[(part.generateKey(), scale)] = size;
        return texture;
    }

    public Vector2 GetSize(LDrawPart part, float partScale)
    {
        if (!s_sizes.TryGetValue((part.generateKey(), partScale), out Vector2 size))
            CreateTexture(part, partScale, 1, out size);
        return size;
    }
}
