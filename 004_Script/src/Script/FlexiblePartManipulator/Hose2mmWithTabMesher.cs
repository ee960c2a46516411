/*
 * Builds the render and collider meshes of a hollow hose from the manipulator's curve. BuildMesh
 * first makes an outer and an inner circular profile, then sweeps each one along the curve. At
 * evenly spaced parameters it takes a point and a tangent from the manipulator, carries a frame
 * forward from ring to ring and places a ring of profile vertices. The outer sweep also fills the
 * collider arrays, and the inner sweep adds reversed triangles for the bore. The result is stored
 * on the manipulator and written back into the flexible part's model, its control points and its
 * end parts.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose2mmWithTabMesher : FlexiblePartManipulatorMesherBase
    {
        Hose2mmWithTabManipulator _manipulator;

        /// <summary>
        /// Points per ring profile. The counts in BuildMesh and the divisor in
        /// BuildUnitShapeVertices are written as literal 16 and 32, so they have to change together
        /// with this value.
        /// </summary>
        const int k_Sides = 16;
        /// <summary>
        /// Rings per unit of length: a total length of 56 gives (int)(56 * 0.5) = 28 segments.
        /// </summary>
        const float k_SegsPerUnit = 0.5f;

        Vector3[] _verts;
        Vector2[] _uvs;
        int[] _tris;
        Vector3[] _vertsForCollider;
        int[] _trisForCollider;

        /// <summary>
        /// _tm turns the flat profile before placement, and _wtm is the frame matrix of the ring
        /// being placed.
        /// </summary>
        Matrix4x4 _tm;
        Matrix4x4 _wtm;

        Vector3[] _unitShapeVertices;
        private Vector3[] _innerUnitShapeVertices;


        public Hose2mmWithTabMesher(Hose2mmWithTabManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            // count verts/uvs/tris
            float length = _manipulator.TotalLength;
            int segments = (int)(_manipulator.TotalLength * k_SegsPerUnit);

            float radius = 0;
            radius = _manipulator.Radius;
            BuildUnitShapeVertices(radius, _manipulator.InnerRadius);

            // Each ring has 16 profile points plus a repeat of the first for the UV seam, rings
            // run from 0 to segments, and the total is doubled for the inner tube: 28 segments
            // give 29 * 17 * 2 = 986 vertices.
            int vcount = (segments + 1) * (16 + 1) * 2;
            // Each segment has 16 quads of two triangles per tube, so 28 segments give 32 * 28 * 2
            // = 1792 triangles, stored as 5376 indices.
            int tcount = 32 * segments * 2;

            // build shape
            if (_verts == null || _verts.Length != vcount)
            {
                _verts = new Vector3[vcount];
                // The collider keeps only the outer tube, so it gets half the vertices and half
                // the indices.
                _vertsForCollider = new Vector3[vcount / 2]; // outer mesh only
            }

            bool recalculateTriangle = false;

            // Topology depends only on the vertex count, so triangles are rebuilt only when the UV
            // array has to be resized, which happens together with the vertex arrays.
            if (_uvs == null || _uvs.Length != vcount)
            {
                _uvs = new Vector2[vcount];
                _tris = new int[tcount * 3];
                _trisForCollider = new int[tcount * 3 / 2]; // outer mesh only

                recalculateTriangle = true;
            }

            // _tm is a field, so it is reset to identity each call before the rotation is applied.
            _tm = Matrix4x4.identity;
            _tm.RotateX(-Mathf.PI / 2f);

            int n = 0;
            int tn = 0;
            int cn = 0;
            int cni = 0;

            Vector2 uv = Vector2.zero;

            Vector3 xaxis = Vector3.zero;
            Vector3 yaxis = Vector3.zero;
            Vector3 zaxis = Vector3.zero;

            // Start indices of the outer tube in the render and collider vertex arrays; both are
            // 0, so the two arrays share vertex numbering.
            int n0 = n;
            int cni0 = cni;
            for (int seg = 0; seg <= segments; ++seg)
            {
                float t = (float)seg / (float)segments;

                // start
                if (seg == 0)
                {
                    // Seeds the frame at the start. yaxis points from the curve start to the first
                    // profile point, and xaxis is perpendicular to yaxis and the tangent. Only
                    // yaxis and xaxis carry on, because zaxis is recomputed just below.
                    _wtm = _manipulator.GetDeformMat(t);

                    zaxis = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);
                    yaxis = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0]))- _wtm.MultiplyPoint3x4(_manipulator.Interp(0f))).normalized;

                    xaxis = Vector3.Cross(zaxis, yaxis);
                }

                Vector3 xp = _manipulator.Interp(t);
                zaxis = _manipulator.Velocity(t).normalized;

                // yaxis and xaxis are passed by reference, so each ring's frame is derived from
                // the previous ring's rather than built from scratch; the seed from seg 0 feeds
                // the first call.
                _wtm = _manipulator.CalcFrame(zaxis, ref yaxis, ref xaxis);

                _wtm.SetTrans(xp);

                // The loop runs one past the last profile point, and the extra vertex repeats
                // point 0 with uv.x = 1, so the texture runs from 0 to 1 around the ring.
                for (int profileIndex = 0; profileIndex <= _unitShapeVertices.Length; ++profileIndex)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_unitShapeVertices[profileIndex % _unitShapeVertices.Length]);
                    _verts[n] = _wtm.MultiplyPoint3x4(v);


                    // uv.y grows with distance along the hose (t * length) instead of staying
                    // within 0..1.
                    uv.y = t * length;
                    uv.x = (float)profileIndex / _unitShapeVertices.Length;

                    _vertsForCollider[cni] = _verts[n];
                    _uvs[n++] = uv;
                    ++cni;
                }
            }

            if (recalculateTriangle)
            {
                // With 17 vertices per ring, (side + 1) % nsides never wraps, since side stops at
                // 15; index 16 is the seam copy that closes the ring.
                int nsides = _unitShapeVertices.Length + 1;
                for (int seg = 0; seg < segments; ++seg)
                {
                    for (int side = 0; side < _unitShapeVertices.Length; ++side)
                    {
                        /*                                (seg+1)*nsides+side
                         *         (seg+1)*nsides+side+1 -----o
                         *    side+1 o                           |side+1
                         *           |                           |
                         *       side @--------------------------o (seg+1)*nsides+side+1
                        */
                        _tris[tn] = (seg + 0) * nsides + side + n0; ++tn;
                        _tris[tn] = (seg + 1) * nsides + (side + 1) % nsides + n0; ++tn;
                        _tris[tn] = (seg + 1) * nsides + side + n0; ++tn;

                        _tris[tn] = (seg + 0) * nsides + side + n0; ++tn;
                        _tris[tn] = (seg + 0) * nsides + (side + 1) % nsides + n0; ++tn;
                        _tris[tn] = (seg + 1) * nsides + (side + 1) % nsides + n0; ++tn;


                        // The collider gets the same triangles offset by cni0 instead of n0. Both
                        // are 0, so these indices match the outer render triangles.
                        _trisForCollider[cn] = (seg + 0) * nsides + side + cni0; ++cn;
                        _trisForCollider[cn] = (seg + 1) * nsides + (side + 1) % nsides + cni0; ++cn;
                        _trisForCollider[cn] = (seg + 1) * nsides + side + cni0; ++cn;

                        _trisForCollider[cn] = (seg + 0) * nsides + side + cni0; ++cn;
                        _trisForCollider[cn] = (seg + 0) * nsides + (side + 1) % nsides + cni0; ++cn;
                        _trisForCollider[cn] = (seg + 1) * nsides + (side + 1) % nsides + cni0; ++cn;
                    }
                }
            }

            // The inner tube starts after the outer one: with 28 segments, at vertex 29 * 17 =
            // 493. Its frame is seeded again the same way as the outer tube's.
            n0 = n;
            for (int seg = 0; seg <= segments; ++seg)
            {
                float t = (float)seg / (float)segments;

                // start
                if (seg == 0)
                {
                    _wtm = _manipulator.GetDeformMat(t);

                    zaxis = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);

                    yaxis = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) - _wtm.MultiplyPoint3x4(_manipulator.Interp(0f))).normalized;

                    xaxis = Vector3.Cross(zaxis, yaxis);
                }

                Vector3 xp = _manipulator.Interp(t);
                zaxis = _manipulator.Velocity(t).normalized;

                _wtm = _manipulator.CalcFrame(zaxis, ref yaxis, ref xaxis);

                _wtm.SetTrans(xp);

                for (int profileIndex = 0; profileIndex <= _innerUnitShapeVertices.Length; ++profileIndex)
                {
                    Vector3 v = _tm.MultiplyPoint3x4(_innerUnitShapeVertices[profileIndex % _innerUnitShapeVertices.Length]);
                    _verts[n] = _wtm.MultiplyPoint3x4(v);

                    uv.y = t * length;
                    uv.x = (float)profileIndex / _innerUnitShapeVertices.Length;

                    _uvs[n++] = uv;
                }
            }


            if (recalculateTriangle)
            {
                int nsides = _innerUnitShapeVertices.Length + 1;
                for (int seg = 0; seg < segments; ++seg)
                {
                    for (int side = 0; side < _innerUnitShapeVertices.Length; ++side)
                    {
                        /*                                (seg+1)*nsides+side
                         *         (seg+1)*nsides+side+1 -----o
                         *    side+1 o                           |side+1
                         *           |                           |
                         *       side @--------------------------o (seg+1)*nsides+side+1
                        */
                        _tris[tn] = (seg + 0) * nsides + side + n0; ++tn;
                        // The last two vertices of each triangle are swapped relative to the outer
                        // tube, which reverses the winding so the inner surface faces the other
                        // way.
                        _tris[tn] = (seg + 1) * nsides + side + n0; ++tn;
                        _tris[tn] = (seg + 1) * nsides + (side + 1) % nsides + n0; ++tn;

                        _tris[tn] = (seg + 0) * nsides + side + n0; ++tn;
                        _tris[tn] = (seg + 1) * nsides + (side + 1) % nsides + n0; ++tn;
                        _tris[tn] = (seg + 0) * nsides + (side + 1) % nsides + n0; ++tn;
                    }
                }
            }

            // Meshes are created once and then reused; MarkDynamic tells Unity the vertices will
            // be replaced often.
            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
                _manipulator.Mesh.MarkDynamic();
                _manipulator.MeshForCollider = new Mesh();
            }

            if (recalculateTriangle)
            {
                // Clear runs before the new arrays are assigned when sizes change, because Unity
                // rejects vertex data that the old triangle indices would run past.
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
                // The sizes are unchanged, so the existing triangles still fit and only positions
                // and UVs are replaced.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;

                _manipulator.MeshForCollider.vertices = _vertsForCollider;
            }

            _manipulator.Mesh.RecalculateBounds();
            // Normals are recalculated only on the render mesh; the collider gets bounds only.
            _manipulator.Mesh.RecalculateNormals();

            _manipulator.MeshForCollider.RecalculateBounds();

            BuildObjectLinksForStudio();
        }

        private void BuildObjectLinksForStudio()
        {
            // Positions are written back in place, so the model's control point list keeps its
            // count and order.
            var controlPointPositions = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;

            for (int i = 0; i < controlPointPositions.Count; ++i)
            {
                // In the padded layout the manipulators write, slots 0 and 1 are padding and slot
                // 2 is the head mass, so inner point i sits at i + 3. With 3 inner points, slots
                // 3, 4 and 5 are read.
                controlPointPositions[i] = _manipulator.MassesPos[i + 3];
            }

            // The generated submodel is given references to the manipulator's mesh objects, and
            // notifyMeshModified follows the assignment.
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace = _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider = _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();

            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }


        void BuildUnitShapeVertices(float rad, float innerRad)
        {
            // The profile arrays are allocated once and refilled on every call.
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }

            if (_innerUnitShapeVertices == null || _innerUnitShapeVertices.Length != k_Sides)
            {
                _innerUnitShapeVertices = new Vector3[k_Sides];
            }

            for (int i = 0; i < k_Sides; ++i)
            {
                // Angles step by 1/16 of a turn: i = 0 gives (0, 0, rad) and i = 4 gives (rad, 0,
                // 0). Both rings share the angles, so outer and inner vertex i line up.
                float a = ((float)i / 16f) * Mathf.PI * 2f;
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(a) * rad, 0, Mathf.Cos(a) * rad);
                _innerUnitShapeVertices[i] = new Vector3(Mathf.Sin(a) * innerRad, 0, Mathf.Cos(a) * innerRad);
            }
        }
    }
}
