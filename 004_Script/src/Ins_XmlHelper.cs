using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Attribute reading for the instruction data: a missing or unreadable attribute gives the default.
/// Numbers use the current culture, as the data classes write them.
/// </summary>
public static class Ins_XmlHelper
{
    public static bool GetBool(this XmlElement e, string name, bool def) => bool.TryParse(e.GetAttribute(name), out var v) ? v : def;
    public static int GetInt(this XmlElement e, string name, int def) => int.TryParse(e.GetAttribute(name), out var v) ? v : def;
    public static long GetLong(this XmlElement e, string name, long def) => long.TryParse(e.GetAttribute(name), out var v) ? v : def;
    public static float GetFloat(this XmlElement e, string name, float def) => float.TryParse(e.GetAttribute(name), out var v) ? v : def;
    public static Color GetColor(this XmlElement e, string name, Color def) => MyColorUtil.TryParseStringToColor(e.GetAttribute(name), out var v) ? v : def;
    public static T GetEnum<T>(this XmlElement e, string name, T def) where T : struct => Enum.TryParse(e.GetAttribute(name), out T v) ? v : def;

    public static Vector4 GetVector(this XmlElement e, string name, Vector4 def)
    {
        var comps = e.GetAttribute(name).Split(' ');
        var v = def;
        for (int i = 0; i < comps.Length && i < 4; i++)
        {
            if (!float.TryParse(comps[i], out var f))
                return def;
            v[i] = f;
        }
        return v;
    }

    public static Rect GetRect(this XmlElement e, string name, Rect def)
    {
        var v = e.GetVector(name, new Vector4(def.x, def.y, def.width, def.height));
        return new Rect(v.x, v.y, v.z, v.w);
    }

    public static string ToAttribute(Rect r) => $"{r.x} {r.y} {r.width} {r.height}";
    public static string ToAttribute(Vector3 v) => $"{v.x} {v.y} {v.z}";
}
