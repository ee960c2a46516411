/*
 * Converts a Vector3 to and from space-separated "x y z" text. Parsing gives Vector3.zero unless
 * there are exactly three parts, and float.Parse errors are not caught.
 */
using UnityEngine;

public class Vector3Utility
{
    public static Vector3 parstString(string str)
    {
        var components = str.Split(' ');
        if (components.Length != 3) return Vector3.zero;

        return new Vector3(float.Parse(components[0]), float.Parse(components[1]), float.Parse(components[2]));
    }

    public static string getString(Vector3 pos)
    {
        return pos.x + " " + pos.y + " " + pos.z;
    }
}
