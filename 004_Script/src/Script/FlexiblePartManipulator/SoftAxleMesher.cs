/*
 * Builds the soft axle's render mesh by sweeping a cross-shaped profile along its curve, one ring
 * per two units of length. BuildMesh places each ring with a frame from the manipulator and writes
 * triangle indices only when the vertex count changes. It then updates the manipulator's mesh and
 * copies mass positions and meshes into the part model. Buffers are kept between calls, so
 * rebuilding at the same length only rewrites vertices and UVs.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class SoftAxleMesher : FlexiblePartManipulatorMesherBase
    {
        private const int k_Sides = 16;
        private const float k_SegsPerUnit = 0.5f;
        private SoftAxleManipulator _manipulator;
        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;

        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;

        private Vector3[] _unitShapeVertices;

        public SoftAxleMesher(SoftAxleManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        /// <summary>
        /// Example: 4 links give TotalLength 40, 20 segments, 21 rings of 17 vertices (357) and 16
        /// * 2 * 20 = 640 triangles.
        /// </summary>
        public override void BuildMesh()
        {
            float length = _manipulator.TotalLength;
            int segments = (int) (_manipulator.TotalLength * k_SegsPerUnit);

            BuildUnitMeshVertices();

            int vertexCount = (segments + 1) * (k_Sides + 1);
            int triangleCount = k_Sides * 2 * segments;

            if (_verts == null || _verts.Length != vertexCount)
            {
                _verts = new Vector3[vertexCount];
            }

            bool needRebuildMesh = false;
            // The UV length marks a change in vertex count; when it is unchanged, the triangle
            // indices from the previous build still fit.
            if (_uvs == null || _uvs.Length != vertexCount)
            {
                _uvs = new Vector2[vertexCount];
                _tris = new int[triangleCount * 3];
                needRebuildMesh = true;
            }

            _tm = Matrix4x4.identity;
            MatrixUtility.RotateX(ref _tm, -Mathf.PI * 0.5f);
            int vertIndex = 0;
            int triIndex = 0;
            Vector2 uv = Vector2.zero;

            Vector3 velocity = Vector3.zero;
            Vector3 normal = Vector3.zero;
            Vector3 tm0Mn = Vector3.zero;

            int startVertIndex = vertIndex;
            for (int i = 0; i <= segments; i++)
            {
                // Samples are remapped to skip half a link at each end. Example: with 4 links, i =
                // 0 gives t = 0.125 and i = segments gives 3/4 + 0.125 = 0.875.
                float t = i / (float) segments * ((_manipulator.LinkCount - 1f) / _manipulator.LinkCount) + 0.5f / _manipulator.LinkCount;
                if (i == 0)
                {
                    // Seeds the frame state from the start of the curve; tm0Mn and normal are then
                    // carried by ref through CalcFrame for each ring.
                    _wtm = _manipulator.GetDeformMat(t);
                    velocity = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);
                    tm0Mn = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(Vector3.zero)) -
                             _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    normal = Vector3.Cross(velocity, tm0Mn);
                }

                Vector3 p = _manipulator.Interp(t);
                velocity = _manipulator.Velocity(t).normalized;
                _wtm = _manipulator.CalcFrame(velocity, ref tm0Mn, ref normal);
                MatrixUtility.SetTrans(ref _wtm, p);
                // Writes k_Sides + 1 vertices per ring, the last repeating the first point with
                // uv.x = 1 so the texture wraps. V is t * TotalLength, so it starts half a link in
                // rather than at 0.
                for (int j = 0; j <= _unitShapeVertices.Length; j++)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_unitShapeVertices[j % _unitShapeVertices.Length]);
                    _verts[vertIndex] = _wtm.MultiplyPoint3x4(v);
                    uv.y = t * length;
                    uv.x = j / (float) _unitShapeVertices.Length;
                    _uvs[vertIndex++] = uv;
                }
            }

            if (needRebuildMesh)
            {
                int verticesPerSegment = k_Sides + 1;
                // Joins ring i to ring i + 1 with two triangles per profile edge; startVertIndex
                // is 0, so the indices are plain ring offsets.
                for (int i = 0; i < segments; i++)
                {
                    for (int j = 0; j < _unitShapeVertices.Length; j++)
                    {
                        _tris[triIndex++] = i * verticesPerSegment + j + startVertIndex;
                        _tris[triIndex++] = (i + 1) * verticesPerSegment + (j + 1) % verticesPerSegment +
                                            startVertIndex;
                        _tris[triIndex++] = (i + 1) * verticesPerSegment + j + startVertIndex;

                        _tris[triIndex++] = i * verticesPerSegment + j + startVertIndex;
                        _tris[triIndex++] = i * verticesPerSegment + (j + 1) % verticesPerSegment + startVertIndex;
                        _tris[triIndex++] = (i + 1) * verticesPerSegment + (j + 1) % verticesPerSegment +
                                            startVertIndex;
                    }
                }
            }

            // Only the render mesh is created here; MeshForCollider is passed along as the
            // manipulator holds it.
            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
                _manipulator.Mesh.MarkDynamic();
            }

            if (needRebuildMesh)
            {
                // Clearing first keeps the new triangles from being checked against a vertex array
                // of a different size.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;
            }
            else
            {
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
            }

            _manipulator.Mesh.RecalculateBounds();
            _manipulator.Mesh.RecalculateNormals();

            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// Control point i takes MassesPos[i + 3]: the manipulator stores mass 0 (the head) at
        /// index 2, so inner mass i + 1 sits at i + 3. The meshes go into the sub-model, which is
        /// notified, and the tip parts move to the current end positions.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            var controlPoints = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (int i = 0; i < controlPoints.Count; i++)
            {
                controlPoints[i] = _manipulator.MassesPos[i + 3];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace = _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider = _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Fills a plus-shaped profile in the XZ plane with four arms of half-width 2 reaching 6
        /// from the centre along ±X and ±Z. Points are listed in order around the outline, starting
        /// at the -Z tip, with an extra point on each side of every tip and inner corners at (±2,
        /// ±2).
        /// </summary>
        private void BuildUnitMeshVertices()
        {
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }

            _unitShapeVertices[0] = new Vector3(2, 0, -5.602f);
            _unitShapeVertices[1] = new Vector3(0, 0, -6);
            _unitShapeVertices[2] = new Vector3(-2, 0, -5.602f);

            _unitShapeVertices[3] = new Vector3(-2, 0, -2);
            _unitShapeVertices[4] = new Vector3(-5.602f, 0, -2);
            _unitShapeVertices[5] = new Vector3(-6, 0, 0f);
            _unitShapeVertices[6] = new Vector3(-5.602f, 0, 2);

            _unitShapeVertices[7] = new Vector3(-2, 0, 2);
            _unitShapeVertices[8] = new Vector3(-2, 0, 5.602f);
            _unitShapeVertices[9] = new Vector3(0, 0, 6f);
            _unitShapeVertices[10] = new Vector3(2, 0, 5.602f);

            _unitShapeVertices[11] = new Vector3(2, 0, 2f);
            _unitShapeVertices[12] = new Vector3(5.602f, 0, 2f);
            _unitShapeVertices[13] = new Vector3(6, 0, 0);
            _unitShapeVertices[14] = new Vector3(5.602f, 0, -2);
            _unitShapeVertices[15] = new Vector3(2, 0, -2);
        }
    }
}
