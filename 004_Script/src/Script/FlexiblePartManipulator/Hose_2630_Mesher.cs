/*
 * Builds the render and collider meshes of a hose as a tube swept along the manipulator's curve,
 * then hands them to the flexible part's model. Each call samples the curve at two points per unit
 * of TotalLength and carries a frame from sample to sample. At each sample it places a 16-sided
 * ring whose radius, small or large, depends on the link index there. Vertex and UV buffers are
 * kept between calls, and triangle indices are rebuilt only when the vertex count changes, since
 * they depend on nothing else.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_2630_Mesher : FlexiblePartManipulatorMesherBase
    {
        /// <summary>
        /// Supplies the curve (Interp, Velocity, frames), link indices and mass positions, and owns
        /// the two output meshes.
        /// </summary>
        private Hose_2630_Manipulator _manipulator;

        /// <summary>
        /// Each ring writes k_Sides + 1 vertices; the extra one is a seam copy of the first, so U
        /// can reach 1. With two samples per unit, a TotalLength of 10 gives 20 segments and 21
        /// regular rings.
        /// </summary>
        private const int k_Sides = 16;
        private const float k_SegsPerUnit = 2f;
        public const float k_SmallStrandRadius = 2.5f;
        public const float k_LargeStrandRadius = 4f;

        /// <summary>
        /// Buffers reused across calls; _tris and _trisForCollider hold identical indices.
        /// </summary>
        private Vector3[] _verts;
        private Vector2[] _uvs;
        private int[] _tris;
        private int[] _trisForCollider;
        /// <summary>
        /// _tm is a fixed rotation applied to every unit ring point; _wtm is the per-sample frame
        /// that places a ring on the curve.
        /// </summary>
        private Matrix4x4 _tm;
        private Matrix4x4 _wtm;
        private Vector3[] _unitSmallTubeVertices;
        private Vector3[] _unitLargeTubeVertices;

        public Hose_2630_Mesher(Hose_2630_Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        /// <summary>
        /// Reads the curve at call time and ends by pushing the meshes and tip positions into the
        /// model.
        /// </summary>
        public override void BuildMesh()
        {
            var length = _manipulator.TotalLength;
            var strandSegments = (int)(_manipulator.TotalLength * k_SegsPerUnit);

            BuildUnitMeshVertices();
            
            // Room for one ring per segment plus LinkCount more. The regular rings need
            // strandSegments + 1, each switch between radii adds one ring, and padding fills the
            // rest. Example: 20 segments and 5 links give 25 rings of 17, i.e. 425 vertices.
            var totalVertices = (strandSegments + _manipulator.LinkCount) * (k_Sides + 1);
            var totalTriangles = 2 * k_Sides * (strandSegments + _manipulator.LinkCount + 1);
            
            if (_verts == null || _verts.Length != totalVertices)
            {
                _verts = new Vector3[totalVertices];
            }
            
            // _uvs is sized together with _verts, so a reallocation here means the vertex count
            // changed and the index buffers must be rebuilt; otherwise the earlier indices still
            // fit.
            var regenerateTriangles = false;
            if (_uvs == null || _uvs.Length != totalVertices)
            {
                _uvs = new Vector2[totalVertices];
                _tris = new int[totalTriangles * 3];
                _trisForCollider = new int[totalTriangles * 3];
                regenerateTriangles = true;
            }

            _tm = Matrix4x4.identity;
            // A quarter turn about X, applied to each unit ring before the frame transform, tilts
            // the ring out of the XZ plane it is built in.
            MatrixUtility.RotateX(ref _tm, -Mathf.PI / 2f);
            var vertexCounter = 0;
            var triangleCounter = 0;
            var triangleColliderCounter = 0; 
            var uvCounter = 0;
            var uv = Vector2.zero;

            // These persist across iterations: CalcFrame updates normal and binormal by ref, so
            // each ring's orientation continues from the previous one.
            var velocity = Vector3.zero;
            var normal = Vector3.zero;
            var binormal = Vector3.zero;
            
            var tubeVerticesToUse = _unitSmallTubeVertices;
            for (var i = 0; i <= strandSegments; ++i)
            {
                var t = i / (float)strandSegments;
                Vector3 origin;
                // The frame is seeded once. The tangent comes from Velocity(0) and the normal from
                // the direction between the curve start and the first ring vertex, both taken
                // through the deform matrix; the binormal completes the set.
                if (i == 0)
                {
                    //calculate transform matrix for start point with initial velocity..
                    _wtm = _manipulator.GetDeformMat(t);
                    velocity = _wtm.MultiplyVector(_manipulator.Velocity(0).normalized);
                    normal = (_wtm.MultiplyPoint3x4(_tm.MultiplyPoint3x4(tubeVerticesToUse[0])) - _wtm.MultiplyPoint3x4(_manipulator.Interp(0))).normalized;
                    binormal = Vector3.Cross(velocity, normal);
                }
                
                origin = _manipulator.Interp(t);
                velocity = _manipulator.Velocity(t).normalized;
                //calculate transform matrix
                _wtm = _manipulator.CalcFrame(velocity, ref normal, ref binormal);

                // CalcFrame supplies only orientation; the translation is the curve point, so the
                // ring is centred on it.
                MatrixUtility.SetTrans(ref _wtm, origin);
                var currentPoint = _manipulator.GetCurrentPoint(t);

                Vector3[] nextTubeVertices;
                // Even link indices and the link at LinkCount - 1 or later use the small radius,
                // and other odd ones use the large radius. Example: with 10 links, link 3 is large
                // but link 9 is small.
                if (currentPoint % 2 == 0 || currentPoint >= _manipulator.LinkCount - 1)
                {
                    nextTubeVertices = _unitSmallTubeVertices;
                }
                else
                {
                    nextTubeVertices = _unitLargeTubeVertices;
                }
                
                // On a radius change the old profile is written once more in this same frame
                // before the new one. The two rings coincide, so the radius steps sharply instead
                // of tapering over a segment; this extra ring is what the LinkCount term in the
                // capacity covers.
                if (tubeVerticesToUse != nextTubeVertices)
                {
                    // j runs to Length inclusive, and j % Length wraps back to point 0 for the
                    // seam copy, whose U is 1 instead of 0.
                    for (var j = 0; j <= tubeVerticesToUse.Length; ++j)
                    {
                        var unitVertice = _tm.MultiplyPoint3x4(tubeVerticesToUse[j % tubeVerticesToUse.Length]);
                        _verts[vertexCounter] = _wtm.MultiplyPoint3x4(unitVertice);
                        uv.y = t * length;
                        uv.x = (float)j / (float)tubeVerticesToUse.Length;
                        _uvs[vertexCounter++] = uv;
                    }
                    tubeVerticesToUse = nextTubeVertices;
                }

                // V is distance along the hose: t = 0.5 on a length of 10 gives V = 5.
                for (var j = 0; j <= tubeVerticesToUse.Length; ++j)
                {
                    var unitVertice = _tm.MultiplyPoint3x4(tubeVerticesToUse[j % tubeVerticesToUse.Length]);
                    _verts[vertexCounter] = _wtm.MultiplyPoint3x4(unitVertice);
                    uv.y = t * length;
                    uv.x = (float)j / (float)tubeVerticesToUse.Length;
                    _uvs[vertexCounter++] = uv;
                }
            }

            // Rings not written this pass repeat the last written ring, so their triangles collapse.
            for (var k = vertexCounter; k < _verts.Length; ++k)
            {
                // Copies from exactly one ring back, so every padding ring equals the last written
                // ring.
                _verts[k] = _verts[k - (k_Sides + 1)];
                _uvs[k] = _uvs[k - (k_Sides + 1)];
            }

            //generate topology. (index of triangles)
            if (regenerateTriangles)
            {
                const int verticesPerSegment = k_Sides + 1;
                // Each pass joins the ring that starts at vertex to the next ring, 17 vertices on.
                // The bound stops one ring before the end, so R rings give R - 1 bands.
                for (int i = verticesPerSegment, vertex = 0; vertex < _verts.Length - i; vertex += i)
                {
                    for (var j = 0; j < k_Sides; ++j)
                    {
                        _tris[triangleCounter++] = vertex + j;
                        // (j + 1) % i never wraps because j + 1 is at most 16, so the last quad
                        // uses the seam vertex. For j = 15 the triangles are (15, 33, 32) and (15,
                        // 16, 33), relative to vertex.
                        _tris[triangleCounter++] = vertex + i + (j + 1) % i;
                        _tris[triangleCounter++] = vertex + i + j;
                        _tris[triangleCounter++] = vertex + j;
                        _tris[triangleCounter++] = vertex + (j + 1) % i;
                        _tris[triangleCounter++] = vertex + i + (j + 1) % i;
                        
                        _trisForCollider[triangleColliderCounter++] = vertex + j;
                        _trisForCollider[triangleColliderCounter++] = vertex + i + (j + 1) % i;
                        _trisForCollider[triangleColliderCounter++] = vertex + i + j;
                        _trisForCollider[triangleColliderCounter++] = vertex + j;
                        _trisForCollider[triangleColliderCounter++] = vertex + (j + 1) % i;
                        _trisForCollider[triangleColliderCounter++] = vertex + i + (j + 1) % i;
                    }
                }
            }
            
            // Both meshes are created together on first use; MarkDynamic tells Unity the render
            // mesh is updated often.
            if (_manipulator.Mesh == null)
            {
                _manipulator.Mesh = new Mesh();
                _manipulator.Mesh.MarkDynamic();
                _manipulator.MeshForCollider = new Mesh();
            }

            if (regenerateTriangles)
            {
                // Clear drops the old triangles before the new vertex array is assigned, so no
                // index points past the new vertex array.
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
                // Same vertex count as before, so only positions and UVs change and the stored
                // triangles stay.
                _manipulator.Mesh.vertices = _verts;
                _manipulator.Mesh.uv = _uvs;
                _manipulator.MeshForCollider.vertices = _verts;
            }
            
            _manipulator.Mesh.RecalculateBounds();
            // Normals only for the render mesh; the collider mesh gets bounds alone.
            _manipulator.Mesh.RecalculateNormals();
            _manipulator.MeshForCollider.RecalculateBounds();
            
            BuildObjectLinksForStudio();
        }
        
        /// <summary>
        /// Copies mass positions into the model's control-point list, skipping the first two
        /// MassesPos entries; the list's current length sets how many are copied. It then attaches
        /// both meshes to the flexible sub-part, notifies it, and moves the tip parts.
        /// </summary>
        private void BuildObjectLinksForStudio()
        {
            var links = _manipulator.FlexiblePart.Model.ControlPointPositionForFlexiblePart;

            for (var i = 0; i < links.Count; i++)
            {
                links[i] = _manipulator.MassesPos[i + 2];
            }

            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForFace = _manipulator.Mesh;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.meshForCollider = _manipulator.MeshForCollider;
            _manipulator.FlexiblePart.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();
            _manipulator.HeadPart.Position = _manipulator.HeadPosition;
            _manipulator.TailPart.Position = _manipulator.TailPosition;
        }

        /// <summary>
        /// Both unit rings are filled in the XZ plane at the same angles, and the arrays are
        /// allocated only on the first call because k_Sides is constant. Example: i = 4 gives angle
        /// π/2, i.e. (2.5, 0, 0) on the small ring and (4, 0, 0) on the large one.
        /// </summary>
        private void BuildUnitMeshVertices()
        {
            if (_unitSmallTubeVertices == null || _unitSmallTubeVertices.Length != k_Sides)
            {
                _unitSmallTubeVertices = new Vector3[k_Sides];
            }
            
            if(_unitLargeTubeVertices == null || _unitLargeTubeVertices.Length != k_Sides)
            {
                _unitLargeTubeVertices = new Vector3[k_Sides];
            }
            
            for (var i = 0; i < k_Sides; ++i)
            {
                var angle = (i / (float)k_Sides) * Mathf.PI * 2f;
                _unitSmallTubeVertices[i] = new Vector3(Mathf.Sin(angle) * k_SmallStrandRadius, 0, Mathf.Cos(angle) * k_SmallStrandRadius);
                _unitLargeTubeVertices[i] = new Vector3(Mathf.Sin(angle) * k_LargeStrandRadius, 0, Mathf.Cos(angle) * k_LargeStrandRadius);
            }
        }
    }
}
