/*
 * Stores a reusable mesh vertex: its position, color code, normal, texture UV, and lists of the
 * meshes and indices that refer to it. Set reinitializes an existing instance so that VertexPool
 * can recycle it. The equality and ordering helpers compare position and then UV, one component at
 * a time within a tolerance, and ignore color and normal.
 */
using System.Collections.Generic;
using UnityEngine;

public class Vertex
{
    public List<IMesh> refIMeshList;
    public List<int> refVertexIndexList;
    public int colorCode;
    public Vector3 normal;
    public Vector2 textureUV;
    public Vector3 v;

    public Vertex()
    {
        refIMeshList = new List<IMesh>();
        refVertexIndexList = new List<int>();
        // (-1, -1) is the default UV, and Set restores it.
        textureUV = -1 * Vector2.one;
    }

    public Vertex(ref Vector3 v, int colorCode) : this()
    {
        this.v = v;
        this.colorCode = colorCode;
    }

    /// <summary>
    /// Returns this, so a pooled instance can be reset and handed out in one expression.
    /// </summary>
    public Vertex Set(ref Vector3 v, int colorCode)
    {
        this.v = v;
        this.colorCode = colorCode;
        this.textureUV = -1 * Vector2.one;
        refVertexIndexList.Clear();
        refIMeshList.Clear();

        return this;
    }

    /// <summary>
    /// True when all five components, position x, y, z and UV x, y, differ by at most precision.
    /// </summary>
    public bool isEqual(ref Vertex other, float precision = 0.001f)
    {
        if (!FastApproximately(v.x, other.v.x, precision))
            return false;
        if (!FastApproximately(v.y, other.v.y, precision))
            return false;
        if (!FastApproximately(v.z, other.v.z, precision))
            return false;
        if (!FastApproximately(textureUV.x, other.textureUV.x, precision))
            return false;
        if (!FastApproximately(textureUV.y, other.textureUV.y, precision))
            return false;

        return true;
    }

    public static bool isEqual(Vector3 a, Vector3 b, float precision = 0.001f)
    {
        if (!FastApproximately(a.x, b.x, precision))
            return false;
        if (!FastApproximately(a.y, b.y, precision))
            return false;
        if (!FastApproximately(a.z, b.z, precision))
            return false;

        return true;
    }

    public static bool FastApproximately(float a, float b, float threshold = 0.001f)
    {
        return Mathf.Abs(a - b) <= threshold;
    }

    /// <summary>
    /// Returns 0 when the values are within threshold, otherwise the sign of a - b. With 0.001,
    /// FastCompare(1.0005, 1) is 0 and FastCompare(1.002, 1) is 1.
    /// </summary>
    public static int FastCompare(float a, float b, float threshold = 0.001f)
    {
        if (Mathf.Abs(a - b) > threshold)
        {
            if (a - b >= 0)
                return 1;
            else
                return -1;
        }

        return 0;
    }

    /// <summary>
    /// Orders by x, y, z, then UV x and y, returning the first nonzero FastCompare result.
    /// </summary>
    public int compare(ref Vertex other, float precision = 0.001f)
    {
        int result = FastCompare(v.x, other.v.x, precision);
        if (result != 0)
            return result;
        result = FastCompare(v.y, other.v.y, precision);
        if (result != 0)
            return result;
        result = FastCompare(v.z, other.v.z, precision);
        if (result != 0)
            return result;
        result = FastCompare(textureUV.x, other.textureUV.x, precision);
        if (result != 0)
            return result;
        result = FastCompare(textureUV.y, other.textureUV.y, precision);
        if (result != 0)
            return result;

        return 0;
    }

    /// <summary>
    /// Negates each component of normal.
    /// </summary>
    public void InvertUV()
    {
        normal.x *= -1;
        normal.y *= -1;
        normal.z *= -1;
    }

    public string stringInDetail()
    {
        return string.Format("({0:f4}, {1:f4}, {2:f4})", v.x, v.y, v.z);
    }

    public static string stringInDetail(ref Vector3 v)
    {
        return string.Format("({0:f4}, {1:f4}, {2:f4})", v.x, v.y, v.z);
    }

}
