/*
 * Turns one texture description line into a projected texture, packs its image into a shared atlas
 * and gives mesh vertices UVs that point into it. A full line carries a placement matrix, a
 * rectangle in the texture's own frame and a base64 image; a short line carries only an image, for
 * meshes that already have UVs. The expected order is Create, InitMatrixWithTargetPartMatrix,
 * CalculateTotalTextureSize, optionally Resize, ApplyToAtlas, then AssignUVToMeshInfo. The later
 * steps read state set by the earlier ones: the box extents and matrices, the decoded texture and
 * the atlas UV rectangle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Studio.Common;

public class LDrawTextureInfo
{
    public const string PE_TEX_INFO = "0 PE_TEX_INFO";
    /// <summary>
    /// Prefix of a line of space-separated integers read by ParsePath.
    /// </summary>
    public const string PE_TEX_PATH = "0 PE_TEX_PATH";
    public const string PE_TEX_NEXT_INFO_SHEAR = "0 PE_TEX_NEXT_SHEAR";

    /// <summary>
    /// Seed faces must face TextureNormal by at least this dot product; faces reached by growth
    /// only need a positive one.
    /// </summary>
    const float Eps = 0.001f;
    /// <summary>
    /// Border added on each side of the image in the atlas, as a fraction of its size.
    /// </summary>
    const float PaddingRate = 0.05f;
    /// <summary>
    /// In the texture frame a face counts as facing the texture when its normal has a positive dot
    /// product with this down vector.
    /// </summary>
    static Vector3 TextureNormal = Vector3.down;

    /// <summary>
    /// Maps the texture frame into part space; the inverse takes vertices into a frame where the
    /// box is centred on the origin with half-size m_boxExtents.
    /// </summary>
    Matrix4x4 m_matrix;
    Matrix4x4 m_matrixInverse;
    Vector3 m_boxExtents;

    /// <summary>
    /// Set when the line has fewer than 17 fields; then the existing UVs are only rescaled into the
    /// atlas.
    /// </summary>
    public bool m_isForUVMapped;

    Texture2D m_texture;
    public Texture2D Tex { get { return m_texture; } }
    /// <summary>
    /// Encoded image, decoded later by CalculateTotalTextureSize.
    /// </summary>
    byte[] m_textureImgData;

    /// <summary>
    /// Rectangle on the texture frame's x and z axes that spans the whole image; GetUV divides by
    /// m_pointDiff.
    /// </summary>
    Vector2 m_pointMin;
    Vector2 m_pointMax;
    Vector2 m_pointDiff;

    /// <summary>
    /// The image's UV rectangle inside the atlas, excluding padding; written by ApplyToAtlas.
    /// </summary>
    Vector2 m_atlasMinUV;
    Vector2 m_atlasMaxUV;
    Vector2 m_atlasDiffUV;
    /// <summary>
    /// Example: width 200 gives round(10) = 10 pixels; width 8 gives round(0.4) = 0, raised to 1.
    /// </summary>
    int PaddingX { get { return m_texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(m_texture.width * PaddingRate)); } }
    int PaddingY { get { return m_texture == null ? 1 : Mathf.Max(1, Mathf.RoundToInt(m_texture.height * PaddingRate)); } }

    LDrawTextureInfo()
    {
        m_texture = null;
    }

    /// <summary>
    /// The instance is returned whether or not InitWithLine succeeded.
    /// </summary>
    public static LDrawTextureInfo Create(string line)
    {
        var info = new LDrawTextureInfo();
        info.InitWithLine(line);
        return info;
    }

    /// <summary>
    /// Returns null on null or empty input, or when any token fails to parse as an integer; "0
    /// PE_TEX_PATH 3 1" gives [3, 1].
    /// </summary>
    public static int[] ParsePath(string line)
    {
        if (string.IsNullOrEmpty(line))
        {
            return null;
        }

        if (line.StartsWith(PE_TEX_PATH))
        {
            // The extra character skips the space after the prefix.
            line = line.Substring(PE_TEX_PATH.Length + 1);
        }
        line.Trim();

        try
        {
            // Splitting on single spaces turns a doubled space into an empty token, which makes
            // int.Parse throw.
            var values = line.Split(' ');
            var result = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = int.Parse(values[i]);
            }
            return result;
        }
        catch
        {
            Debug.Log("PE_TEX_PATH parse error");
        }
        return null;
    }

    /// <summary>
    /// Returns false on empty input or any parse exception, leaving the fields set so far in place.
    /// </summary>
    bool InitWithLine(string line)
    {
        if (string.IsNullOrEmpty(line))
        {
            return false;
        }

        if (line.StartsWith(PE_TEX_INFO))
        {
            line = line.Substring(PE_TEX_INFO.Length + 1);
        }
        line.Trim();

        try
        {
            var values = line.Split(' ');
            if (values.Length < 17)
            {
                if (values.Length == 0)
                {
                    return false;
                }

                // Short form: only the first token is used, as the base64 image.
                m_textureImgData = Convert.FromBase64String(values[0]);
                m_isForUVMapped = true;

                return true;
            }

            // Values 0–2 are the translation and 3–11 the 3×3 part by rows. Negating z translation
            // and every entry that mixes z with x or y equals conjugating by a z mirror.
            var matrix = new Matrix4x4();
            // ldraw library position 0.000 ldu， 1ldu = 0.4mm
            matrix.m03 = LDrawPrimitive.parseFloat(values[0], 0.001f * 0.01f);  // Mm/LDU * Unity Scene Scale
            matrix.m13 = LDrawPrimitive.parseFloat(values[1], 0.001f * 0.01f);  // Mm/LDU * Unity Scene Scale
            matrix.m23 = -LDrawPrimitive.parseFloat(values[2], 0.001f * 0.01f); // Mm/LDU * Unity Scene Scale

            matrix.m00 = float.Parse(values[3], CultureInfo.InvariantCulture);
            matrix.m01 = float.Parse(values[4], CultureInfo.InvariantCulture);
            matrix.m02 = -float.Parse(values[5], CultureInfo.InvariantCulture);

            matrix.m10 = float.Parse(values[6], CultureInfo.InvariantCulture);
            matrix.m11 = float.Parse(values[7], CultureInfo.InvariantCulture);
            matrix.m12 = -float.Parse(values[8], CultureInfo.InvariantCulture);

            matrix.m20 = -float.Parse(values[9], CultureInfo.InvariantCulture);
            matrix.m21 = -float.Parse(values[10], CultureInfo.InvariantCulture);
            matrix.m22 = float.Parse(values[11], CultureInfo.InvariantCulture);

            matrix.m30 = 0;
            matrix.m31 = 0;
            matrix.m32 = 0;
            matrix.m33 = 1;

            // The rectangle bounds get the same scaling as the translation.
            m_pointMin = Vector2.zero;
            m_pointMax = Vector2.zero;
            m_pointMin.x = LDrawPrimitive.parseFloat(values[12], 0.001f * 0.01f);
            m_pointMin.y = LDrawPrimitive.parseFloat(values[13], 0.001f * 0.01f);
            m_pointMax.x = LDrawPrimitive.parseFloat(values[14], 0.001f * 0.01f);
            m_pointMax.y = LDrawPrimitive.parseFloat(values[15], 0.001f * 0.01f);

            m_pointDiff = m_pointMax - m_pointMin;
            // A unit box until InitMatrixWithTargetPartMatrix moves the matrix scale into the
            // extents.
            m_boxExtents = 0.5f * Vector3.one;

            m_matrix = matrix;
            m_matrixInverse = matrix.inverse;

            // Token 16 is the image; later tokens are ignored.
            m_textureImgData = Convert.FromBase64String(values[16]);
        }
        catch
        {
            Debug.Log("PE_TEX_INFO parse error");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Expects a point in the texture frame. Example: min (0,0), diff (2,4), x=1, z=1 give
    /// (0.5,0.25); with atlas min (0.1,0.2) and diff (0.4,0.5) the result is (0.3,0.325).
    /// </summary>
    Vector2 GetUV(Vector3 point)
    {
        var uv = Vector2.zero;
        var uvInTriangle = (Vector2)Vector3.zero;
        uvInTriangle.x = (point.x - m_pointMin.x) / m_pointDiff.x;
        uvInTriangle.y = (point.z - m_pointMin.y) / m_pointDiff.y;

        uv.x = m_atlasMinUV.x + uvInTriangle.x * m_atlasDiffUV.x;
        uv.y = m_atlasMinUV.y + uvInTriangle.y * m_atlasDiffUV.y;
        return uv;
    }

    /// <summary>
    /// Each vertex is moved into the texture frame once and cached. Faces inside the box seed a set
    /// that then grows across connected faces, and only the collected vertices get UVs. vertexList
    /// must hold each Vertex once, because Dictionary.Add throws on a repeat.
    /// </summary>
    public void AssignUVToMeshInfo(LDrawTextureMeshInfo meshInfo, bool isInverted, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet, bool useMainPool)
    {
        if (m_isForUVMapped)
        {
            AssignNewUVToUVMappedMeshInfo(meshInfo, textureAssignedUVMappedMeshInfoSet);
            return;
        }

        var assignedVertexSet = new HashSet<Vertex>();
        var assignedFaceSet = new HashSet<Face>();
        var vertexToVectorDic = new Dictionary<Vertex, Vector3>();
        foreach (var v in meshInfo.vertexList)
            vertexToVectorDic.Add(v, m_matrixInverse.MultiplyPoint3x4(v.v));

        CollectVerticesInBoxExtents(meshInfo, isInverted, vertexToVectorDic, assignedVertexSet, assignedFaceSet);
        // Growth can split shared vertices. The copies carry the faces that were turned away and
        // are not in assignedVertexSet, so those faces keep their old UVs.
        CollectConnectVertices(meshInfo, isInverted, vertexToVectorDic, assignedVertexSet, assignedFaceSet, useMainPool);

        foreach (var v in assignedVertexSet)
            v.textureUV = GetUV(vertexToVectorDic[v]);
    }

    /// <summary>
    /// Walks the child tree. A vertex with a negative UV coordinate is left unchanged. Example: uv
    /// (0.5,0.5), atlas min (0.25,0), diff (0.5,0.5) give (0.5,0.25). Each call rescales again, so
    /// a mesh should pass through once.
    /// </summary>
    void AssignNewUVToUVMappedMeshInfo(LDrawTextureMeshInfo meshInfo, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet)
    {
        if (meshInfo.hasUV)
        {
            foreach (var v in meshInfo.vertexList)
            {
                if (v.textureUV.x >= 0 && v.textureUV.y >= 0)
                {
                    v.textureUV = Vector2.Scale(v.textureUV, m_atlasDiffUV) + m_atlasMinUV;
                }
            }
            // Records that the mesh got atlas UVs; meshes without UVs are skipped, but their
            // children are still visited.
            textureAssignedUVMappedMeshInfoSet.Add(meshInfo);
        }

        foreach (var child in meshInfo.childList)
            AssignNewUVToUVMappedMeshInfo(child, textureAssignedUVMappedMeshInfoSet);
    }

    /// <summary>
    /// Reads only the first three indexes, so faces are treated as triangles. isInverted reverses
    /// the winding, which flips the normal. triangle is in the texture frame in winding order,
    /// vertices in stored order. A degenerate triangle normalises to zero and fails both tests.
    /// </summary>
    bool CheckFaceNormalWithTextureNormal(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic,
                                          Face face, bool forConnected, out Vector3[] triangle, out Vertex[] vertices)
    {
        triangle = new Vector3[3];
        vertices = new Vertex[3];
        vertices[0] = meshInfo.vertexList[face.vertexIndexes[0]];
        vertices[1] = meshInfo.vertexList[face.vertexIndexes[1]];
        vertices[2] = meshInfo.vertexList[face.vertexIndexes[2]];

        if (isInverted)
        {
            triangle[0] = vertexToVectorDic[vertices[2]];
            triangle[1] = vertexToVectorDic[vertices[1]];
            triangle[2] = vertexToVectorDic[vertices[0]];
        }
        else
        {
            triangle[0] = vertexToVectorDic[vertices[0]];
            triangle[1] = vertexToVectorDic[vertices[1]];
            triangle[2] = vertexToVectorDic[vertices[2]];
        }

        var n = Vector3.Cross(triangle[1] - triangle[0], triangle[2] - triangle[1]);
        n.Normalize();

        if (forConnected)
        {
            if (Vector3.Dot(n, TextureNormal) <= 0) return false;
        }
        else
        {
            if (Vector3.Dot(n, TextureNormal) < Eps) return false;
        }
        return true;
    }

    /// <summary>
    /// Seeds: faces not yet textured that face the texture and overlap the box.
    /// </summary>
    void CollectVerticesInBoxExtents(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic,
                                     HashSet<Vertex> vertexSet, HashSet<Face> faceSet)
    {
        foreach (Face face in meshInfo.faceList)
        {
            if (IsUVOfFaceAlreadyAssigned(meshInfo.vertexList, face)) continue;

            if (!CheckFaceNormalWithTextureNormal(meshInfo, isInverted, vertexToVectorDic, face, false, out var triangle, out var vertices))
                continue;

            if (!IsIntersecting(triangle)) continue;

            faceSet.Add(face);
            vertexSet.Add(vertices[0]);
            vertexSet.Add(vertices[1]);
            vertexSet.Add(vertices[2]);
        }
    }

    /// <summary>
    /// A vertex counts as textured only when its u is strictly positive.
    /// </summary>
    bool IsUVOfFaceAlreadyAssigned(List<Vertex> vertexList, Face face)
    {
        foreach (var index in face.vertexIndexes)
        {
            if (vertexList[index].textureUV.x > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Breadth-first flood across faces that share vertices. Each round visits the frontier,
    /// accepts faces that face the texture, and makes their unseen vertices the next frontier; it
    /// ends when a round adds none. At each visited vertex, rejected faces move to a duplicate
    /// vertex so they don't share its UV.
    /// </summary>
    void CollectConnectVertices(LDrawTextureMeshInfo meshInfo, bool isInverted, Dictionary<Vertex, Vector3> vertexToVectorDic,
                                HashSet<Vertex> vertexSet, HashSet<Face> faceSet, bool useMainPool)
    {
        var newVertexSet = new HashSet<Vertex>();
        var prevVertexList = new List<Vertex>(vertexSet);
        var notProperFaceList = new List<Face>();

        while (prevVertexList.Count > 0)
        {
            foreach (var vertex in prevVertexList)
            {
                foreach (var mesh in vertex.refIMeshList)
                {
                    Face face = mesh as Face;
                    // Skipping collected faces also keeps the flood from revisiting them.
                    if (IsUVOfFaceAlreadyAssigned(meshInfo.vertexList, face) || faceSet.Contains(face))
                        continue;

                    if (CheckFaceNormalWithTextureNormal(meshInfo, isInverted, vertexToVectorDic, face, true, out var triangle, out var vertices))
                    {
                        faceSet.Add(face);
                        foreach (var v in vertices)
                        {
                            if (!vertexSet.Contains(v))
                            {
                                newVertexSet.Add(v);
                            }
                        }
                    }
                    else
                    {
                        notProperFaceList.Add(face);
                    }
                }

                if (notProperFaceList.Count > 0)
                {
                    // The copy has the same position and colour and is appended, so its index is
                    // the old count.
                    var newVertex = VertexPool.GetPool(useMainPool).GenerateVertex(ref vertex.v, vertex.colorCode);
                    var newIndex = meshInfo.vertexList.Count;
                    meshInfo.vertexList.Add(newVertex);
                    // Copies the cached texture-frame position so later lookups of the new vertex
                    // work.
                    vertexToVectorDic.Add(newVertex, vertexToVectorDic[vertex]);

                    foreach (var face in notProperFaceList)
                    {
                        // refIMeshList and refVertexIndexList run in parallel: the same index
                        // gives a face and the corner slot in it that points at this vertex. Both
                        // move to the copy, and the face's slot is repointed.
                        var vIndex = vertex.refIMeshList.IndexOf(face);
                        vertex.refIMeshList.RemoveAt(vIndex);

                        var arrayIndex = vertex.refVertexIndexList[vIndex];
                        vertex.refVertexIndexList.RemoveAt(vIndex);

                        face.ChangeVertexIndex(arrayIndex, newIndex);

                        newVertex.refIMeshList.Add(face);
                        newVertex.refVertexIndexList.Add(arrayIndex);
                    }
                    notProperFaceList.Clear();
                }
            }

            // The newly reached vertices become the next frontier.
            prevVertexList.Clear();
            foreach (var v in newVertexSet)
            {
                vertexSet.Add(v);
                prevVertexList.Add(v);
            }
            newVertexSet.Clear();
        }
    }

    /// <summary>
    /// Moves the scale of the combined matrix into the box extents, so the stored matrix keeps only
    /// rotation, translation and sign flips. Example: s = (2,-4,1) gives extents (1,2,0.5) and
    /// scale (1,-1,1). Each call replaces m_matrix with this rigid form, so a second call would see
    /// no scale.
    /// </summary>
    public void InitMatrixWithTargetPartMatrix(Matrix4x4 targetPartMatrix)
    {
        if (m_isForUVMapped)
        {
            return;
        }

        Matrix4x4Utility.GetTRS(targetPartMatrix * m_matrix, out var t, out var q, out var s);
        m_boxExtents = 0.5f * s;
        var scale = Vector3.one;
        if (s.x < 0)
        {
            scale.x = -1;
            m_boxExtents.x = -m_boxExtents.x;
        }
        if (s.y < 0)
        {
            scale.y = -1;
            m_boxExtents.y = -m_boxExtents.y;
        }
        if (s.z < 0)
        {
            scale.z = -1;
            m_boxExtents.z = -m_boxExtents.z;
        }

        var mat = Matrix4x4.TRS(t, q, scale);
        // Stored relative to the part, because mesh vertices are in part space.
        m_matrix = targetPartMatrix.inverse * mat;
        m_matrixInverse = m_matrix.inverse;
    }

    /// <summary>
    /// Decodes the image on the first call; LoadImage replaces the 2×2 placeholder size. Reports
    /// 0×0 when there is no image. Example: 100×60 gives padding 5 and 3, so 110×66.
    /// </summary>
    public void CalculateTotalTextureSize(out int width, out int height)
    {
        if (m_texture == null)
        {
            if (m_textureImgData == null)
            {
                width = 0;
                height = 0;
                return;
            }

            m_texture = new Texture2D(2, 2);
            m_texture.LoadImage(m_textureImgData);
            m_texture.wrapMode = TextureWrapMode.Repeat;
            m_texture.Apply(true);
        }

        width = m_texture.width + 2 * PaddingX;
        height = m_texture.height + 2 * PaddingY;
    }

    /// <summary>
    /// Scales by rendering into a temporary render target with point filtering and reading it back.
    /// ReadPixels reads the active target, so it runs before the target is cleared. Later padding
    /// is computed from the new size.
    /// </summary>
    public void Resize(int width, int height)
    {
        if (m_texture == null)
        {
            return;
        }

        m_texture.filterMode = FilterMode.Point;
        var tempTexture = new RenderTexture(width, height, 24);
        tempTexture.antiAliasing = 1;
        tempTexture.filterMode = FilterMode.Point;
        tempTexture.anisoLevel = 1;
        tempTexture.wrapMode = TextureWrapMode.Repeat;

        RenderTexture.active = tempTexture;
        Graphics.Blit(m_texture, tempTexture);

        var tex = new Texture2D(width, height, m_texture.format, true);
        tex.filterMode = FilterMode.Point;
        tex.anisoLevel = 1;
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        RenderTexture.active = null;
        tempTexture.Release();
        m_texture = tex;
    }

    /// <summary>
    /// atlasColors is row-major with width totalWidth, and the cell starts at (startX, startY).
    /// Example: startX 0, padding 5, image width 100, atlas width 1000 give u from 0.005 to 0.105.
    /// Does nothing before CalculateTotalTextureSize has made the texture.
    /// </summary>
    public void ApplyToAtlas(Color[] atlasColors, int startX, int startY, int totalWidth, int totalHeight)
    {
        if (m_texture == null)
        {
            return;
        }

        CopyTexture(atlasColors, totalWidth, startX, startY);

        m_atlasMinUV = new Vector2((float)(startX + PaddingX) / totalWidth, (float)(startY + PaddingY) / totalHeight);
        m_atlasMaxUV = new Vector2((float)(startX + PaddingX + m_texture.width) / totalWidth,
                                   (float)(startY + PaddingY + m_texture.height) / totalHeight);

        m_atlasDiffUV = m_atlasMaxUV - m_atlasMinUV;
    }

    /// <summary>
    /// Rows are copied one by one, and each step moves a whole atlas row; the padding pixels are
    /// left as the atlas has them. The caller must keep the cell inside the atlas.
    /// </summary>
    void CopyTexture(Color[] atlasColors, int atlasWidth, int startX, int startY)
    {
        var colors = m_texture.GetPixels();
        var index = 0;

        var atlasIndex = (startY + PaddingY) * atlasWidth + startX + PaddingX;
        for (var curY = 0; curY < m_texture.height; curY++)
        {
            var atlasIdx = atlasIndex;
            for (var curX = 0; curX < m_texture.width; curX++)
            {
                atlasColors[atlasIdx++] = colors[index++];
            }
            atlasIndex += atlasWidth;
        }
    }

    #region SISVulcanBoardUsage 130
    /// <summary>
    /// Separating-axis test between a texture-frame triangle and the box centred on the origin with
    /// half-size m_boxExtents. It tries nine edge-cross axes, then the three box axes, then the
    /// triangle's plane.
    /// </summary>
    bool IsIntersecting(Vector3[] triangle, bool debug = false)
    {
        Vector3 a = triangle[0], b = triangle[1], c = triangle[2];
        Vector3[] edgesOfTriangle = new Vector3[]
        {
            b - a,
            c - b,
            a - c
        };
        // Left unnormalised; both sides of the plane test scale by its length.
        Vector3 planeNormal = Vector3.Cross(edgesOfTriangle[0], edgesOfTriangle[1]);

        // Test the nine axes
        Vector3 axis;
        float boxExtentsDotProductAxis;
        for (int i = 0; i < 3; i++)
            for (int j = 0; j < 3; j++)
            {
                if (i == 0)
                {
                    axis = new Vector3(0, -edgesOfTriangle[j].z, edgesOfTriangle[j].y);
                    boxExtentsDotProductAxis = m_boxExtents.y * Mathf.Abs(edgesOfTriangle[j].z) + m_boxExtents.z * Mathf.Abs(edgesOfTriangle[j].y);
                }
                else if (i == 1)
                {
                    axis = new Vector3(edgesOfTriangle[j].z, 0, -edgesOfTriangle[j].x);
                    boxExtentsDotProductAxis = m_boxExtents.x * Mathf.Abs(edgesOfTriangle[j].z) + m_boxExtents.z * Mathf.Abs(edgesOfTriangle[j].x);
                }
                else
                {
                    axis = new Vector3(-edgesOfTriangle[j].y, edgesOfTriangle[j].x, 0);
                    boxExtentsDotProductAxis = m_boxExtents.x * Mathf.Abs(edgesOfTriangle[j].y) + m_boxExtents.y * Mathf.Abs(edgesOfTriangle[j].x);
                }

                float p0 = Vector3.Dot(a, axis);
                float p1 = Vector3.Dot(b, axis);
                float p2 = Vector3.Dot(c, axis);
                // How far the triangle's projection lies from the origin on its nearer side.
                // Example: projections 3, 4, 5 with box radius 2 give r = 3, so they are
                // separated.
                float r = Mathf.Max(-Mathf.Max(p0, p1, p2), Mathf.Min(p0, p1, p2));
                if (r > boxExtentsDotProductAxis)
                {
                    return false;
                }
            }

        // Test 3 faces of AABB
        for (int i = 0; i < 3; i++)
        {
            // Separated when the triangle's range on a box axis misses [-extent, extent].
            if (Mathf.Max(a[i], b[i], c[i]) < -m_boxExtents[i] || Mathf.Min(a[i], b[i], c[i]) > m_boxExtents[i])
            {
                return false;
            }
        }

        // Test triangle plane vs AABB
        float s = Vector3.Dot(planeNormal, triangle[0]); //distance of triangle.x to origin in direction of plane normal
        boxExtentsDotProductAxis = m_boxExtents.x * Mathf.Abs(planeNormal.x) + m_boxExtents.y * Mathf.Abs(planeNormal.y) + m_boxExtents.z * Mathf.Abs(planeNormal.z); //distance of box to origin in direction of plane normal (due to symmetry only "positive" half is needed as dot product are commutative)
        if (s > boxExtentsDotProductAxis) // d - r > 0
        {
            return false;
        }

        return true;
    }
    #endregion
}
