// Stand-in for the Unity engine: Mesh keeps its vertex data and computes bounds and normals; nothing is uploaded or drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector2[] m_Uv = new Vector2[0];
        Vector2[] m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        public Bounds bounds { get; set; }
        public int vertexCount => m_Vertices.Length;

        /// <summary>
        /// Arrays of any length are kept here, unlike Unity, which logs an error and refuses
        /// normals, uv or colors whose length differs from the vertex count.
        /// </summary>
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv2 { get => (Vector2[])m_Uv2.Clone(); set => m_Uv2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }

        // As in Unity, indices past the vertices are refused, and setting triangles recomputes the bounds.
        public int[] triangles {
            get => (int[])m_Triangles.Clone();
            set {
                int[] indices = value ?? new int[0];
                // Only the index range is checked, so a count that is not a multiple of three is
                // kept, unlike Unity, which logs an error and refuses it.
                if (indices.Any(i => i < 0 || i >= m_Vertices.Length)) {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                m_Triangles = (int[])indices.Clone();
                RecalculateBounds();
            }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0];
            m_Colors = new Color[0]; m_Triangles = new int[0];
            bounds = default;
        }

        /// <summary>
        /// Empty here; in Unity it is only a hint that the mesh changes often and does not alter
        /// its data.
        /// </summary>
        public void MarkDynamic() { }
        // One submesh is kept: lines and points keep their indices as they are given.
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => triangles = indices;
        public int[] GetIndices(int submesh) => triangles;
        public int subMeshCount => 1;
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(m_Triangles); }
        public int[] GetTriangles(int submesh) => triangles;
        public void SetTriangles(int[] triangles, int submesh) => this.triangles = triangles;
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(channel == 0 ? m_Uv : channel == 1 ? m_Uv2 : new Vector2[0]); }

        public void RecalculateBounds()
        {
            var b = new Bounds();
            if (m_Vertices.Length > 0) b.SetMinMax(m_Vertices.Aggregate(Vector3.Min), m_Vertices.Aggregate(Vector3.Max));
            bounds = b;
        }

        // Face normals weighted by area, summed per vertex index (split vertices stay apart, as in Unity).
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3) {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            m_Normals = n.Select(v => v.normalized).ToArray();
        }

        // All parts become one list of triangles, each moved by its matrix.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var cols = new List<Color>(); var tris = new List<int>();
            foreach (CombineInstance ci in combine) {
                Mesh m = ci.mesh;
                if (m == null) continue;
                Matrix4x4 t = ci.transform;
                int offset = verts.Count;
                verts.AddRange(m.m_Vertices.Select(v => t.MultiplyPoint3x4(v)));
                if (m.m_Normals.Length == m.m_Vertices.Length) norms.AddRange(m.m_Normals.Select(v => t.MultiplyVector(v).normalized));
                // uv2 is never gathered and Clear empties it, so a combined mesh has no second UV
                // channel, unlike Unity, which combines it.
                if (m.m_Uv.Length == m.m_Vertices.Length) uvs.AddRange(m.m_Uv);
                if (m.m_Colors.Length == m.m_Vertices.Length) cols.AddRange(m.m_Colors);
                tris.AddRange(m.m_Triangles.Select(i => i + offset));
            }
            Clear();
            m_Vertices = verts.ToArray();
            if (norms.Count == verts.Count) m_Normals = norms.ToArray();
            if (uvs.Count == verts.Count) m_Uv = uvs.ToArray();
            if (cols.Count == verts.Count) m_Colors = cols.ToArray();
            m_Triangles = tris.ToArray();
            RecalculateBounds();
        }

        internal override Object CloneObject() => MemberwiseCopy();
    }
}
