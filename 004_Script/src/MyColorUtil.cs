/*
 * Converts a Color to and from colon-joined "r:g:b:a" text. Both parsers give white when the text
 * does not split into exactly four parts, and only the Try form also catches number-format errors.
 */
using UnityEngine;

public class MyColorUtil
{
    public static string ColorToString(Color color)
    {
        // Floats are formatted with the current culture, so (1, 0.5, 0, 1) becomes "1:0.5:0:1".
        return color.r + ":" + color.g + ":" + color.b + ":" + color.a;
    }

    public static Color ParseStringToColor(string colorString)
    {
        var components = colorString.Split(':');
        if (components.Length != 4) return Color.white;

        return new Color(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]),
            float.Parse(components[3]));
    }

    public static bool TryParseStringToColor(string colorString, out Color color)
    {
        color = Color.white;
        var components = colorString.Split(':');
        if (components.Length != 4) return false;

        try
        {
            color = new Color(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]),
                float.Parse(components[3]));
            return true;
        }
        catch {}

        return false;
    }
}
