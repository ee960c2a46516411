/*
 * Builds a tube mesh around the string's mass chain. An 8-sided ring profile is swept along the
 * manipulator's curve, one ring per unit of TotalLength, with flat fan caps at both ends. The
 * first ring's frame comes from GetDeformMat, and each later ring's frame comes from CalcFrame,
 * which receives N and v1 by reference from the previous ring, so rings are built in order.
 * Vertex, UV and triangle buffers are kept between builds, and UVs and triangles are rebuilt only
 * when the vertex count changes. After each build, the moved control points, the meshes and the
 * tip positions are written back to the flexible part model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Script.FlexiblePartManipulator
{
    public class StringMesher : FlexiblePartManipulatorMesherBase
    {
        StringManipulator _manipulator;

        /// <summary>
        /// Profile vertex count. Each ring stores k_Sides + 1 vertices, since the first is repeated
        /// as a closing vertex with its own UV.
        /// </summary>
        const int k_Sides = 8;
        /// <summary>
        /// segs is truncated to an integer, so TotalLength 90.5 gives 90 segments.
        /// </summary>
        const float k_SegsPerUnit = 1.0f;

        Vector3[] _verts;
        Vector2[] _uvs;
        int[] _tris;
        Vector3[] _vertsForCollider;
        int[] _trisForCollider;
        Matrix4x4 _tm, _wtm;
        /// <summary>
        /// Enables the two end caps, which add 2 × (k_Sides + 1) vertices.
        /// </summary>
        bool k_cap = true;

        /// <summary>
        /// Circle profile cached between builds but refilled on every build from the manipulator's
        /// radius.
        /// </summary>
        Vector3[] _unitShapeVertices;

        public StringMesher(StringManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            float v = _manipulator.TotalLength;
            int segs = (int)(_manipulator.TotalLength * k_SegsPerUnit);

            BuildUnitShapeVertices(_manipulator.Radius);

            // For TotalLength 90: 90 segments give 91 rings × 9 = 819 body vertices, plus 18 cap
            // vertices makes 837. The triangle count is 90 × 16 + 16 = 1456.
            int vcount = (segs + 1) * (k_Sides + 1);
            int triCount = k_Sides * 2 * segs;

            if (k_cap)
            {
                vcount += (k_Sides + 1) * 2;
                triCount += k_Sides * 2;
            }

            if (_verts == null || _verts.Length != vcount)
                _verts = new Vector3[vcount];

            // A changed vertex count reallocates the UVs and triangles and sets recalc. Otherwise
            // the existing triangle indices still fit, and only positions (and ring UVs) are
            // rewritten.
            bool recalc = false;
            if (_uvs == null || _uvs.Length != vcount)
            {
                _uvs = new Vector2[vcount];
                _tris = new int[triCount * 3];
                recalc = true;
            }

            _tm = Matrix4x4.identity;
            // −1.5707964 is −π/2. _tm is applied to every profile vertex before the frame matrix.
            MatrixUtility.RotateX(ref _tm, -1.5707964f);

            int vpos = 0;
            int tpos = 0;
            Vector2 uv = Vector2.zero;
            Vector3 delta = new Vector3();
            Vector3 v1 = new Vector3();
            Vector3 T = new Vector3();
            Vector3 N = new Vector3();
            // degrees is zero, so delta is always (0, 0, 1), shifting every profile vertex one
            // unit along z before _tm.
            float degrees = 0.0f * Mathf.Deg2Rad;

            delta.x = Mathf.Sin(degrees);
            delta.z = Mathf.Cos(degrees);

            // Cap vertices fill the front of the buffer, so body indices later start after 2 ×
            // (k_Sides + 1) vertices.
            int capOffset = vpos; //cap vertices first
            if (k_cap)
            {
                float d = 0;
                _wtm = _manipulator.GetDeformMat(d);
                delta.x = Mathf.Sin(degrees);
                delta.z = Mathf.Cos(degrees);
                // Writes k_Sides + 1 vertices, where the modulo repeats vertex 0 at the end.
                // Without recalc, the cap UVs from the earlier build are kept.
                for (int j = 0; j <= _unitShapeVertices.Length; j++)
                {
                    Vector3 p = _tm.MultiplyPoint3x4(_unitShapeVertices[j % _unitShapeVertices.Length] + delta);
                    _verts[vpos] = _wtm.MultiplyPoint3x4(p);
                    if (recalc)
                    {
                        uv.y = 0;
                        uv.x = 0;
                        _uvs[vpos++] = uv;
                    }
                    else
                    {
                        vpos++;
                    }
                }

                //generate triangle
                if (recalc)
                {
                    // Fan around the ring's first vertex. This cap winds (0, j+1, j) and the far
                    // cap winds (0, j, j+1), so the two face opposite ways.
                    for (int j = 1; j < k_Sides; j++)
                    {
                        _tris[tpos++] = capOffset;
                        _tris[tpos++] = (capOffset + j + 1);
                        _tris[tpos++] = (capOffset + j);
                    }
                }

                capOffset = vpos;
                // The far cap uses the deform matrix at d = 1.
                d = 1;
                _wtm = _manipulator.GetDeformMat(d);
                delta.x = Mathf.Sin(degrees);
                delta.z = Mathf.Cos(degrees);
                for (int j = 0; j <= _unitShapeVertices.Length; j++)
                {
                    Vector3 p = _tm.MultiplyPoint3x4(_unitShapeVertices[j % _unitShapeVertices.Length] + delta);
                    _verts[vpos] = _wtm.MultiplyPoint3x4(p);
                    if (recalc)
                    {
                        uv.y = 0;
                        uv.x = 0;
                        _uvs[vpos++] = uv;
                    }
                    else
                    {
                        vpos++;
                    }
                }

                //generate triangle
                if (recalc)
                {
                    for (int j = 1; j < k_Sides; j++)
                    {
                        _tris[tpos++] = capOffset;
                        _tris[tpos++] = (capOffset + j);
                        _tris[tpos++] = (capOffset + j + 1);
                    }
                }
            }

            // Body rings start after the cap vertices; with caps on, that is index 18.
            capOffset = vpos;

            for (int i = 0; i <= segs; i++)
            {
                float d = (float)i / (float)segs;
                float t = d;
                delta.x = Mathf.Sin(degrees);
                delta.z = Mathf.Cos(degrees);

                // For the first ring, T is the transformed start tangent and N points from the
                // curve start to the first profile vertex, giving v1 = T × N. Every later ring
                // passes the current N and v1 to CalcFrame by reference.
                if (i == 0)
                {
                    _wtm = _manipulator.GetDeformMat(d);
                    T = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);
                    N = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(_unitShapeVertices[0])) -
                         _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    v1 = Vector3.Cross(T, N);
                }
                else
                {
                    Vector3 P = _manipulator.Interp(d);
                    T = _manipulator.Velocity(d).normalized;
                    _wtm = _manipulator.CalcFrame(T, ref N, ref v1);


                    // The frame from CalcFrame is then moved to the interpolated point on the
                    // curve.
                    MatrixUtility.SetTrans(ref _wtm, P);
                }

                for (int j = 0; j <= _unitShapeVertices.Length; j++)
                {
                    Vector3 p = _tm.MultiplyPoint3x4(_unitShapeVertices[j % _unitShapeVertices.Length] + delta);
                    _verts[vpos] = _wtm.MultiplyPoint3x4(p);
                    // uv.y runs along the string in length units, and uv.x goes around the ring
                    // offset by t. With TotalLength 90, ring 45 of 90 has d = 0.5 and uv.y = 45,
                    // and its vertex j = 4 gets uv.x = 0.5 + 0.5 = 1.
                    uv.y = d * v;
                    uv.x = (float)j / (float)_unitShapeVertices.Length + t;
                    _uvs[vpos++] = uv;
                }
            }

            if (recalc)
            {
                // Two triangles per quad between rings i and i + 1. Since j + 1 is at most
                // k_Sides, the modulo never wraps, and the seam uses the repeated vertex. With i =
                // 0, j = 0 and capOffset 18, the triangles are (18, 28, 27) and (18, 19, 28).
                int vlen = k_Sides + 1;
                for (int i = 0; i < segs; i++)
                {
                    for (int j = 0; j < k_Sides; j++)
                    {
                        _tris[tpos++] = (i * vlen + j) + capOffset;
                        _tris[tpos++] = ((i + 1) * vlen + (j + 1) % vlen) + capOffset;
                        _tris[tpos++] = ((i + 1) * vlen + j) + capOffset;
                        _tris[tpos++] = (i * vlen + j) + capOffset;
                        _tris[tpos++] = (i * vlen + (j + 1) % vlen) + capOffset;
                        _tris[tpos++] = ((i + 1) * vlen + (j + 1) % vlen) + capOffset;
                    }
                }
            }

            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
            }
            // Clearing first stops the old triangle indices from pointing past a shorter vertex
            // array. With an unchanged count, the triangles from the earlier build stay in place.
            if (recalc)
            {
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

            // Bounds and normals are recomputed on every build because the vertices move each
            // time.
            _manipulator.Mesh.RecalculateBounds();
            _manipulator.Mesh.RecalculateNormals();

            BuildObjectLinksForStudio();
        }

        /// <summary>
        /// SubPartForFlexibleMesh is dereferenced without a check, so it must be set before the
        /// first build.
        /// </summary>
        void BuildObjectLinksForStudio()
        {
            // Set control points for flexible mesh
            List<Vector3> controlPoints = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;
            // Control point i is mass i + 1, since mass 0 is the head, and MassesPos has one
            // padding entry in front, hence i + 2.
            for (int i = 0; i < controlPoints.Count; ++i)
            {
                controlPoints[i] = _manipulator.MassesPos[i + 2];
            }

            // Link the mesh to the sub-part model
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace =
                _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider =
                _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();

            // Apply offset for Head/Tail
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        void BuildUnitShapeVertices(float rad)
        {
            if (_unitShapeVertices == null || _unitShapeVertices.Length != k_Sides)
            {
                _unitShapeVertices = new Vector3[k_Sides];
            }

            // Eight points on a circle in the XZ plane, starting on +z. With radius 1.5, i = 0
            // gives (0, 0, 1.5) and i = 2 gives (1.5, 0, 0).
            for (int i = 0; i < k_Sides; i++)
            {
                float f = (float)i / (float)k_Sides * Mathf.PI * 2.0f;
                _unitShapeVertices[i] = new Vector3(Mathf.Sin(f) * rad, 0, Mathf.Cos(f) * rad);
            }
        }
    }
}
