/*
 * Keeps the render settings in fields mirrored to stored preferences: the constructor reads each
 * one under its enum-named key with a default, each setter writes its new value back at once, and
 * flush writes all of them again. FlushToKOGConfig hands the current values, together with
 * RenderPrefAnim's animation settings, to a KOGRendererConfig. The floor color is stored packed
 * into one int by ColorToInt and unpacked by IntToColor.
 */
using UnityEngine;

/// <summary>
/// Preferences of the image renders: format and size, and the photorealistic renderer's floor.
/// </summary>
public class RenderPref : KeyValuePreferences
{
    /// <summary>
    /// Saved as its int value, so reordering or inserting members changes what existing saved
    /// values mean.
    /// </summary>
    public enum ImageFormatT
    {
        PNG_8_BIT_RGBA,
        PNG_16_BIT_RGBA,
        JPG,
        BMP,
        GIF,
        MP4,
        MOV,
    }

    public enum RendererT
    {
        POVRay,
        POVRayWithBackground,
        Photorealistic,
    }

    /// <summary>
    /// Each member's name, through ToString, is the stored key, so renaming a member makes the
    /// default load in place of the value saved under the old name.
    /// </summary>
    enum RenderPrefType
    {
        ImageFormat,
        IsCustomSize,
        CustomWidth,
        CustomHeight,
        ImageWidth,
        ImageHeight,
        Eyesight_FloorColor,
    }

    public static RenderPref Instance => Preferences.Instance.RenderPref;

    private ImageFormatT m_imageFormat;
    public ImageFormatT ImageFormat
    {
        get { return m_imageFormat; }
        set { m_imageFormat = value; SetPlayerPrefInt(RenderPrefType.ImageFormat.ToString(), (int)value); }
    }

    private bool m_isCustomSize;
    public bool IsCustomSize
    {
        get { return m_isCustomSize; }
        set { m_isCustomSize = value; SetPlayerPrefBool(RenderPrefType.IsCustomSize.ToString(), value); }
    }

    private int m_customWidth;
    public int CustomWidth
    {
        get { return m_customWidth; }
        set { m_customWidth = value; SetPlayerPrefInt(RenderPrefType.CustomWidth.ToString(), value); }
    }

    private int m_customHeight;
    public int CustomHeight
    {
        get { return m_customHeight; }
        set { m_customHeight = value; SetPlayerPrefInt(RenderPrefType.CustomHeight.ToString(), value); }
    }

    private int m_imageWidth;
    public int ImageWidth
    {
        get { return m_imageWidth; }
        set { m_imageWidth = value; SetPlayerPrefInt(RenderPrefType.ImageWidth.ToString(), value); }
    }

    private int m_imageHeight;
    public int ImageHeight
    {
        get { return m_imageHeight; }
        set { m_imageHeight = value; SetPlayerPrefInt(RenderPrefType.ImageHeight.ToString(), value); }
    }

    /// <summary>
    /// Kept as one int, 0xRRGGBBAA.
    /// </summary>
    private Color m_eyesightFloorColor;
    public Color Eyesight_FloorColor
    {
        get { return m_eyesightFloorColor; }
        set { m_eyesightFloorColor = value; SetPlayerPrefInt(RenderPrefType.Eyesight_FloorColor.ToString(), ColorToInt(value)); }
    }

