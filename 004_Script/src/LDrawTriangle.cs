/*
 * Holds one LDraw triangle (line type 3) and an optional set of three texture coordinates, which
 * it reads from a text line and writes back. initWithLine negates z and reverses the corner order
 * on the way in. writeToBuilder undoes both on the way out, so a triangle that is read and written
 * again keeps its original corner order. invert and the copy constructor keep each UV paired with
 * the same corner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Script.Supports;
using UnityEngine;
using static Script.LDrawFiles.LDrawLineParsingTool;

public class LDrawTriangle : LDrawPrimitive
{
    /// <summary>
    /// Set only after initWithLine has read all three UV pairs; invert and writeToBuilder touch
    /// m_uvs only when this is true.
    /// </summary>
    private bool m_hasUV = false;
    private Vector2[] m_uvs;

    /// <summary>
    /// Passed as the precision argument when corner coordinates are parsed; UVs use the finer
    /// UVsPrecision instead.
    /// </summary>
    public const float VerticesPrecision = 0.00001f;
    public const float UVsPrecision = 0.0000001f;

    public LDrawTriangle():base()
    {
        vertices = new Vector3[3];
    }

    /// <summary>
    /// The UV array is copied element by element, so inverting the copy does not reorder the
    /// original's UVs.
    /// </summary>
    public LDrawTriangle(LDrawTriangle original):base(original)
    {
        m_hasUV = original.m_hasUV;
        if (original.m_uvs != null)
        {
            m_uvs = new Vector2[original.m_uvs.Length];
            for (int i = 0; i < m_uvs.Length; ++i)
            {
                m_uvs[i] = original.m_uvs[i];
            }
        }
    }

    public Vector2[] UVs => m_uvs;

    public bool HasUV => m_hasUV;
    
    private static readonly Unity.Profiling.ProfilerMarker s_InitWithLineMarker =
        new Unity.Profiling.ProfilerMarker("LDrawTriangle.InitWithLine");

    /// <summary>
    /// Returns false only for an empty line; otherwise it fills vertices and, if text remains after
    /// the third corner, the UVs.
    /// </summary>
    public override bool initWithLine(ReadOnlySpan<char> line) {
        using var profilerMaker = s_InitWithLineMarker.Auto();
        if (line.IsEmptyOrNull()) {
            return false;
        }
        //sub color type: 3
        var readOnlySpan = ParseLDrawColor(line, out int nextStartIndex);
        colorCode = StudioColor.parseColorCodeFromString(readOnlySpan.ToString());
        //v0
        Vector3 v0;
        Vector3 v1;
        Vector3 v2;
        ParseVector3(line, nextStartIndex, out nextStartIndex, out v0, precision: VerticesPrecision);
        //v1
        ParseVector3(line, nextStartIndex, out nextStartIndex, out v1, precision: VerticesPrecision);
        //v2
        ParseVector3(line, nextStartIndex, out nextStartIndex, out v2, precision: VerticesPrecision);
        // Negating z mirrors the triangle, which would flip its winding, and storing the corners
        // in reverse order flips it back. For corners (0,0,0), (1,0,0), (0,1,0), vertices becomes
        // (0,1,0), (1,0,0), (0,0,0) with each z negated.
        vertices[0] = new Vector3(v2.x, v2.y, -v2.z);
        vertices[1] = new Vector3(v1.x, v1.y, -v1.z);
        vertices[2] = new Vector3(v0.x, v0.y, -v0.z);
        // A line that ends after nine coordinates has no UVs, and m_hasUV keeps its previous
        // value.
        if (nextStartIndex >= line.Length) {
            return true;
        }
        Vector2 uv0;
        Vector2 uv1;
        Vector2 uv2;
        //uv0
        ParseVector2(line, nextStartIndex, out nextStartIndex, out uv0, precision: UVsPrecision);
        //uv1
        ParseVector2(line, nextStartIndex, out nextStartIndex, out uv1, precision: UVsPrecision);
        //uv2
        ParseVector2(line, nextStartIndex, out nextStartIndex, out uv2, precision: UVsPrecision);
        // The UVs are reversed the same way as the corners, so each one stays with its corner.
        m_uvs = new Vector2[3];
        m_uvs[0] = new Vector2(uv2.x, uv2.y);
        m_uvs[1] = new Vector2(uv1.x, uv1.y);
        m_uvs[2] = new Vector2(uv0.x, uv0.y);
        m_hasUV = true;
        return true;
    }

    /// <summary>
    /// Swapping the first and last corners reverses the winding. On a textured triangle the UVs
    /// are swapped the same way, so they stay paired with their corners.
    /// </summary>
    public override void invert() {
        Vector3 temp = vertices[2];
        vertices[2] = vertices[0];
        vertices[0] = temp;
        if (m_hasUV) {
            Vector2 tempUV = m_uvs[2];
            m_uvs[2] = m_uvs[0];
            m_uvs[0] = tempUV;
        }
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        //NOTE: colorCode must be Ldraw color code.
        string code = colorCode.ToString();
        // With withBLId set, the LDraw code is replaced by the matching BL id.
        if(withBLId){
            code = ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode).ToString();
        }
        // This check runs after the withBLId branch, so a negative code is written as a
        // 0x2-prefixed RGB hex string even when withBLId is set.
        if(colorCode < 0)
        {
            // Studio Assort Color
            code = "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString();
        }
        // Reverses the corner order and negates z again, which undoes initWithLine; for the
        // example above, the output lists 0 0 0, then 1 0 0, then 0 1 0. Values are rounded to
        // three decimals in the invariant culture, so the decimal separator is always a point.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "3 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3}",
            code,
            vertices[2].x, vertices[2].y, -vertices[2].z,
            vertices[1].x, vertices[1].y, -vertices[1].z,
            vertices[0].x, vertices[0].y, -vertices[0].z);
        if (m_hasUV) {
            stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0:f3} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3}",
                m_uvs[2].x, m_uvs[2].y,
                m_uvs[1].x, m_uvs[1].y,
                m_uvs[0].x, m_uvs[0].y);
        }
    }

}
