/*
 * Builds the render and collider meshes for a hose by sweeping a 16-sided ring along the
 * manipulator's curve, two rings per unit of length, and switching between a small and a large
 * tube radius along the way. BuildMesh first counts the shape switches to size its buffers. It
 * then places each ring with a frame from the manipulator and writes triangles only when the
 * vertex count changes. Finally it pushes the arrays into the manipulator's meshes and copies mass
 * positions and meshes back into the part model. The arrays are kept between calls, so rebuilding
 * at the same length only refreshes vertices and UVs.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_x64_Mesher : FlexiblePartManipulatorMesherBase
    {
        /// <summary>
        /// Radii of the two ring shapes in local units; the large one is used wherever the sampled
        /// point value modulo 5 equals 4.
        /// </summary>
        public const float k_SmallStrandRadius = 1.5f;
        public const float k_LargeStrandRadius = 4;

        private const int k_Sides = 16;
        private const float k_SegsPerUnit = 2;

        private Hose_x64_Manipulator _manipulator;
        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        private int[] _trisForCollider;

        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;

        private Vector3[] _unitSmallTubeVertices;
        private Vector3[] _unitLargeTubeVertices;

        public Hose_x64_Mesher(Hose_x64_Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        /// <summary>
        /// Every call rewrites all vertices, while triangles are regenerated only when the ring
        /// count changes. Example: TotalLength 10 gives 20 segments and 21 rings; two shape
        /// switches add two rings, giving 23 rings of 17 vertices (391) and 16 * 2 * 22 = 704
        /// triangles.
        /// </summary>
        public override void BuildMesh()
        {
            float length = _manipulator.TotalLength;
            int segments = (int) (_manipulator.TotalLength * k_SegsPerUnit);

            BuildUnitMeshVertices();

            // Each switch between small and large shape adds one ring, so one extra ring is
            // reserved for every switch found along the samples below.
            int extraSegments = 0;
            bool largeShape = false;
            for (int i = 0; i <= segments; i++)
            {
                // Uses the same test and the same t values as the placement loop below, so this
                // count matches the rings actually written.
                bool isLarge = _manipulator.GetCurrentPoint(i / (float) segments) % 5 == 4;
                if (isLarge != largeShape)
                {
                    extraSegments++;
                    largeShape = isLarge;
                }
            }

            // Each ring holds k_Sides + 1 vertices: the last one repeats the first position with
            // uv.x = 1, so the texture wraps around without a seam.
            int vertexCount = (segments + extraSegments + 1) * (k_Sides + 1);
            int triangleCount = k_Sides * 2 * (segments + extraSegments);

            if (_verts == null || _verts.Length != vertexCount)
            {
                _verts = new Vector3[vertexCount];
            }

            bool needRebuildMesh = false;
            // The UV length serves as the change marker. When it still equals the vertex count,
            // the old triangle arrays stay valid, because every ring has the same vertex count and
            // only positions move.
            if (_uvs == null || _uvs.Length != vertexCount)
            {
                _uvs = new Vector2[vertexCount];
                _tris = new int[triangleCount * 3];
                _trisForCollider = new int[triangleCount * 3];
                needRebuildMesh = true;
            }

            // Fixed transform applied to every unit ring vertex before the per-ring frame; the
            // unit rings lie in the XZ plane with y = 0.
            _tm = Matrix4x4.identity;
            MatrixUtility.RotateX(ref _tm, -Mathf.PI * 0.5f);
            int vertIndex = 0;
            int triIndex = 0;
            int triIndex2 = 0;
            Vector2 uv = Vector2.zero;

            Vector3 velocity = Vector3.zero;
            Vector3 normal = Vector3.zero;
            Vector3 tm0Mn = Vector3.zero;

            Vector3[] nextUnitShapeVertices = _unitSmallTubeVertices;
            for (int i = 0; i <= segments; i++)
            {
                float t = i / (float) segments;
                // Seeds the frame state for the first ring: tm0Mn points from the curve start
                // towards the first ring vertex, and normal is its cross product with the start
                // direction. Both are then passed by ref to CalcFrame on every ring, so each frame
                // can follow from the previous one.
                if (i == 0)
                {
                    _wtm = _manipulator.GetDeformMat(t);
                    velocity = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);
                    tm0Mn = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(nextUnitShapeVertices[0])) -
                             _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    normal = Vector3.Cross(velocity, tm0Mn);
                }

                Vector3 p = _manipulator.Interp(t);
                velocity = _manipulator.Velocity(t).normalized;
                _wtm = _manipulator.CalcFrame(velocity, ref tm0Mn, ref normal);
                MatrixUtility.SetTrans(ref _wtm, p);

                // Shape for this sample, while nextUnitShapeVertices still holds the shape of the
                // previous ring.
                Vector3[] unitShapeVertices =
                    _manipulator.GetCurrentPoint(t) % 5 != 4 ? _unitSmallTubeVertices : _unitLargeTubeVertices;

                // On a shape switch, a ring of the old shape is written at this same frame before
                // the ring of the new shape. The two coincident rings are then joined by a flat
                // annulus between radius 1.5 and 4, instead of a tapered wall spanning a whole
                // segment. This is the extra ring counted in the first loop.
                if (nextUnitShapeVertices != unitShapeVertices)
                {
                    for (int j = 0; j <= nextUnitShapeVertices.Length; j++)
                    {
                        Vector3 v = _tm.MultiplyPoint3x4(nextUnitShapeVertices[j % nextUnitShapeVertices.Length]);
                        _verts[vertIndex] = _wtm.MultiplyPoint3x4(v);
                        uv.y = t * length;
                        uv.x = j / (float) nextUnitShapeVertices.Length;
                        _uvs[vertIndex++] = uv;
                    }

                    nextUnitShapeVertices = unitShapeVertices;
                }

                for (int j = 0; j <= unitShapeVertices.Length; j++)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(unitShapeVertices[j % unitShapeVertices.Length]);
                    _verts[vertIndex] = _wtm.MultiplyPoint3x4(v);
                    // V runs along the hose in length units (t * TotalLength); U goes once around
                    // the ring from 0 to 1.
                    uv.y = t * length;
                    uv.x = j / (float) unitShapeVertices.Length;
                    _uvs[vertIndex++] = uv;
                }
            }

            if (needRebuildMesh)
            {
                int verticesPerSegment = k_Sides + 1;
                // Walks ring by ring, joining each ring to the next with two triangles per side;
                // the stop bound leaves out the last ring, which has no successor.
                for (int t = 0; t < _verts.Length - verticesPerSegment; t += verticesPerSegment)
                {
                    for (int i = 0; i < k_Sides; i++)
                    {
                        _tris[triIndex++] = t + i;
                        _tris[triIndex++] = t + verticesPerSegment + ((i + 1) % verticesPerSegment);
                        _tris[triIndex++] = t + verticesPerSegment + i;

                        _tris[triIndex++] = t + i;
                        _tris[triIndex++] = t + ((i + 1) % verticesPerSegment);
                        _tris[triIndex++] = t + verticesPerSegment + ((i + 1) % verticesPerSegment);

                        // The collider list gets the same index pattern as the render list.
                        _trisForCollider[triIndex2++] = t + i;
                        _trisForCollider[triIndex2++] = t + verticesPerSegment + ((i + 1) % verticesPerSegment);
                        _trisForCollider[triIndex2++] = t + verticesPerSegment + i;

                        _trisForCollider[triIndex2++] = t + i;
                        _trisForCollider[triIndex2++] = t + ((i + 1) % verticesPerSegment);
                        _trisForCollider[triIndex2++] = t + verticesPerSegment + ((i + 1) % verticesPerSegment);
                    }
                }
            }

            // Both meshes are created on the first build only; MarkDynamic flags the render mesh
            // for frequent vertex updates.
            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
                _manipulator.Mesh.MarkDynamic();
                _manipulator.MeshForCollider = new Mesh();
            }

            // Clearing first keeps Unity from checking the new triangle indices against a vertex
            // array of the old size.
            if (needRebuildMesh)
            {
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;

                _manipulator.MeshForCollider.Clear();
                _manipulator.MeshForCollider.vertices = _verts;
                _manipulator.MeshForCollider.triangles = _trisForCollider;
            }
            else
            {
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.MeshForCollider.vertices = _verts;
            }

            // Normals are recomputed because positions are rewritten on every call; the collider
            // mesh only gets new bounds.
            _manipulator.Mesh.RecalculateBounds();
            _manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForCollider.RecalculateBounds();

            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// Writes the simulation back into the part model. Control points take MassesPos from index
        /// 2 onward, the sub-model gets both meshes and is notified, and the head and tail parts
        /// move to the manipulator's current end positions.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            var controlPoints = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (int i = 0; i < controlPoints.Count; i++)
            {
                controlPoints[i] = _manipulator.MassesPos[i + 2];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace = _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider = _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Precomputes both unit rings with k_Sides points evenly spaced around the Y axis, with
        /// index 0 at angle 0 on +Z. Example: i = 4 is a quarter turn and gives (radius, 0, 0).
        /// </summary>
        private void BuildUnitMeshVertices()
        {
            if (_unitSmallTubeVertices == null || _unitSmallTubeVertices.Length != k_Sides)
            {
                _unitSmallTubeVertices = new Vector3[k_Sides];
            }

            if (_unitLargeTubeVertices == null || _unitLargeTubeVertices.Length != k_Sides)
            {
                _unitLargeTubeVertices = new Vector3[k_Sides];
            }

            for (int i = 0; i < k_Sides; i++)
            {
                float angRange = (float) i / (float) k_Sides * Mathf.PI * 2f;
                _unitSmallTubeVertices[i] = new Vector3(Mathf.Sin(angRange) * k_SmallStrandRadius, 0,
                    Mathf.Cos(angRange) * k_SmallStrandRadius);
                _unitLargeTubeVertices[i] = new Vector3(Mathf.Sin(angRange) * k_LargeStrandRadius, 0,
                    Mathf.Cos(angRange) * k_LargeStrandRadius);
            }
        }
    }
}
