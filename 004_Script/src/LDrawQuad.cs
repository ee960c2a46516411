#if UNITY_EDITOR || UNITY_STANDALONE
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

#endif
using Unity.Profiling;
using Script.LDrawFiles;
using Script.Supports;

public class LDrawQuad : LDrawPrimitive
{
    public const float UVsPrecision = 1e-07f;
    #region fields

    private bool          m_hasUV    = false;
    private Vector2[]     m_uvs      = null;

    #endregion
#if UNITY_EDITOR || UNITY_STANDALONE
    #region c'tor

    public LDrawQuad()
    {
        vertices = new Vector3[4];
    }

    public LDrawQuad(LDrawQuad original) : base(original)
    {
        m_hasUV = original.m_hasUV;
        if (original.m_uvs != null)
        {
            m_uvs = new Vector2[original.m_uvs.Length];
            for (var i = 0; i < m_uvs.Length; ++i)
            {
                m_uvs[i] = original.m_uvs[i];
            }
        }
    }

    #endregion
    public Vector2[] UVs => m_uvs;
    public bool HasUV
    {
        get { return m_hasUV;}
    }

    public override bool initWithLine(ReadOnlySpan<char> line)
    {
        using var _ = s_InitWithLineMarker.Auto();
        if (line.IsEmptyOrNull())
        {
            return false;
        }

        ReadOnlySpan<char> colorCodeString = Script.LDrawFiles.LDrawLineParsingTool.ParseLDrawColor (line, out int stringIndex, ' ');
        colorCode = StudioColor.parseColorCodeFromString(colorCodeString.ToString());

        Script.LDrawFiles.LDrawLineParsingTool.ParseVector3 (line, stringIndex, out stringIndex, out Vector3 point1, ' ', float.NaN);
        Script.LDrawFiles.LDrawLineParsingTool.ParseVector3 (line, stringIndex, out stringIndex, out Vector3 point2, ' ', float.NaN);
        Script.LDrawFiles.LDrawLineParsingTool.ParseVector3 (line, stringIndex, out stringIndex, out Vector3 point3, ' ', float.NaN);
        Script.LDrawFiles.LDrawLineParsingTool.ParseVector3 (line, stringIndex, out stringIndex, out Vector3 point4, ' ', float.NaN);
        vertices[0] = new Vector3(point4.x, point4.y, -point4.z);
        vertices[1] = new Vector3(point3.x, point3.y, -point3.z);
        vertices[2] = new Vector3(point2.x, point2.y, -point2.z);
        vertices[3] = new Vector3(point1.x, point1.y, -point1.z);

        if (stringIndex < line.Length)
        {
            LDrawLineParsingTool.ParseVector2 (line, stringIndex, out stringIndex, out Vector2 uvCoord1, ' ', UVsPrecision);
            LDrawLineParsingTool.ParseVector2 (line, stringIndex, out stringIndex, out Vector2 uvCoord2, ' ', UVsPrecision);
            LDrawLineParsingTool.ParseVector2 (line, stringIndex, out stringIndex, out Vector2 uvCoord3, ' ', UVsPrecision);
            LDrawLineParsingTool.ParseVector2 (line, stringIndex, out stringIndex, out Vector2 uvCoord4, ' ', UVsPrecision);
            m_uvs = new Vector2[4];
            m_uvs[0] = new Vector2(uvCoord4.x, uvCoord4.y);
            m_uvs[1] = new Vector2(uvCoord3.x, uvCoord3.y);
            m_uvs[2] = new Vector2(uvCoord2.x, uvCoord2.y);
            m_uvs[3] = new Vector2(uvCoord1.x, uvCoord1.y);
            m_hasUV = true;
        }

        var v1v2 = vertices[1] - vertices[0];
        var v1v4 = vertices[3] - vertices[0];
        var v3v4 = vertices[3] - vertices[2];
        var v3v2 = vertices[1] - vertices[2];

        var v4v1 = vertices[0] - vertices[3];
        var v4v3 = vertices[2] - vertices[3];

        var res1 = Vector3.Cross(v1v2, v1v4);
        var res2 = Vector3.Cross(v3v4, v3v2);
        var res3 = Vector3.Cross(v4v1, v4v3);
        if (Vector3.Dot(res1, res3) < 0)
        {
            (vertices[2], vertices[3]) = (vertices[3], vertices[2]);
        }
        else if (Vector3.Dot(res2, res3) < 0)
        {
            (vertices[1], vertices[2]) = (vertices[2], vertices[1]);
        }

        return true;
    }

    public override void invert()
    {
        var temp = vertices[3];
        vertices[3] = vertices[0];
        vertices[0] = temp;

        temp = vertices[2];
        vertices[2] = vertices[1];
        vertices[1] = temp;

        if (m_uvs != null)
        {
            (m_uvs[0], m_uvs[3]) = (m_uvs[3], m_uvs[0]);
            (m_uvs[1], m_uvs[2]) = (m_uvs[2], m_uvs[1]);
        }
    }

    public override void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        string colorS = colorCode + "";
        if(withBLId)
        {
            colorS = ColorLibrary.Instance.GetBLColorIdFromLDrawId (colorCode) + "";
        }

        //< 0 is the direct color
        if(colorCode < 0)
        {
            colorS =  "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }

        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "4 {0} " +      "{1:f3} {2:f3} {3:f3} " +
                                                   "{4:f3} {5:f3} {6:f3} " +
                                                   "{7:f3} {8:f3} {9:f3} " +
                                                   "{10:f3} {11:f3} {12:f3}",
                                                    colorS,

                                                    vertices[3].x, vertices[3].y, -vertices[3].z, 
                                                    vertices[2].x, vertices[2].y, -vertices[2].z,
                                                    vertices[1].x, vertices[1].y, -vertices[1].z,
                                                    vertices[0].x, vertices[0].y, -vertices[0].z
                                                    );
        if (m_hasUV)
        {
            stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0:f3} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3}",
                                                    m_uvs[3].x, m_uvs[3].y,
                                                    m_uvs[2].x, m_uvs[2].y,
                                                    m_uvs[1].x, m_uvs[1].y,
                                                    m_uvs[0].x, m_uvs[0].y);
        }
    }

    private static readonly ProfilerMarker s_InitWithLineMarker = new ProfilerMarker($"LDrawQuad.InitWithLine");
#endif
}