    public RenderPref(string key)
        : base(key)
    {
        // First-run defaults are an 8-bit PNG, a preset size of 1024 by 768, a custom size of 1920
        // by 1080 that is off, and an opaque light gray floor.
        m_imageFormat = (ImageFormatT)GetPlayerPrefInt(RenderPrefType.ImageFormat.ToString(), (int)ImageFormatT.PNG_8_BIT_RGBA);
        m_isCustomSize = GetPlayerPrefBool(RenderPrefType.IsCustomSize.ToString(), false);
        m_customWidth = GetPlayerPrefInt(RenderPrefType.CustomWidth.ToString(), 1920);
        m_customHeight = GetPlayerPrefInt(RenderPrefType.CustomHeight.ToString(), 1080);
        m_imageWidth = GetPlayerPrefInt(RenderPrefType.ImageWidth.ToString(), 1024);
        m_imageHeight = GetPlayerPrefInt(RenderPrefType.ImageHeight.ToString(), 768);
        // The default color goes through ColorToInt so that it takes the same packed form as a
        // saved color.
        m_eyesightFloorColor = IntToColor(GetPlayerPrefInt(RenderPrefType.Eyesight_FloorColor.ToString(), ColorToInt(new Color(0.8f, 0.8f, 0.8f, 1f))));
    }

    /// <summary>
    /// Both PNG variants, and any value outside the listed members, map to .png.
    /// </summary>
    public static string ImageExtension(ImageFormatT format)
    {
        switch (format)
        {
            case ImageFormatT.JPG: return ".jpg";
            case ImageFormatT.BMP: return ".bmp";
            case ImageFormatT.GIF: return ".gif";
            case ImageFormatT.MP4: return ".mp4";
            case ImageFormatT.MOV: return ".mov";
            default: return ".png";
        }
    }

    /// <summary>
    /// Copies the render and animation preferences into the photorealistic renderer's config.
    /// </summary>
    public void FlushToKOGConfig(KOGRendererConfig config)
    {
        // IsCustomSize picks which pair is used, and the other pair keeps its value for when the
        // flag is switched back.
        config.ImageWidth = m_isCustomSize ? m_customWidth : m_imageWidth;
        config.ImageHeight = m_isCustomSize ? m_customHeight : m_imageHeight;
        config.ImageFormat = m_imageFormat;
        config.FloorColor = m_eyesightFloorColor;
        // Only the three moving formats count as animation; the building-sequence settings are
        // copied either way.
        config.IsAnim = m_imageFormat == ImageFormatT.GIF || m_imageFormat == ImageFormatT.MP4 || m_imageFormat == ImageFormatT.MOV;
        config.Anim_IsShowBuildingSeq = Preferences.Instance.RenderPrefAnim.IsShowBuildingSeq;
        config.Anim_BuildingSeqType = Preferences.Instance.RenderPrefAnim.BuildingSeqType;
    }

    public void flush()
    {
        SetPlayerPrefInt(RenderPrefType.ImageFormat.ToString(), (int)m_imageFormat);
        SetPlayerPrefBool(RenderPrefType.IsCustomSize.ToString(), m_isCustomSize);
        SetPlayerPrefInt(RenderPrefType.CustomWidth.ToString(), m_customWidth);
        SetPlayerPrefInt(RenderPrefType.CustomHeight.ToString(), m_customHeight);
        SetPlayerPrefInt(RenderPrefType.ImageWidth.ToString(), m_imageWidth);
        SetPlayerPrefInt(RenderPrefType.ImageHeight.ToString(), m_imageHeight);
        SetPlayerPrefInt(RenderPrefType.Eyesight_FloorColor.ToString(), ColorToInt(m_eyesightFloorColor));
    }

    /// <summary>
    /// The Color32 conversion turns each channel into a byte, and the bytes are packed with red
    /// highest and alpha lowest. The default gray of 0.8 becomes 204 (0xCC) in each color channel
    /// and 255 in alpha, giving 0xCCCCCCFF, which is negative as an int because red fills the sign
    /// bit.
    /// </summary>
    private static int ColorToInt(Color color)
    {
        Color32 c = color;
        return (c.r << 24) | (c.g << 16) | (c.b << 8) | c.a;
    }

    /// <summary>
    /// Each right shift brings one byte to the bottom and the byte cast drops the rest, so sign
    /// fill from a negative value does no harm. Precision is limited to 8 bits per channel.
    /// </summary>
    private static Color IntToColor(int value)
    {
        return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
