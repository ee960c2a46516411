// Stand-in for NGUI: NGUIText measures text with a fixed glyph width (half the font size) and word wrap; nothing is drawn.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    public static int fontSize = 16;
    public static int spacingX;
    public static int spacingY;
    public static float rectWidth = int.MaxValue;
    public static Alignment alignment = Alignment.Left;

    // Color, style and link markup, which takes no room.
    static readonly Regex markup = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[bisuc]|/?su[bp]|url=[^\]]*|/url)\]");

    /// <summary>
    /// Every glyph takes this fixed width, unlike NGUI's per-glyph font metrics: 8 at size 16 with
    /// no spacing.
    /// </summary>
    static float advance => fontSize * 0.5f + spacingX;

    public static Vector2 CalculatePrintedSize(string text, bool wrap = true)
    {
        return CalculatePrintedSize(text, wrap, out _);
    }

    internal static Vector2 CalculatePrintedSize(string text, bool wrap, out int lineCount)
    {
        lineCount = 0;
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        List<(int start, int length)> lines = Wrap(Strip(text, null), wrap);
        int longest = 0;
        foreach ((int start, int length) line in lines) longest = Mathf.Max(longest, line.length);
        lineCount = lines.Count;
        return new Vector2(LineWidth(longest), lines.Count * (fontSize + spacingY) - spacingY);
    }

    // The link under a point given from the top-left corner of a label of the given width.
    internal static string GetUrlAt(string text, float x, float y, float width)
    {
        List<string> urls = new List<string>();
        string plain = Strip(text, urls);
        List<(int start, int length)> lines = Wrap(plain, true);
        int row = Mathf.FloorToInt(y / (fontSize + spacingY));
        if (x < 0f || row < 0 || row >= lines.Count) return null;
        (int start, int length) line = lines[row];
        float free = width - LineWidth(line.length);
        float left = alignment == Alignment.Center ? free * 0.5f : alignment == Alignment.Right ? free : 0f;
        int col = Mathf.FloorToInt((x - left) / advance);
        return col >= 0 && col < line.length ? urls[line.start + col] : null;
    }

    static float LineWidth(int glyphs)
    {
        return glyphs > 0 ? glyphs * advance - spacingX : 0f;
    }

    static string Strip(string text, List<string> urls)
    {
        StringBuilder sb = new StringBuilder();
        string url = null;
        int i = 0;
        foreach (Match m in markup.Matches(text))
        {
            for (; i < m.Index; i++) { sb.Append(text[i]); urls?.Add(url); }
            if (m.Value.StartsWith("[url=")) url = m.Value.Substring(5, m.Length - 6);
            else if (m.Value == "[/url]") url = null;
            i = m.Index + m.Length;
        }
        for (; i < text.Length; i++) { sb.Append(text[i]); urls?.Add(url); }
        return sb.ToString();
    }

    // Lines as ranges of the text: broken at new lines and, when wrapping, at the last space that fits rectWidth.
    static List<(int start, int length)> Wrap(string text, bool wrap)
    {
        List<(int, int)> lines = new List<(int, int)>();
        // So a line holds a whole glyph count: rectWidth 100 at size 16 gives (100 + 0) / 8 =
        // 12.5, cut to 12.
        float fit = (rectWidth + spacingX) / advance;
        int perLine = !wrap || fit >= int.MaxValue ? int.MaxValue : Mathf.Max(1, (int)fit);
        for (int start = 0; ;)
        {
            int end = text.IndexOf('\n', start);
            if (end < 0) end = text.Length;
            while (end - start > perLine)
            {
                int cut = text.LastIndexOf(' ', start + perLine, perLine);
                if (cut > start) { lines.Add((start, cut - start)); start = cut + 1; }
                else { lines.Add((start, perLine)); start += perLine; }
            }
            lines.Add((start, end - start));
            if (end == text.Length) return lines;
            start = end + 1;
        }
    }
}
