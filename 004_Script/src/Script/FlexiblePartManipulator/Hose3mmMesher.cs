/*
 * Builds a hollow tube mesh for a hose and a collider mesh for it. It sweeps an outer and an inner
 * circular ring along the manipulator's curve. BuildMesh fills both rings through
 * BuildUnitShapeVertices, then steps through segments+1 stations along the curve. At each station
 * it sets a frame (binormal from the curve velocity, normal and tangent carried forward through
 * CalcFrame) and places every ring vertex with it. The arrays and triangle indices are kept
 * between calls and rebuilt only when the vertex count changes; otherwise only positions and UVs
 * are refreshed. Once the meshes are uploaded, BuildObjectLinksForStudio hands them, the control
 * points and the end part positions to the part model.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose3mmMesher : FlexiblePartManipulatorMesherBase
    {
        private Hose3mmManipulator _manipulator;

        /// <summary>
        /// Points per ring. Each stored ring holds k_Sides+1 vertices, because the seam point is
        /// repeated so it can carry uv.x of 1 as well as 0.
        /// </summary>
        private const int k_Sides = 16;
        /// <summary>
        /// Cross sections per unit of TotalLength: a hose 20 long gets (int)(20 * 0.5) = 10
        /// segments, so 11 rings per wall.
        /// </summary>
        private const float k_SegsPerUnit = 0.5f;

        /// <summary>
        /// Outer-wall vertices come first and inner-wall vertices after them; the two halves are
        /// the same size.
        /// </summary>
        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        /// <summary>
        /// Holds only the outer-wall vertices, so the collider is the outer surface without the
        /// bore.
        /// </summary>
        private Vector3[] _vertsForCollider;
        private int[] _trisForCollider;
        /// <summary>
        /// _tm is one fixed rotation applied to every ring point; _wtm is the frame for each
        /// station that places the rotated point on the curve.
        /// </summary>
        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;
        /// <summary>
        /// Both rings lie in the XZ plane around the origin, k_Sides points each, at Radius and
        /// InnerRadius.
        /// </summary>
        private Vector3[] _unitShapeVertices;
        private Vector3[] _innerUnitShapeVertices;

        public Hose3mmMesher(Hose3mmManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            float totalLength = _manipulator.TotalLength;
            // The cast truncates, so any fraction of a segment is dropped.
            int segments = (int) (_manipulator.TotalLength * k_SegsPerUnit);
            float sectInc = 0.0f;
            // sectInc ends up as the outer ring radius; the 0 it starts with is never used.
            sectInc = _manipulator.Radius;

            BuildUnitShapeVertices(sectInc, _manipulator.InnerRadius);

            // Two walls × (segments+1) rings × 17 vertices, so 10 segments give 11*17*2 = 374.
            // Each wall has k_Sides*2 triangles per segment, so 10 segments give 16*2*10*2 = 640
            // triangles and 1920 indices.
            int vertCount = (segments + 1) * (k_Sides + 1) * 2;
            int triCount = k_Sides * 2 * segments * 2;

            // The collider array is half the size because it holds one wall.
            if (_verts == null || _verts.Length != vertCount)
            {
                _verts = new Vector3[vertCount];
                _vertsForCollider = new Vector3[vertCount / 2];
            }

            bool recreateMeshProperties = false;
            // UVs and indices track the same count. Reallocating them marks the topology as
            // changed, and only then are triangles written and the meshes cleared.
            if (_uvs == null || _uvs.Length != vertCount)
            {
                _uvs = new Vector2[vertCount];
                _tris = new int[triCount * 3];

                _trisForCollider = new int[triCount * 3 / 2];
                recreateMeshProperties = true;
            }

            // _tm is reset to identity before the rotation, so the rotation does not pile up over
            // repeated builds.
            _tm = Matrix4x4.identity;
            MatrixUtility.RotateX(ref _tm, -0.5f * Mathf.PI);

            int vi = 0;
            int ti = 0;
            
            int vifc = 0;
            int tifc = 0;
            Vector2 uv = Vector2.zero;

            Vector3 lastTangent = Vector3.zero;
            Vector3 lastNormal = Vector3.zero;
            Vector3 lastBinormal = Vector3.zero;
            // The outer wall starts at vertex 0 in both the render array and the collider array.
            var rootVertIndex = vi;
            var rootVertIndexForCollider = vifc;
            for (var s = 0; s <= segments; s++)
            {
                float t = s / (float) segments;

                // Seeds the frame at the first station. The binormal is the start direction passed
                // through the deform matrix, the normal points from the curve start to the first
                // ring vertex, and the tangent is their cross product.
                if (s == 0)
                {
                    _wtm = _manipulator.GetDeformMat(t);
                    lastBinormal = _wtm.MultiplyVector(_manipulator.Velocity(0.0f).normalized);
                    lastNormal = _wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                                 _wtm.MultiplyPoint3x4(_manipulator.Interp(0.0f));
                    lastNormal = lastNormal.normalized;
                    lastTangent = Vector3.Cross(lastBinormal, lastNormal);
                }

                Vector3 pos = _manipulator.Interp(t);
                // The binormal at each station is the normalised velocity at t. CalcFrame updates
                // lastNormal and lastTangent in place, so each station starts from the previous
                // one and the stations must run in order.
                lastBinormal = _manipulator.Velocity(t).normalized;

                _wtm = _manipulator.CalcFrame(lastBinormal, ref lastNormal, ref lastTangent);
                MatrixUtility.SetTrans(ref _wtm, pos);

                // Runs k_Sides+1 times. At edge 16 the modulo wraps back to point 0, so the seam
                // position is stored twice, with uv.x 0 and 1 (uv.x steps 0, 1/16, … 1).
                for (var edge = 0; edge <= _unitShapeVertices.Length; ++edge)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_unitShapeVertices[edge % _unitShapeVertices.Length]);
                    _verts[vi] = _wtm.MultiplyPoint3x4(v);
                    uv.y = t * totalLength; // for extrusion
                    uv.x = (float) edge / _unitShapeVertices.Length;
                    _vertsForCollider[vifc++] = _verts[vi];
                    _uvs[vi++] = uv;
                }
            }

            if (recreateMeshProperties)
            {
                // ntm is the ring stride of 17, so vertex (ring y, column x) sits at y*ntm + x.
                // x+1 is at most 16, the repeated seam vertex.
                int ntm = k_Sides + 1;
                for (var y = 0; y < segments; y++)
                {
                    for (var x = 0; x < _unitShapeVertices.Length; x++)
                    {
                        // Two triangles per quad between ring y and ring y+1. The collider array
                        // gets the same winding, and its outer wall also starts at index 0.
                        _tris[ti++] = y * ntm + x + rootVertIndex;
                        _tris[ti++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndex;
                        _tris[ti++] = (y + 1) * ntm + x + rootVertIndex;

                        _tris[ti++] = y * ntm + x + rootVertIndex;
                        _tris[ti++] = y * ntm + ((x + 1) % ntm) + rootVertIndex;
                        _tris[ti++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndex;
                        // Collider
                        _trisForCollider[tifc++] = y * ntm + x + rootVertIndexForCollider;
                        _trisForCollider[tifc++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndexForCollider;
                        _trisForCollider[tifc++] = (y + 1) * ntm + x + rootVertIndexForCollider;

                        _trisForCollider[tifc++] = y * ntm + x + rootVertIndexForCollider;
                        _trisForCollider[tifc++] = y * ntm + ((x + 1) % ntm) + rootVertIndexForCollider;
                        _trisForCollider[tifc++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndexForCollider;
                    }
                }
            }

            // The inner wall begins right after the outer one, at (segments+1)*17, which is 187
            // for 10 segments.
            var rootVertIndexForInnerMesh = vi;
            
            // Redoes the whole frame sweep for the inner ring, seeded again at s == 0 just like
            // the outer pass.
            for (var s = 0; s <= segments; s++)
            {
                float t = s / (float) segments;

                if (s == 0)
                {
                    _wtm = _manipulator.GetDeformMat(t);
                    lastBinormal = _wtm.MultiplyVector(_manipulator.Velocity(0.0f).normalized);
                    lastNormal = _wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                                 _wtm.MultiplyPoint3x4(_manipulator.Interp(0.0f));
                    lastNormal = lastNormal.normalized;
                    lastTangent = Vector3.Cross(lastBinormal, lastNormal);
                }

                Vector3 pos = _manipulator.Interp(t);
                lastBinormal = _manipulator.Velocity(t).normalized;

                _wtm = _manipulator.CalcFrame(lastBinormal, ref lastNormal, ref lastTangent);
                MatrixUtility.SetTrans(ref _wtm, pos);

                // Inner vertices go only into _verts and _uvs, never into the collider array.
                for (var edge = 0; edge <= _innerUnitShapeVertices.Length; ++edge)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_innerUnitShapeVertices[edge % _innerUnitShapeVertices.Length]);
                    _verts[vi] = _wtm.MultiplyPoint3x4(v);
                    uv.y = t * totalLength; // for extrusion
                    uv.x = (float) edge / _innerUnitShapeVertices.Length;
                    _uvs[vi++] = uv;
                }
            }

            // ti carries on from where the outer wall stopped, so the inner triangles fill the
            // second half of _tris.
            if (recreateMeshProperties)
            {
                int ntm = k_Sides + 1;

                for (var y = 0; y < segments; y++)
                {
                    for (var x = 0; x < _innerUnitShapeVertices.Length; x++)
                    {
                        // The vertex order is reversed from the outer wall, so these triangles
                        // wind the other way and face into the bore.
                        _tris[ti++] = y * ntm + x + rootVertIndexForInnerMesh;
                        _tris[ti++] = (y + 1) * ntm + x + rootVertIndexForInnerMesh;
                        _tris[ti++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndexForInnerMesh;

                        _tris[ti++] = y * ntm + x + rootVertIndexForInnerMesh;
                        _tris[ti++] = (y + 1) * ntm + ((x + 1) % ntm) + rootVertIndexForInnerMesh;
                        _tris[ti++] = y * ntm + ((x + 1) % ntm) + rootVertIndexForInnerMesh;
                    }
                }
            }

            // Both meshes are created together on the first build. MarkDynamic tells Unity the
            // render mesh will be updated often.
            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
                _manipulator.Mesh.MarkDynamic();

                _manipulator.MeshForCollider = new Mesh();
            }

            if (recreateMeshProperties)
            {
                // Clear runs before a vertex array of a new size is assigned, so the old triangle
                // indices cannot point past the new vertices.
                _manipulator.Mesh.Clear();
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.Mesh.triangles = _tris;

                _manipulator.MeshForCollider.Clear();
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
                _manipulator.MeshForCollider.triangles = _trisForCollider;
            }
            else
            {
                // Same topology as last time: only positions and UVs are replaced, and the
                // triangles stay as they were.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.MeshForCollider.vertices = _vertsForCollider;
            }

            _manipulator.Mesh.RecalculateBounds();
            // Normals are recomputed from the new positions on every build; the collider mesh only
            // gets its bounds.
            _manipulator.Mesh.RecalculateNormals();

            _manipulator.MeshForCollider.RecalculateBounds();

            // Runs last because it hands the finished meshes to the part model.
            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// Copies mass positions into the model's control points starting at MassesPos index 3, so
        /// MassesPos needs at least Count+3 entries. It then gives both meshes to the flexible
        /// sub-part, notifies it, and moves the end parts to the head and tail positions.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            var controlPointPositions = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            for (var i = 0; i < controlPointPositions.Count; i++)
            {
                controlPointPositions[i] = _manipulator.MassesPos[i + 3];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace = _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider =
                _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();

            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Fills both rings with k_Sides evenly spaced points, x = sin(angle)·radius and z =
        /// cos(angle)·radius. For i = 4 the angle is π/2, which gives (rad, 0, 0). The arrays are
        /// reallocated only if missing or the wrong size.
        /// </summary>
        private void BuildUnitShapeVertices(float rad, float innerRad)
        {
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }

            if (_innerUnitShapeVertices == null || _innerUnitShapeVertices.Length != k_Sides)
            {
                _innerUnitShapeVertices = new Vector3[k_Sides];
            }

            for (int i = 0; i < k_Sides; i++)
            {
                // 16 is sides, make shape
                var radialPos = (i / 16.0f) * Mathf.PI * 2;
                // The literal 16 in the angle must stay equal to k_Sides, or the ring will not
                // close.
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(radialPos) * rad, 0.0f, Mathf.Cos(radialPos) * rad);
                _innerUnitShapeVertices[i] = new Vector3(Mathf.Sin(radialPos) * innerRad, 0.0f, Mathf.Cos(radialPos) * innerRad);
            }
        }
    }
}
