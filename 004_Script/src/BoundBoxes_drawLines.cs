/*
 * Callers queue coloured segments during a frame through AddLine, AddLines or
 * AddBoxLinesFromVertices. LateUpdate runs after the ordinary Update calls, so it sees that
 * frame's queue; it builds one reused line mesh from it, draws it and empties the queue.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects the lines added during a frame and draws them once, as one line mesh, for the camera
/// it sits on; the list starts empty again every frame.
/// </summary>
public class BoundBoxes_drawLines : MonoBehaviour
{
    public Material lineMaterial;

    /// <summary>
    /// Parallel lists that hold two entries per segment, one for each end, so index i in m_vertices
    /// matches index i in m_colors.
    /// </summary>
    private readonly List<Vector3> m_vertices = new List<Vector3>();
    private readonly List<Color> m_colors = new List<Color>();
    private Mesh m_mesh;

    public void AddLine(Vector3 from, Vector3 to, Color color)
    {
        m_vertices.Add(from);
        m_vertices.Add(to);
        m_colors.Add(color);
        m_colors.Add(color);
    }

    public void AddLines(Vector3[,] lines, Color color)
    {
        for (int i = 0; i < lines.GetLength(0); i++)
        {
            AddLine(lines[i, 0], lines[i, 1], color);
        }
    }

    public void AddBoxLinesFromVertices(Vector3[] vertices, Color color)
    {
        LineMeshBuilder.GetOutlinesForBoxVertices(out Vector3[,] lines, vertices);
        AddLines(lines, color);
    }

    private void LateUpdate()
    {
        if (m_vertices.Count == 0)
            return;

        // The mesh is created the first time it is needed and then cleared and refilled every
        // frame.
        if (m_mesh == null)
            m_mesh = new Mesh { name = "BoundBoxes_drawLines" };

        m_mesh.Clear();
        m_mesh.vertices = m_vertices.ToArray();
        m_mesh.colors = m_colors.ToArray();
        // With MeshTopology.Lines each consecutive index pair is one segment: three lines give six
        // vertices and indices 0 to 5.
        int[] indices = new int[m_vertices.Count];
        for (int i = 0; i < indices.Length; i++)
            indices[i] = i;
        m_mesh.SetIndices(indices, MeshTopology.Lines, 0);

        Graphics.DrawMesh(m_mesh, Matrix4x4.identity, lineMaterial, gameObject.layer, GetComponent<Camera>());

        // Emptied after drawing so the next frame's lines do not pile onto this frame's.
        m_vertices.Clear();
        m_colors.Clear();
    }

    /// <summary>
    /// Drops lines queued before the component was disabled so they are not drawn when it is
    /// enabled again.
    /// </summary>
    private void OnDisable()
    {
        m_vertices.Clear();
        m_colors.Clear();
    }
}
