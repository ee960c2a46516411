using System.Globalization;
using UnityEngine;

/// <summary>
/// Number and point helpers for writing POV-Ray scenes. Point comparisons take an epsilon; an
/// epsilon of 0 compares exactly.
/// </summary>
public static class PovHelper
{
    /// <summary>
    /// At most the given decimals, without trailing zeros, always with a dot: 1.50 gives "1.5".
    /// </summary>
    public static string floatToString(float value, int precision)
    {
        string result = value.ToString("F" + precision, CultureInfo.InvariantCulture);
        if (result.Contains("."))
            result = result.TrimEnd('0').TrimEnd('.');
        return result == "-0" ? "0" : result;
    }

    public static string vectorToString(Vector3 v)
    {
        return "<" + floatToString(v.x, 6) + "," + floatToString(v.y, 6) + "," + floatToString(v.z, 6) + ">";
    }

    /// <summary>
    /// Orders by x, then y, then z; components closer than epsilon count as equal.
    /// </summary>
    public static int comparePoints(Vector3 point1, Vector3 point2, float epsilon, float invEpsilon)
    {
        for (int i = 0; i < 3; i++)
        {
            float diff = point1[i] - point2[i];
            if (Mathf.Abs(diff) > epsilon)
                return diff < 0 ? -1 : 1;
        }
        return 0;
    }

    public static bool vEq(Vector3 point1, Vector3 point2, float epsilon, float invEpsilon)
    {
        return comparePoints(point1, point2, epsilon, invEpsilon) == 0;
    }

    /// <summary>
    /// Rounds each component to a whole multiple of epsilon; invEpsilon is 1 / epsilon.
    /// </summary>
    public static Vector3 epRound(Vector3 point, float epsilon, float invEpsilon)
    {
        if (epsilon == 0f)
            return point;
        return new Vector3(Mathf.Round(point.x * invEpsilon) * epsilon, Mathf.Round(point.y * invEpsilon) * epsilon, Mathf.Round(point.z * invEpsilon) * epsilon);
    }

    /// <summary>
    /// A normal pointing away from the current one is to be flipped before it is stored.
    /// </summary>
    public static bool shouldFlipNormal(Vector3 normal, Vector3 currentNormal)
    {
        return Vector3.Dot(normal, currentNormal) < 0f;
    }
}
