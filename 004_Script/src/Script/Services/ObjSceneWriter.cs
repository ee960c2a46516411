/*
 * Exports the active model as a Wavefront OBJ file with a companion MTL file. WriteSceneAsObjAsync
 * first drains a queue of parts, carrying each part's accumulated transform and resolved color. It
 * appends each part's mesh vertices, normals and UVs into one ObjData and groups its triangles
 * into submeshes by color id. It then writes one material per color, followed by all v, vn and vt
 * lines and the face lines grouped by material. Both phases yield to the player loop every so
 * often and report progress, so a large export is spread over several frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Cysharp.Threading.Tasks;
using Script.Supports;
using UnityEngine;

namespace Script.Services
{
    public class ObjSceneWriter : IObjSceneWriter
    {
        private readonly ILoadedFileService _loadedFileService;
        private readonly IColorLibrary _colorLibrary;
        
        /// <summary>
        /// Number of parts handled before collection yields a frame and reports progress.
        /// </summary>
        private const int k_MaxPartsProcessedPerFrame = 100;
        /// <summary>
        /// Number of lines written before the writer yields a frame; the counter carries over
        /// across the v, vn, vt and f sections instead of restarting for each.
        /// </summary>
        private const int k_MaxLinesWrittenPerFrame = 10000;

        // Cache for ColorCode to LDraw color ID
        private static readonly Dictionary<Color, int> s_ColorToLDraw = new();

        // .obj writer utility class
        private class ObjData
        {
            /// <summary>
            /// Vertices, Normals and UVs are kept the same length, one entry per vertex, so one
            /// index addresses all three in the face lines.
            /// </summary>
            public readonly List<Vector3> Vertices = new();
            public readonly List<Vector3> Normals = new();
            public readonly List<Vector2> UVs = new();
            /// <summary>
            /// Submeshes in the order each color was first met; this order decides the order of
            /// materials in the MTL file and of usemtl groups in the OBJ file.
            /// </summary>
            public readonly List<ObjSubMesh> SubsMeshes = new ();
        }

        private class ObjSubMesh
        {
            /// <summary>
            /// The color id as text, so color 4 becomes material "4".
            /// </summary>
            public string MaterialName;
            public int ColorId;
            /// <summary>
            /// Zero-based indices into ObjData.Vertices, three per triangle, already stored with
            /// reversed winding.
            /// </summary>
            public readonly List<int> Triangles = new ();
        }
        
        public ObjSceneWriter(ILoadedFileService loadedFileService, IColorLibrary colorLibrary)
        {
            _loadedFileService = loadedFileService;
            _colorLibrary = colorLibrary;
        }
        
        public async UniTask WriteSceneAsObjAsync(
            string objPath, 
            Matrix4x4 transform, 
            IProgress<BasicProgressData> progress = null)
        {
            // Y flip and z flip matching LSynth
            Matrix4x4 yFlipMatrix = Matrix4x4.Scale(new Vector3(-1, 1f, 1)) * 
                                    Matrix4x4.Rotate(Quaternion.Euler(180f, 0, 0));
            // The flip matrix is applied after the caller's transform. Rotating 180 degrees about
            // X maps (x,y,z) to (x,-y,-z), and the scale then negates x, so (1,2,3) ends at
            // (-1,-2,-3). This mirror reverses handedness, which is why triangle winding is
            // flipped during collection.
            ObjData objData = await CollectSceneData(yFlipMatrix * transform, progress);
            await WriteObjData(objPath, objData, progress);
        }
        
        /// <summary>
        /// Seeds the queue with every direct sub-part of every step of the active model, with
        /// parent color 0, then drains it. Handling a part may enqueue its children, so traversal
        /// is breadth-first and stops once no part adds more. The five scratch lists are allocated
        /// once here and reused for every part.
        /// </summary>
        private async UniTask<ObjData> CollectSceneData(Matrix4x4 transform,
            IProgress<BasicProgressData> progress)
        {
            var objData = new ObjData();
            // Maps a color id to its submesh, so each color gets a single material across the
            // whole scene.
            var subMeshes = new Dictionary<int, ObjSubMesh>();

            var vertexList = new List<Vector3>();
            var normalList = new List<Vector3>();
            var uvList = new List<Vector2>();
            var colorList = new List<Color>();
            var indexList = new List<int>();

            // Start from root steps
            var activeModel = _loadedFileService.LoadedFile.ActiveModel;
            var steps = activeModel.Steps;
            var partQueue = new Queue<QueuedPart>(
                steps.SelectMany(s => s.SubParts).Select(p => new QueuedPart
                {
                    Part = p,
                    ParentTransform = transform,
                    ParentColor = 0
                })
            );
            
            int partsProcessedThisFrame = 0;
            int partsProcessed = 0;
            // TotalBricks is used as the progress total; progress is reported only at the yields,
            // once per 100 parts, and not again after the loop ends.
            int partsCount = _loadedFileService.LoadedFile.ActiveModel.TotalBricks;
            while (partQueue.TryDequeue(out var item))
            {
                AddPartToObjData(item, vertexList, normalList, uvList, colorList, indexList, objData, subMeshes, partQueue);
                
                // Yield regularly to keep the app responsive during the generation process. 
                partsProcessed++;
                partsProcessedThisFrame++;
                if (partsProcessedThisFrame < k_MaxPartsProcessedPerFrame)
                {
                    continue;
                }
                await UniTask.Yield();
                partsProcessedThisFrame = 0;
                progress?.Report(new BasicProgressData(partsCount, partsProcessed, "Collecting model data"));
            }
            
            return objData;
        }
        
        /// <summary>
        /// Appends one queued part's geometry and enqueues its children. A part without a Model is
        /// skipped together with everything below it.
        /// </summary>
        private void AddPartToObjData(QueuedPart item, 
            List<Vector3> vertexList, List<Vector3> normalList, List<Vector2> uvList, 
            List<Color> colorList, List<int> indexList, ObjData objData, 
            Dictionary<int, ObjSubMesh> subMeshes, Queue<QueuedPart> partQueue)
        {
            if (item.Part.Model == null)
                return;
            
            // Parent transform times the part's local matrix, so children enqueued below carry the
            // full chain from the root.
            Matrix4x4 transform = item.ParentTransform * item.Part.TransformMatrix;
            // Code 16 takes the parent's resolved color and any other code replaces it: a child
            // with 16 under a parent resolved to 4 gets 4. Root parts inherit 0.
            int partColor = item.Part.ColorCode == 16 ? item.ParentColor : item.Part.ColorCode;

            // LOCAL helper function to extract vertex attributes, with similar logic to Unity build in LSynth
            void AddVertexArray(Mesh mesh, int[] colorIds)
            {
                if (!mesh)
                {
                    return;
                }
                
                // These lists are shared across all parts and cleared here so values from the
                // previous mesh never mix in.
                vertexList.Clear();
                normalList.Clear();
                uvList.Clear();
                colorList.Clear();
                    
                mesh.GetVertices(vertexList);
                mesh.GetNormals(normalList);
                mesh.GetUVs(0, uvList);
                mesh.GetColors(colorList);

                // Vertex count before this mesh; its mesh-local triangle indices are shifted by
                // this amount.
                int beforeAddCount = objData.Vertices.Count;
                for (var i = 0; i < vertexList.Count; i++)
                {
                    objData.Vertices.Add(transform.MultiplyPoint(vertexList[i]));
                    // Missing normals or UVs are padded with zeros so that both lists stay
                    // parallel to Vertices.
                    if (i < normalList.Count)
                    {
                        objData.Normals.Add(transform.MultiplyVector(normalList[i]));
                    }
                    else
                    {
                        objData.Normals.Add(Vector3.zero);
                    }

                    if (i < uvList.Count)
                    {
                        objData.UVs.Add(uvList[i]);
                    }
                    else
                    {
                        objData.UVs.Add(Vector2.zero);
                    }
                }

                indexList.Clear();
                // Reads triangles from submesh 0 only.
                mesh.GetTriangles(indexList, 0);

                for (var i = 0; i < indexList.Count; i += 3)
                {
                    var i0 = indexList[i];
                    var i1 = indexList[i + 1];
                    var i2 = indexList[i + 2];

                    // Line below is different from LSynth. We can't just use color id from model, we actually have to find
                    // it from vertex color. Unlike Unity build, here when export line section exists, we actually have
                    // correct colors associated with it
                    int colorId = partColor;
                    // When the mesh has vertex colors, the color of the triangle's first vertex
                    // picks its color id, looked up first in the static cache and then in the
                    // color library. Otherwise the part's resolved color is used.
                    if (colorList.Count > i0)
                    {
                        Color vertexColor = colorList[i0];
                        if (!s_ColorToLDraw.TryGetValue(vertexColor, out colorId))
                        {
                            colorId = _colorLibrary.GetLDrawCodeForColor(vertexColor);
                            s_ColorToLDraw[vertexColor] = colorId;
                        }
                    }
                    if (!subMeshes.TryGetValue(colorId, out ObjSubMesh subMesh))
                    {
                        subMesh = new ObjSubMesh
                        {
                            MaterialName = colorId.ToString(),
                            ColorId = colorId
                        };
                        subMeshes[colorId] = subMesh;
                        objData.SubsMeshes.Add(subMesh);
                    }

                    // We need to flip cw/ccw, as transform reverses their order
                    subMesh.Triangles.Add(i2 + beforeAddCount);
                    // With 120 vertices already stored, mesh triangle (0,1,2) is stored as 122,
                    // 121, 120.
                    subMesh.Triangles.Add(i1 + beforeAddCount);
                    subMesh.Triangles.Add(i0 + beforeAddCount);
                }
            }
            
            // Extract vertex array using the same logic as LSynth's UpdateMesh
            if (item.Part.Model.IsOptimized)
            {
                // Optimized models add two meshes, then enqueue their subPartsForDividingVertex
                // with this part's transform and color.
                AddVertexArray(item.Part.Model.MeshForFace, null);
                AddVertexArray(item.Part.Model.MeshForColoredFace, item.Part.Model.m_colorArray_coloredface);

                if (item.Part.Model.subPartsForDividingVertex != null)
                {
                    foreach (LDrawPart part in item.Part.Model.subPartsForDividingVertex)
                    {
                        partQueue.Enqueue(new QueuedPart
                        {
                            Part = part,
                            ParentTransform = transform,
                            ParentColor = partColor
                        });
                    }
                }
            }
            else if (item.Part.Model.IsRenderedAsSubModel)
            {
                // Sub-models add no geometry of their own; every part of every step is enqueued
                // instead. A model that is neither optimized nor a sub-model adds nothing.
                foreach (var step in item.Part.Model.Steps)
                {
                    foreach (var part in step.SubParts)
                    {
                        partQueue.Enqueue(new QueuedPart
                        {
                            Part = part,
                            ParentTransform = transform,
                            ParentColor = partColor
                        });
                    }
                }
            }
        }
        
        /// <summary>
        /// Queue entry pairing a part with its parent's accumulated transform and resolved color.
        /// </summary>
        private struct QueuedPart
        {
            public LDrawPart Part;
            public Matrix4x4 ParentTransform;
            public int ParentColor;
        }

        /// <summary>
        /// Writes the MTL file completely and closes it, then writes the OBJ file: mtllib, all v,
        /// vn and vt lines, then a usemtl line and face lines for each submesh.
        /// </summary>
        private async UniTask WriteObjData(string objPath, ObjData objData, 
            IProgress<BasicProgressData> progress)
        {
            // Line counter for progress reporting
            int currentVertexCount;
            // The total counts one line per vertex, normal, UV and triangle, matching the
            // increments made below.
            int toVertexCount = objData.Vertices.Count + objData.Normals.Count + objData.UVs.Count +
                                objData.SubsMeshes.Sum(subMesh => subMesh.Triangles.Count) / 3;

            // Write obj file
            string mtlPath = Path.GetFileNameWithoutExtension(objPath);
            // mtlPath holds only the file name without extension, so the mtllib reference is
            // relative: "out/scene.obj" writes "mtllib scene.mtl" and the material file sits
            // beside it.
            using (var objWriter = new StreamWriter(objPath))
            {
                // Write mtl file
                using (var mtlWriter = new StreamWriter(Path.ChangeExtension(objPath, ".mtl")))
                {
                    foreach (var subMesh in objData.SubsMeshes)
                    {
                        var color = _colorLibrary.GetColorForLDrawCode(subMesh.ColorId);
                        // Kd is written in linear space; invariant formatting keeps '.' as the
                        // decimal separator under any culture.
                        Color linearColor = color.linear;

                        mtlWriter.WriteLine("newmtl " + subMesh.MaterialName);
                        mtlWriter.WriteLine(FormattableString.Invariant($"Kd {linearColor.r} {linearColor.g} {linearColor.b}"));
                    }
                }

                objWriter.WriteLine("mtllib " + mtlPath + ".mtl");

                currentVertexCount = 0;
                
                // Write vertices
                int linesWritten = 0;
                foreach (var v in objData.Vertices)
                {
                    objWriter.WriteLine(FormattableString.Invariant($"v {v.x} {v.y} {v.z}"));
                    currentVertexCount++;
                    linesWritten++;
                    if (linesWritten >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWritten = 0;
                        progress?.Report(new BasicProgressData(toVertexCount, currentVertexCount, "Writing model data"));
                    }
                }

                // Write normals
                foreach (var n in objData.Normals)
                {
                    objWriter.WriteLine(FormattableString.Invariant($"vn {n.x} {n.y} {n.z}"));
                    currentVertexCount++;
                    linesWritten++;
                    if (linesWritten >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWritten = 0;
                        progress?.Report(new BasicProgressData(toVertexCount, currentVertexCount, "Writing model data"));
                    }
                }

                // Write UVs
                foreach (var uv in objData.UVs)
                {
                    objWriter.WriteLine(FormattableString.Invariant($"vt {uv.x} {uv.y}"));
                    currentVertexCount++;
                    linesWritten++;
                    if (linesWritten >= k_MaxLinesWrittenPerFrame)
                    {
                        await UniTask.Yield();
                        linesWritten = 0;
                        progress?.Report(new BasicProgressData(toVertexCount, currentVertexCount, "Writing model data"));
                    }
                }

                // Write faces
                foreach (var subMesh in objData.SubsMeshes)
                {
                    objWriter.WriteLine("usemtl " + subMesh.MaterialName);
                    for (int t = 0; t < subMesh.Triangles.Count; t += 3)
                    {
                        // OBJ indices are one-based, and because the v, vt and vn lists are
                        // parallel, one number serves all three: stored index 120 becomes
                        // "121/121/121".
                        int i0 = subMesh.Triangles[t] + 1;
                        int i1 = subMesh.Triangles[t + 1] + 1;
                        int i2 = subMesh.Triangles[t + 2] + 1;
                        objWriter.WriteLine($"f {i0}/{i0}/{i0} {i1}/{i1}/{i1} {i2}/{i2}/{i2}");
                        currentVertexCount++;
                        linesWritten++;
                        if (linesWritten >= k_MaxLinesWrittenPerFrame)
                        {
                            await UniTask.Yield();
                            linesWritten = 0;
                            progress?.Report(new BasicProgressData(toVertexCount, currentVertexCount, "Writing model data"));
                        }
                    }
                }
            }
        }
    }
}
