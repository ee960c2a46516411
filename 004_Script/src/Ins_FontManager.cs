/*
 * Supplies label fonts from a fixed table of five families, each listing Normal, Bold and Italic.
 * GetFont caches one dynamic Font per family and size and falls back to Arial for an unknown
 * family. The style is not part of the cache key, so ChangeFontForLabel sets the style on the
 * label itself.
 */
using System.Collections.Generic;
using Script.InstructionMaker;
using UnityEngine;

/// <summary>
/// The fonts the instruction maker offers. A label takes the family's font and draws the style
/// itself; fonts are made once per family and size.
/// </summary>
public class Ins_FontManager : IFontManager
{
    private static readonly Dictionary<string, FontStyle[]> s_families = new Dictionary<string, FontStyle[]>
    {
        { "Arial", new[] { FontStyle.Normal, FontStyle.Bold, FontStyle.Italic } },
        { "Courier New", new[] { FontStyle.Normal, FontStyle.Bold, FontStyle.Italic } },
        { "Georgia", new[] { FontStyle.Normal, FontStyle.Bold, FontStyle.Italic } },
        { "Times New Roman", new[] { FontStyle.Normal, FontStyle.Bold, FontStyle.Italic } },
        { "Verdana", new[] { FontStyle.Normal, FontStyle.Bold, FontStyle.Italic } }
    };

    private readonly Dictionary<string, Font> m_fonts = new Dictionary<string, Font>();

    public List<string> FontFamilyList => new List<string>(s_families.Keys);

    /// <summary>
    /// Font sizes are in points; pages are laid out at the paper resolution.
    /// </summary>
    public static int ConvertFontSizePointsToPixels(int points)
    {
        // Scales points by the paper's pixels per inch over points per inch and rounds to a whole
        // pixel.
        return Mathf.RoundToInt(points * Ins_StyleHelper.LengthUnit.PaperSize_PPI / Ins_StyleHelper.LengthUnit.PointsPerInch);
    }

    public FontStyle GetFirstFontStyle(string fontFamily)
    {
        // An unknown family gives Normal.
        return s_families.TryGetValue(fontFamily, out var styles) ? styles[0] : FontStyle.Normal;
    }

    public string GetFontName(string fontFamily, FontStyle fontStyle)
    {
        // Normal keeps the bare family name; other styles append the enum name, so Arial with Bold
        // gives "Arial Bold".
        return fontStyle == FontStyle.Normal ? fontFamily : fontFamily + " " + fontStyle;
    }

    public Font GetFont(string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        // An unknown family is replaced by Arial before the key is built, so it shares Arial's
        // cached fonts.
        if (!s_families.ContainsKey(fontFamily))
            fontFamily = "Arial";
        // The key is family and size, such as "Arial/16"; Bold and Italic at the same size get the
        // same Font object.
        var key = fontFamily + "/" + fontSize;
        if (!m_fonts.TryGetValue(key, out var font))
            m_fonts.Add(key, font = new Font(fontFamily) { fontSize = fontSize });
        return font;
    }

    public void ChangeFontForLabel(UILabel label, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        label.ambigiousFont = GetFont(fontFamily, fontStyle, fontSize);
        label.fontStyle = fontStyle;
        label.fontSize = fontSize;
    }

    public int GetTextWidth(string text, string fontFamily, FontStyle fontStyle = FontStyle.Normal, int fontSize = 16)
    {
        // Sets NGUIText's shared font size and an unbounded rect width so no width limit applies,
        // then rounds the measured width up.
        NGUIText.fontSize = fontSize;
        NGUIText.rectWidth = int.MaxValue;
        return Mathf.CeilToInt(NGUIText.CalculatePrintedSize(text).x);
    }
}
