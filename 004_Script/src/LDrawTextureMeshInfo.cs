/*
 * Builds a tree of mesh data from an LDraw model: main-color triangles, separately colored
 * triangles and line edges, each kept as a vertex list plus a list of meshes that index into it.
 * CollectModelMeshInfo walks every step's primitives and turns lines, triangles and quads into
 * pooled vertices and meshes. A referenced part becomes a child node carrying its matrix and
 * isInverted, or, when the root's path type is PathType.P, its optimized arrays are transformed
 * and copied straight into this node. Every vertex records which meshes use it and at which
 * corner, which lets SortAndMergeVertices join coincident vertices and renumber the meshes.
 * Flatten, ApplyMatrixAndIsInverted and CopyWithoutChildren reshape the tree, and AssignToModel
 * writes one node's lists into a model's arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

#region LDrawTextureMeshInfo Class
/// <summary>
/// Holds three parallel pairs of lists: vertexList with faceList, coloredVertexList with
/// coloredFaceList, and vertexListForEdge with edgeList. Each mesh's vertex indexes are positions
/// in the vertex list of its own pair, so any reorder or append must also update the meshes.
/// </summary>
public class LDrawTextureMeshInfo
{
	/// <summary>
	/// Starts empty, with an identity matrix and no inversion, so a node nobody has configured
	/// transforms nothing.
	/// </summary>
	public LDrawTextureMeshInfo()
	{
		this.vertexList = new List<Vertex>();
		this.faceList = new List<IMesh>();
		this.coloredVertexList = new List<Vertex>();
		this.coloredFaceList = new List<IMesh>();
		this.vertexListForEdge = new List<Vertex>();
		this.edgeList = new List<IMesh>();
		childList = new List<LDrawTextureMeshInfo>();
		matrix = Matrix4x4.identity;
		isInverted = false;
		hasUV = false;
	}

	/// <summary>
	/// When true, this node's faces are wound the other way relative to its parent; Flatten and
	/// ApplyMatrixAndIsInverted read it.
	/// </summary>
	public bool isInverted;
	public List<LDrawTextureMeshInfo> childList;
	/// <summary>
	/// Transform from this node's space into its parent's space; ApplyMatrixAndIsInverted resets it
	/// to identity once it has been baked in.
	/// </summary>
	public Matrix4x4 matrix;
	public string modelFileName;

	/// <summary>
	/// Vertices of faces drawn in the main color; faceList indexes into this list.
	/// </summary>
	public List<Vertex> vertexList;
	public List<IMesh> faceList;
	/// <summary>
	/// Vertices of faces with their own color; each vertex carries its colorCode, and AssignToModel
	/// writes those codes out.
	/// </summary>
	public List<Vertex> coloredVertexList;
	public List<IMesh> coloredFaceList;
	/// <summary>
	/// Line vertices; each edge in edgeList holds two indexes into this list.
	/// </summary>
	public List<Vertex> vertexListForEdge;
	public List<IMesh> edgeList;
	/// <summary>
	/// Only CollectModelMeshInfo sets this, once any triangle or quad with UVs is collected.
	/// </summary>
	public bool hasUV;

	/// <summary>
	/// Runs two passes over the steps. The first makes sure every linked part's model is optimized,
	/// so its m_ arrays exist. The second converts primitives. Three running counters always equal
	/// the current Count of vertexList, coloredVertexList and vertexListForEdge, so each new mesh
	/// can refer to vertices appended in the same call. Recurses into sub-models unless the root's
	/// path type is P, and ends with SortAndMergeVertices.
	/// </summary>
	public static LDrawTextureMeshInfo CollectModelMeshInfo(LDrawModel rootModel, bool useMainPool)
	{
		LDrawTextureMeshInfo returnInfo = new LDrawTextureMeshInfo();
		returnInfo.modelFileName = rootModel.FileName;

		int vertexCount = 0;
		int vertexCountForColoredFace = 0;
		int vertexCountForEdge = 0;

		//The renderer does not support inverted normals. Light is always applied to the outside.
		//Therefore, parts that are inverted or scaled are reloaded without optimization and optimized again.
		#region DisableShowModels
        foreach (LDrawStep step in rootModel.Steps)
        {
		    List<LDrawPrimitive> primitiveList = step.SubPrimitives;
			for (int i = 0; i < primitiveList.Count; i++)
			{
				LDrawPrimitive primitive = primitiveList[i];
				if (primitive as LDrawPart != null)
				{
					LDrawPart linkModel = primitive as LDrawPart;
					if (linkModel != null && linkModel.Model != null)
					{
						// An unoptimized model is optimized here. An optimized one is reloaded
						// only if the part is inverted or the absolute value of Det is not exactly
						// 1, and only if one of its three meshes already exists.
						if (!linkModel.Model.IsOptimized)
						{
							linkModel.Model.optimize(useMainPool);
						}
						else if ((linkModel.IsInverted || System.Math.Abs(linkModel.Det) != 1f))
						{
                            if (linkModel.Model.meshForFace != null 
								|| linkModel.Model.meshForEdge != null 
								|| linkModel.Model.meshForColoredFace != null
							)
							{
								// Replaces the part's model with a fresh load under the
								// lower-cased part name, keeping the same useLOD1 setting, then
								// optimizes it with the same pool choice.
								linkModel.Model = ModelLibrary.Instance.getModelForFileNameReload(linkModel.PartName.ToLower(), linkModel.Model.useLOD1);
								linkModel.Model.optimize(useMainPool);
							}
						}
                    }
				}
			}
		}
		#endregion

		// The pools are chosen by the same useMainPool flag that was passed to optimize above.
		VertexPool vertexPool = VertexPool.GetPool(useMainPool);
		EdgePool edgePool = EdgePool.GetPool(useMainPool);
		FacePool facePool = FacePool.GetPool(useMainPool);

		foreach (LDrawStep step in rootModel.Steps)
		{
			List<LDrawPrimitive> primitiveList = step.SubPrimitives;
			for (int primitiveIndex = 0; primitiveIndex < primitiveList.Count; primitiveIndex++)
			{
				LDrawPrimitive primitive = primitiveList[primitiveIndex];
				// Positions of lines, triangles and quads are used in this model's own space, with
				// no matrix applied.
				Vector3[] orig = primitive.Vertices;
				if (primitive as LDrawLine != null)
				{
					// Each line gets two new vertices and one edge pointing at the positions those
					// vertices take in vertexListForEdge. The (mesh, corner 0 or 1) records are
					// what SortAndMergeVertices uses later to repoint the edge.
					Vertex vertex1 = vertexPool.GenerateVertex(ref orig[0], primitive.ColorCode);
					Vertex vertex2 = vertexPool.GenerateVertex(ref orig[1], primitive.ColorCode);

					returnInfo.vertexListForEdge.Add(vertex1);
					returnInfo.vertexListForEdge.Add(vertex2);

					Edge edge = edgePool.GenerateEdge(vertexCountForEdge, vertexCountForEdge + 1);
					returnInfo.edgeList.Add(edge);
					vertexCountForEdge += 2;
					vertex1.refIMeshList.Add(edge);
					vertex1.refVertexIndexList.Add(0);
					vertex2.refIMeshList.Add(edge);
					vertex2.refVertexIndexList.Add(1);
				}
				else if (primitive as LDrawTriangle != null)
				{
					LDrawTriangle tri = primitive as LDrawTriangle;
					Vertex vertex1 = vertexPool.GenerateVertex(ref orig[0], primitive.ColorCode);
					Vertex vertex2 = vertexPool.GenerateVertex(ref orig[1], primitive.ColorCode);
					Vertex vertex3 = vertexPool.GenerateVertex(ref orig[2], primitive.ColorCode);
					// All three corners share one flat normal; merging can later average it with
					// neighbouring faces.
					Vector3 normal = Studio.Common.Math.GetNormal(orig[0], orig[1], orig[2]);
					vertex1.normal = normal;
					vertex2.normal = normal;
					vertex3.normal = normal;

					Face face = null;
					// Color code MAIN_COLOR goes to the main lists and any other code to the
					// colored lists. For example, if vertexCount is 4, this face becomes (4,5,6)
					// and vertexCount moves to 7.
					if (primitive.ColorCode == LDrawTable.MAIN_COLOR)
					{
						returnInfo.vertexList.Add(vertex1);
						returnInfo.vertexList.Add(vertex2);
						returnInfo.vertexList.Add(vertex3);
						face = facePool.GenerateFace(vertexCount, vertexCount + 1, vertexCount + 2);
						returnInfo.faceList.Add(face);
						vertexCount += 3;
					}
					else
					{
						returnInfo.coloredVertexList.Add(vertex1);
						returnInfo.coloredVertexList.Add(vertex2);
						returnInfo.coloredVertexList.Add(vertex3);
						face = facePool.GenerateFace(vertexCountForColoredFace, vertexCountForColoredFace + 1, vertexCountForColoredFace + 2);
						returnInfo.coloredFaceList.Add(face);
						vertexCountForColoredFace += 3;
					}
					if (tri.HasUV)
					{
						vertex1.textureUV = tri.UVs[0];
						vertex2.textureUV = tri.UVs[1];
						vertex3.textureUV = tri.UVs[2];
						returnInfo.hasUV = true;
					}
					vertex1.refIMeshList.Add(face);
					vertex1.refVertexIndexList.Add(0);
					vertex2.refIMeshList.Add(face);
					vertex2.refVertexIndexList.Add(1);
					vertex3.refIMeshList.Add(face);
					vertex3.refVertexIndexList.Add(2);
				}
				else if (primitive as LDrawQuad != null)
				{
					LDrawQuad quad = primitive as LDrawQuad;
					Vertex vertex1 = vertexPool.GenerateVertex(ref orig[0], primitive.ColorCode);
					Vertex vertex2 = vertexPool.GenerateVertex(ref orig[1], primitive.ColorCode);
					Vertex vertex3 = vertexPool.GenerateVertex(ref orig[2], primitive.ColorCode);
					Vertex vertex4 = vertexPool.GenerateVertex(ref orig[3], primitive.ColorCode);
					// The quad is split along diagonal 0-2 into (0,1,2) and (2,3,0). Corners 0 and
					// 2 lie on both triangles, so they get (normal1 + normal2) / 2, which is not
					// renormalized here. Corners 1 and 3 take their own triangle's normal.
					Vector3 normal1 = Studio.Common.Math.GetNormal(orig[0], orig[1], orig[2]);
					Vector3 normal2 = Studio.Common.Math.GetNormal(orig[2], orig[3], orig[0]);
					vertex1.normal = (normal1 + normal2) / 2.0f;
					vertex2.normal = normal1;
					vertex3.normal = vertex1.normal;
					vertex4.normal = normal2;

					Face face1 = null, face2 = null;
					// With vertexCount 4, the faces are (4,5,6) and (6,7,4), and the counter moves
					// to 8.
					if (primitive.ColorCode == LDrawTable.MAIN_COLOR)
					{
						face1 = facePool.GenerateFace(vertexCount, vertexCount + 1, vertexCount + 2);
						face2 = facePool.GenerateFace(vertexCount + 2, vertexCount + 3, vertexCount);
						returnInfo.vertexList.Add(vertex1);
						returnInfo.vertexList.Add(vertex2);
						returnInfo.vertexList.Add(vertex3);
						returnInfo.vertexList.Add(vertex4);
						returnInfo.faceList.Add(face1);
						returnInfo.faceList.Add(face2);
						vertexCount += 4;
					}
					else
					{
						face1 = facePool.GenerateFace(vertexCountForColoredFace, vertexCountForColoredFace + 1, vertexCountForColoredFace + 2);
						face2 = facePool.GenerateFace(vertexCountForColoredFace + 2, vertexCountForColoredFace + 3, vertexCountForColoredFace);
						returnInfo.coloredVertexList.Add(vertex1);
						returnInfo.coloredVertexList.Add(vertex2);
						returnInfo.coloredVertexList.Add(vertex3);
						returnInfo.coloredVertexList.Add(vertex4);
						returnInfo.coloredFaceList.Add(face1);
						returnInfo.coloredFaceList.Add(face2);
						vertexCountForColoredFace += 4;
					}
					if (quad.HasUV)
					{
						vertex1.textureUV = quad.UVs[0];
						vertex2.textureUV = quad.UVs[1];
						vertex3.textureUV = quad.UVs[2];
						vertex4.textureUV = quad.UVs[3];
						returnInfo.hasUV = true;
					}
					// vertex1 and vertex3 each register two faces: vertex3 is corner 2 of face1
					// and corner 0 of face2, and vertex1 is corner 0 of face1 and corner 2 of
					// face2.
					vertex1.refIMeshList.Add(face1);
					vertex1.refVertexIndexList.Add(0);
					vertex2.refIMeshList.Add(face1);
					vertex2.refVertexIndexList.Add(1);
					vertex3.refIMeshList.Add(face1);
					vertex3.refVertexIndexList.Add(2);
					vertex3.refIMeshList.Add(face2);
					vertex3.refVertexIndexList.Add(0);
					vertex4.refIMeshList.Add(face2);
					vertex4.refVertexIndexList.Add(1);
					vertex1.refIMeshList.Add(face2);
					vertex1.refVertexIndexList.Add(2);
				}
				else if (primitive as LDrawPart != null)
				{
					LDrawPart linkModel = primitive as LDrawPart;
					LDrawModel model = linkModel.Model;
					if (model != null)
					{
                        // For a non-P root, the sub-model is collected into its own child node, in
                        // its own space, with the part's matrix and inversion stored for later.
                        // For a P root, the sub-model's optimized arrays are transformed by
                        // TransformMatrix and appended to this node.
                        if (LDrawPathLibrary.Instance.getPathType(rootModel.FileName) != LDrawPathLibrary.PathType.P) 
                        {
							LDrawTextureMeshInfo child = LDrawTextureMeshInfo.CollectModelMeshInfo(model, useMainPool);
							child.isInverted = linkModel.IsInverted;
							child.matrix = linkModel.TransformMatrix;
							returnInfo.childList.Add(child);
						}
						else
						{
							Matrix4x4 matrix = linkModel.TransformMatrix;
                            Vector3[] optVertexForEdge = model.m_vertexArray_edge;
                            int[] optIndexForEdge = model.m_indexArray_edge;

                            Vector3[] optVertexForFace = model.m_vertexArray_face;
                            int[] optIndexForFace = model.m_indexArray_face;
                            Vector3[] optUVForFace = model.m_uvArray_face;
                            Vector3[] optVertexForColoredFace = model.m_vertexArray_coloredface;
                            int[] optIndexForColoredFace = model.m_indexArray_coloredface;
                            int[] optColorForColoredFace = model.m_colorArray_coloredface;

                            //스터드 색상으로 변환.
                            rootModel.AdjustStudColor(linkModel);

							// Edge 정보 추가.
							if (optVertexForEdge != null)
							{
								// Each optimized edge vertex is moved into the root's space with
								// MultiplyPoint3x4 and takes the part's ColorCode.
								for (int i = 0; i < optVertexForEdge.Length; i++)
								{
									Vector3 pos = matrix.MultiplyPoint3x4(optVertexForEdge[i]);
									Vertex vertex = vertexPool.GenerateVertex(ref pos, linkModel.ColorCode);
									returnInfo.vertexListForEdge.Add(vertex);
								}

								// Optimized indexes start at 0 for this part, so they are offset
								// by the edge vertex count before this part. For example, with a
								// counter of 10, the pair (0,3) becomes the edge (10,13).
								for (int i = 0; i < optIndexForEdge.Length; i += 2)
								{
									int index0 = vertexCountForEdge + optIndexForEdge[i];
									int index1 = vertexCountForEdge + optIndexForEdge[i + 1];

									Edge edge = edgePool.GenerateEdge(index0, index1);
									returnInfo.edgeList.Add(edge);

									returnInfo.vertexListForEdge[index0].refIMeshList.Add(edge);
									returnInfo.vertexListForEdge[index0].refVertexIndexList.Add(0);
									returnInfo.vertexListForEdge[index1].refIMeshList.Add(edge);
									returnInfo.vertexListForEdge[index1].refVertexIndexList.Add(1);
								}
								// The counter advances by the number of vertices, not the number
								// of indexes, to stay equal to vertexListForEdge.Count.
								vertexCountForEdge += optVertexForEdge.Length;
							}

							//일반 Colored Triangle 면 정보 추가.
							if (optVertexForFace != null)
							{
								List<Vertex> refVertexList; ;
								List<IMesh> refFaceList;
								int refVertexCount;
                                // A part in MAIN_COLOR sends its plain faces to the main lists;
                                // any other part color sends them to the colored lists, with that
                                // color on every vertex.
                                if (linkModel.ColorCode == LDrawTable.MAIN_COLOR)
                                {
									refVertexList = returnInfo.vertexList;
									refFaceList = returnInfo.faceList;
									refVertexCount = vertexCount;
                                }
                                else
                                {
									refVertexList = returnInfo.coloredVertexList;
									refFaceList = returnInfo.coloredFaceList;
									refVertexCount = vertexCountForColoredFace;
                                }

								for (int i = 0; i < optVertexForFace.Length; i++)
								{
									// The vertices are appended before the index loop, because
									// that loop reads them back from refVertexList.
									Vector3 pos = matrix.MultiplyPoint3x4(optVertexForFace[i]);
									Vertex vertex = vertexPool.GenerateVertex(ref pos, linkModel.ColorCode);
									refVertexList.Add(vertex);
								}

								for (int i = 0; i < optIndexForFace.Length; i += 3)
								{
									int index0 = refVertexCount + optIndexForFace[i];
									int index1 = refVertexCount + optIndexForFace[i + 1];
									int index2 = refVertexCount + optIndexForFace[i + 2];

									Face face = facePool.GenerateFace(index0, index1, index2);
									refFaceList.Add(face);

                                    Vertex vertex0, vertex1, vertex2;
                                    // For an inverted part, the vertex at index2 is registered as
                                    // corner 0 and the one at index0 as corner 2, while the face
                                    // itself keeps the order (index0, index1, index2).
                                    // SortAndMergeVertices repoints corners from these records,
                                    // and the normal below is computed in this same reversed
                                    // order.
                                    if (linkModel.IsInverted) {
										vertex0 = refVertexList[index2];
										vertex1 = refVertexList[index1];
										vertex2 = refVertexList[index0];
									}
                                    else {
										vertex0 = refVertexList[index0];
										vertex1 = refVertexList[index1];
										vertex2 = refVertexList[index2];
									}

									vertex0.refIMeshList.Add(face);
									vertex0.refVertexIndexList.Add(0);
									vertex1.refIMeshList.Add(face);
									vertex1.refVertexIndexList.Add(1);
									vertex2.refIMeshList.Add(face);
									vertex2.refVertexIndexList.Add(2);

                                    // Normals are recomputed from the transformed corners only
                                    // when the model has an m_uvArray_face. Otherwise these
                                    // vertices keep whatever normal GenerateVertex gave them.
                                    if (optUVForFace != null) {
                                        vertex0.normal = vertex1.normal = vertex2.normal = Studio.Common.Math.GetNormal(vertex0.v, vertex1.v, vertex2.v);
                                    }
                                }
						
								// The counter is raised only after the index loop, so every index
								// in that loop used the base the part started from.
								if (linkModel.ColorCode == LDrawTable.MAIN_COLOR)
								{
									vertexCount += optVertexForFace.Length;
								}
								else
								{
									vertexCountForColoredFace += optVertexForFace.Length;
								}
							}

							//색상이 지정된 Colored Triangle 면 정보 추가.
							if (optVertexForColoredFace != null)
							{
								// Faces with their own color always go to the colored lists, and
								// each vertex takes its color from optColorForColoredFace rather
								// than from the part.
								for (int i = 0; i < optVertexForColoredFace.Length; i++)
								{
									Vector3 pos = matrix.MultiplyPoint3x4(optVertexForColoredFace[i]);
									Vertex vertex = vertexPool.GenerateVertex(ref pos, optColorForColoredFace[i]);
									returnInfo.coloredVertexList.Add(vertex);
								}
								for (int i = 0; i < optIndexForColoredFace.Length; i += 3)
								{
									int index0 = vertexCountForColoredFace + optIndexForColoredFace[i];
									int index1 = vertexCountForColoredFace + optIndexForColoredFace[i + 1];
									int index2 = vertexCountForColoredFace + optIndexForColoredFace[i + 2];

									Face face = facePool.GenerateFace(index0, index1, index2);

                                    Vertex vertex0, vertex1, vertex2;
                                    if (linkModel.IsInverted) {
										vertex0 = returnInfo.coloredVertexList[index2];
										vertex1 = returnInfo.coloredVertexList[index1];
										vertex2 = returnInfo.coloredVertexList[index0];
									}
                                    else {
										vertex0 = returnInfo.coloredVertexList[index0];
										vertex1 = returnInfo.coloredVertexList[index1];
										vertex2 = returnInfo.coloredVertexList[index2];
									}

									returnInfo.coloredFaceList.Add(face);
									vertex0.refIMeshList.Add(face);
									vertex0.refVertexIndexList.Add(0);
									vertex1.refIMeshList.Add(face);
									vertex1.refVertexIndexList.Add(1);
									vertex2.refIMeshList.Add(face);
									vertex2.refVertexIndexList.Add(2);

									// Each face overwrites its corners' normals, so a vertex used
									// by several faces keeps the normal of the last face
									// processed.
									vertex0.normal = vertex1.normal = vertex2.normal = Studio.Common.Math.GetNormal(vertex0.v, vertex1.v, vertex2.v);
								}
								vertexCountForColoredFace += optVertexForColoredFace.Length;
							}
						}
					}
				}
			}
		}

		// Merging runs on every node, so each returned child has already been merged on its own.
		returnInfo.SortAndMergeVertices();
		return returnInfo;
	}

	/// <summary>
	/// Sorts each vertex list with a position tolerance of 0.001, then walks each run of equal
	/// positions, moves the mesh references of matching vertices onto the first one, drops the
	/// emptied vertices and renumbers every mesh corner. Face vertices merge only if their normals'
	/// dot product exceeds 0.895; colored vertices must also share a colorCode; edge vertices
	/// always merge.
	/// </summary>
	void SortAndMergeVertices()
	{
		// Sort the vertices so that equal positions become adjacent.
		this.vertexList.Sort(delegate (Vertex x, Vertex y) { return x.compare(ref y, 0.001f); });
		this.vertexListForEdge.Sort(delegate (Vertex x, Vertex y) { return x.compare(ref y, 0.001f); });
		this.coloredVertexList.Sort(delegate (Vertex x, Vertex y) { return x.compare(ref y, 0.001f); });

		Vertex currentVertex = null;
		Vector3 dir;
		bool wasMerged;
		// The last vertex has nothing after it to absorb, so the outer loop stops one short.
		for (int i = 0; i < this.vertexList.Count - 1; i++)
		{
			currentVertex = this.vertexList[i];
			// A vertex with no references has already been absorbed by an earlier one.
			if (currentVertex.refVertexIndexList.Count == 0)
				continue;

			dir = currentVertex.normal;
			wasMerged = false;
			for (int j = i + 1; j < this.vertexList.Count; j++)
			{
				// Breaking on the first unequal position relies on the sort. The test uses the
				// first vertex's original normal, not the running sum.
				if (!this.vertexList[j].isEqual(ref currentVertex, 0.001f))
					break;
				else if ((this.vertexList[j].refVertexIndexList.Count != 0)
					&& (Vector3.Dot(currentVertex.normal, vertexList[j].normal) > 0.895f /*cos(26.5deg)*/))
				{
					// For example, normals (0,0,1) and (0,0.3,0.95) have a dot product of 0.95, so
					// they merge, and the new normal is their sum normalized.
					dir += vertexList[j].normal;
					currentVertex.refIMeshList.AddRange(vertexList[j].refIMeshList);
					currentVertex.refVertexIndexList.AddRange(vertexList[j].refVertexIndexList);
					vertexList[j].refIMeshList.Clear();
					vertexList[j].refVertexIndexList.Clear();
					wasMerged = true;
				}
			}
			if (wasMerged)
			{
				currentVertex.normal = dir.normalized;
			}
		}
		// Once the absorbed vertices are removed, each survivor's final index is i, which is
		// written into every mesh corner it recorded.
		this.vertexList.RemoveAll(delegate (Vertex item) { return item.refVertexIndexList.Count == 0; });
		for (int i = 0; i < this.vertexList.Count; i++)
		{
			for (int j = 0; j < this.vertexList[i].refIMeshList.Count; j++)
			{
				// refIMeshList[j] and refVertexIndexList[j] are parallel: entry j names a mesh and
				// which of that mesh's corners refers to this vertex.
				this.vertexList[i].refIMeshList[j].ChangeVertexIndex(this.vertexList[i].refVertexIndexList[j], i);
			}
		}

		// Edge vertices carry no normal test, so every equal position in a run is merged.
		for (int i = 0; i < this.vertexListForEdge.Count - 1; i++)
		{
			currentVertex = this.vertexListForEdge[i];
			if (currentVertex.refVertexIndexList.Count == 0)
				continue;
			for (int j = i + 1; j < this.vertexListForEdge.Count; j++)
			{
				if (!this.vertexListForEdge[j].isEqual(ref currentVertex, 0.001f))
					break;
				currentVertex.refIMeshList.AddRange(vertexListForEdge[j].refIMeshList);
				currentVertex.refVertexIndexList.AddRange(vertexListForEdge[j].refVertexIndexList);
				vertexListForEdge[j].refIMeshList.Clear();
				vertexListForEdge[j].refVertexIndexList.Clear();
				// After the run ends, the outer i++ lands on the last absorbed vertex, which the
				// empty-list check skips, so the run is not scanned again.
				i = j - 1;
			}
		}
		this.vertexListForEdge.RemoveAll(delegate (Vertex item) { return item.refVertexIndexList.Count == 0; });
		for (int i = 0; i < this.vertexListForEdge.Count; i++)
		{
			for (int j = 0; j < this.vertexListForEdge[i].refIMeshList.Count; j++)
			{
				this.vertexListForEdge[i].refIMeshList[j].ChangeVertexIndex(this.vertexListForEdge[i].refVertexIndexList[j], i);
			}
		}

		// Same as the main pass, except a different colorCode keeps two coincident vertices apart.
		for (int i = 0; i < this.coloredVertexList.Count - 1; i++)
		{
			currentVertex = this.coloredVertexList[i];
			if (currentVertex.refVertexIndexList.Count == 0)
				continue;

			wasMerged = false;
			dir = currentVertex.normal;
			for (int j = i + 1; j < this.coloredVertexList.Count; j++)
			{
				if (!this.coloredVertexList[j].isEqual(ref currentVertex, 0.001f))
					break;
				else if ((this.coloredVertexList[j].refVertexIndexList.Count != 0)
					&& (currentVertex.colorCode == this.coloredVertexList[j].colorCode)
					&& (Vector3.Dot(currentVertex.normal, coloredVertexList[j].normal) > 0.895f /*cos(26.5deg)*/ ))
				{
					dir += this.coloredVertexList[j].normal;
					currentVertex.refIMeshList.AddRange(this.coloredVertexList[j].refIMeshList);
					currentVertex.refVertexIndexList.AddRange(this.coloredVertexList[j].refVertexIndexList);
					this.coloredVertexList[j].refIMeshList.Clear();
					this.coloredVertexList[j].refVertexIndexList.Clear();
					wasMerged = true;
				}
			}
			if (wasMerged)
			{
				currentVertex.normal = dir.normalized;
			}
		}
		this.coloredVertexList.RemoveAll(delegate (Vertex item) { return item.refVertexIndexList.Count == 0; });
		for (int i = 0; i < this.coloredVertexList.Count; i++)
		{
			for (int j = 0; j < this.coloredVertexList[i].refIMeshList.Count; j++)
			{
				this.coloredVertexList[i].refIMeshList[j].ChangeVertexIndex(this.coloredVertexList[i].refVertexIndexList[j], i);
			}
		}
	}

	/// <summary>
	/// Bakes parentMatrix times this.matrix into the vertex positions of all three lists. It flips
	/// faces when exactly one of the parent's and this node's inversions is set; for example, both
	/// true gives no flip. Face normals are then recomputed, the children are recursed into with
	/// the combined values, and this node's matrix and isInverted are reset, so a second call does
	/// not transform twice. The children stay in childList.
	/// </summary>
	public void ApplyMatrixAndIsInverted(Matrix4x4 parentMatrix, bool parentIsInverted)
	{
		Matrix4x4 combinedMatrix = parentMatrix * this.matrix;
		bool combinedIsInverted = parentIsInverted;
		if (this.isInverted)
		{
			combinedIsInverted = !combinedIsInverted;
		}

		List<Vertex> refVertexList = null;
		List<IMesh> refFaceList = null;
		for (int i = 0; i < 3; i++)
		{
			switch (i)
			{
				case 0:
					refVertexList = this.vertexList;
					refFaceList = this.faceList;
					break;
				case 1:
					refVertexList = this.coloredVertexList;
					refFaceList = this.coloredFaceList;
					break;
				case 2:
					refVertexList = this.vertexListForEdge;
					refFaceList = this.edgeList;
					break;
			}

			bool doInvert = combinedIsInverted;
			foreach (Vertex vertex in refVertexList)
			{
				vertex.v = combinedMatrix.MultiplyPoint3x4(vertex.v);
			}

			// Only the two face lists are inverted and get new normals; edges have no winding.
			if (i < 2)
			{
				foreach (IMesh face in refFaceList)
				{
					if (doInvert)
						face.Invert();

					// The cast assumes the face lists hold Face objects. Shared vertices end with
					// the normal of the last face processed.
					Face temp = face as Face;
					Vertex v1 = refVertexList[temp.vertexIndexes[0]];
					Vertex v2 = refVertexList[temp.vertexIndexes[1]];
					Vertex v3 = refVertexList[temp.vertexIndexes[2]];

					v1.normal = v2.normal = v3.normal = Studio.Common.Math.GetNormal(v1.v, v2.v, v3.v);
				}
			}
		}


		foreach (LDrawTextureMeshInfo child in this.childList)
		{
			child.ApplyMatrixAndIsInverted(combinedMatrix, combinedIsInverted);
		}

		this.matrix = Matrix4x4.identity;
		this.isInverted = false;

		return;
	}

	/// <summary>
	/// Appends new Vertex copies (position, color, normal, texture UV) of other's vertices and new
	/// meshes whose indexes are shifted by this list's earlier count, then rebuilds the reference
	/// records for the copies. Children, matrix, isInverted and hasUV are not copied.
	/// </summary>
	public void CopyWithoutChildren(LDrawTextureMeshInfo other)
	{
		List<Vertex> thisRefVertexList = null;
		List<IMesh> thisRefFaceList = null;
		List<Vertex> otherRefVertexList = null;
		List<IMesh> otherRefFaceList = null;
		for (int i = 0; i < 3; i++)
		{
			switch (i)
			{
				case 0:
					thisRefVertexList = this.vertexList;
					thisRefFaceList = this.faceList;

					otherRefVertexList = other.vertexList;
					otherRefFaceList = other.faceList;
					break;
				case 1:
					thisRefVertexList = this.coloredVertexList;
					thisRefFaceList = this.coloredFaceList;

					otherRefVertexList = other.coloredVertexList;
					otherRefFaceList = other.coloredFaceList;
					break;
				case 2:
					thisRefVertexList = this.vertexListForEdge;
					thisRefFaceList = this.edgeList;

					otherRefVertexList = other.vertexListForEdge;
					otherRefFaceList = other.edgeList;
					break;
			}

			// The base is taken before appending. For example, if this node has 100 vertices,
			// other's face (0,1,2) becomes (100,101,102).
			int vertexIndex = thisRefVertexList.Count;

			foreach (Vertex otherVertex in otherRefVertexList)
			{
				Vertex copiedVertex = new Vertex(ref otherVertex.v, otherVertex.colorCode)
				{
					normal = otherVertex.normal,
					textureUV = otherVertex.textureUV
				};
				thisRefVertexList.Add(copiedVertex);
			}

			if (i == 2)
			{
				foreach (IMesh mesh in otherRefFaceList)
				{
					Edge edge = mesh as Edge;
					Edge copiedEdge = new Edge(edge.vertexIndexes[0] + vertexIndex, edge.vertexIndexes[1] + vertexIndex);
					thisRefFaceList.Add(copiedEdge);
					Vertex v1 = thisRefVertexList[copiedEdge.vertexIndexes[0]];
					Vertex v2 = thisRefVertexList[copiedEdge.vertexIndexes[1]];
					v1.refIMeshList.Add(copiedEdge);
					v1.refVertexIndexList.Add(0);
					v2.refIMeshList.Add(copiedEdge);
					v2.refVertexIndexList.Add(1);
				}
			}
			else
			{
				foreach (IMesh mesh in otherRefFaceList)
				{
					Face face = mesh as Face;
					Face copiedFace = new Face(face.vertexIndexes[0] + vertexIndex, face.vertexIndexes[1] + vertexIndex, face.vertexIndexes[2] + vertexIndex);
					thisRefFaceList.Add(copiedFace);
					Vertex v1 = thisRefVertexList[copiedFace.vertexIndexes[0]];
					Vertex v2 = thisRefVertexList[copiedFace.vertexIndexes[1]];
					Vertex v3 = thisRefVertexList[copiedFace.vertexIndexes[2]];
					v1.refIMeshList.Add(copiedFace);
					v1.refVertexIndexList.Add(0);
					v2.refIMeshList.Add(copiedFace);
					v2.refVertexIndexList.Add(1);
					v3.refIMeshList.Add(copiedFace);
					v3.refVertexIndexList.Add(2);
				}
			}
		}
	}

	/// <summary>
	/// Flattens the child structure into this node, applying each child's matrix and isInverted to its vertices and faces.
	/// </summary>
	public void Flatten()
	{
		// Works depth first: a grandchild is folded into its child before that child is folded in
		// here. A grandchild's positions therefore pass through each ancestor's matrix up to this
		// node, and a face flips once for each inverted ancestor. The vertex and mesh objects are
		// moved, not copied, and this node's own matrix is not applied.
		foreach (LDrawTextureMeshInfo child in childList)
		{
			if (child.childList.Count != 0)
				child.Flatten();

			// AddVertexIndex shifts the child's indexes by the count before the append. For
			// example, with 50 edge vertices here, the child's edge (0,1) becomes (50,51).
			int currentCount = vertexListForEdge.Count;
			foreach (Vertex vertex in child.vertexListForEdge)
			{
				vertex.v = child.matrix.MultiplyPoint3x4(vertex.v);
				vertexListForEdge.Add(vertex);
			}

			foreach (IMesh mesh in child.edgeList)
			{
				Edge edge = mesh as Edge;
				edge.AddVertexIndex(currentCount);
				edgeList.Add(edge);
			}

			currentCount = vertexList.Count;
			foreach (Vertex vertex in child.vertexList)
			{
				vertex.v = child.matrix.MultiplyPoint3x4(vertex.v);
				vertexList.Add(vertex);
			}

			foreach (IMesh mesh in child.faceList)
			{
				Face face = mesh as Face;
				face.AddVertexIndex(currentCount);
				if (child.isInverted)
					face.Invert();
				faceList.Add(face);
			}

			currentCount = coloredVertexList.Count;
			foreach (Vertex vertex in child.coloredVertexList)
			{
				vertex.v = child.matrix.MultiplyPoint3x4(vertex.v);
				coloredVertexList.Add(vertex);
			}

			foreach (IMesh mesh in child.coloredFaceList)
			{
				Face face = mesh as Face;
				face.AddVertexIndex(currentCount);
				if (child.isInverted)
					face.Invert();
				coloredFaceList.Add(face);
			}
		}
		// Clearing the list stops a second call from adding the moved geometry again. No merge
		// happens here.
		childList.Clear();
	}

	/// <summary>
	/// Returns a flattened copy of this node with its children merged in. When merging a child would exceed 60000 vertices,
	/// the nodes collected so far are returned as siblings and merging continues in a new node.
	/// </summary>
	/// <param name="siblingList">sibling nodes, or null if everything fit into one node</param>
	/// <returns>the last flattened node</returns>
	public LDrawTextureMeshInfo Flatten(out List<LDrawTextureMeshInfo> siblingList)
	{
		// Neither this method nor CopyWithoutChildren reads matrix or isInverted;
		// ApplyMatrixAndIsInverted is the method here that bakes them into positions. This node is
		// left untouched.
		siblingList = null;

		LDrawTextureMeshInfo flattenedInfo = new LDrawTextureMeshInfo();
		flattenedInfo.modelFileName = this.modelFileName;
		// The node's own geometry is copied first, so its indexes keep their base of 0.
		flattenedInfo.CopyWithoutChildren(this);

		foreach (LDrawTextureMeshInfo child in this.childList)
		{
			List<LDrawTextureMeshInfo> refList = null;
			// Each child is flattened recursively, and any nodes it split off come back in
			// refList.
			LDrawTextureMeshInfo childFlattenedInfo = child.Flatten(out refList);

			// If any of the three lists would pass 60000, the current node is closed. For example,
			// 59000 main vertices plus a child's 2000 makes 61000, so the child's result becomes
			// the new current node instead of being copied in.
			if (flattenedInfo.vertexList.Count + childFlattenedInfo.vertexList.Count > 60000
                || flattenedInfo.coloredVertexList.Count + childFlattenedInfo.coloredVertexList.Count > 60000
                || flattenedInfo.vertexListForEdge.Count + childFlattenedInfo.vertexListForEdge.Count > 60000
            )
			{
				if (siblingList == null)
					siblingList = new List<LDrawTextureMeshInfo>();

				siblingList.Add(flattenedInfo);
				// The closed node is merged before it leaves as a sibling, because it will not be
				// touched again here.
				flattenedInfo.SortAndMergeVertices();
				flattenedInfo = childFlattenedInfo;
			}
			else
			{
				flattenedInfo.CopyWithoutChildren(childFlattenedInfo);
			}

			// Nodes split off deeper down are added to the list after any node closed at this
			// level.
			if (refList != null)
			{
				if (siblingList == null)
					siblingList = refList;
				else
					siblingList.AddRange(refList);
			}
		}
		// The last node is returned on its own and not added to siblingList, so a caller has to
		// combine the two.
		flattenedInfo.SortAndMergeVertices();
		return flattenedInfo;
	}

	/// <summary>
	/// Writes one node into the model's arrays, using the mesh indexes as they stand. The lists
	/// must already be consistent, as after SortAndMergeVertices. Normals go into m_uvArray_face
	/// and m_uvArray_coloredface; texture UVs are written only for the main faces, and color codes
	/// only for the colored ones.
	/// </summary>
	public void AssignToModel(LDrawModel model)
	{
		model.m_vertexArray_edge = new Vector3[this.vertexListForEdge.Count];
		model.m_indexArray_edge = new int[this.edgeList.Count * 2];

		model.m_vertexArray_face = new Vector3[vertexList.Count];
		model.m_indexArray_face = new int[faceList.Count * 3];
		model.m_uvArray_face = new Vector3[vertexList.Count];
		model.m_textureUVArray_face = new Vector2[vertexList.Count];

		model.m_vertexArray_coloredface = new Vector3[coloredVertexList.Count];
		model.m_indexArray_coloredface = new int[coloredFaceList.Count * 3];
		model.m_uvArray_coloredface = new Vector3[coloredVertexList.Count];
		model.m_colorArray_coloredface = new int[coloredVertexList.Count];


		for (int i = 0; i < model.m_vertexArray_edge.Length; i++)
		{
			model.m_vertexArray_edge[i] = vertexListForEdge[i].v;
		}
		// Edge i fills slots 2i and 2i+1; for example, 4 edges give 8 indexes.
		for (int i = 0; i < this.edgeList.Count; i++)
		{
			model.m_indexArray_edge[i * 2] = (this.edgeList[i] as Edge).vertexIndexes[0];
			model.m_indexArray_edge[i * 2 + 1] = (this.edgeList[i] as Edge).vertexIndexes[1];
		}

		for (int i = 0; i < model.m_vertexArray_face.Length; i++)
		{
			model.m_vertexArray_face[i] = vertexList[i].v;
			model.m_uvArray_face[i] = vertexList[i].normal;
			model.m_textureUVArray_face[i] = vertexList[i].textureUV;
		}
		// Face i fills slots 3i to 3i+2 with its three corner indexes in their current winding.
		for (int i = 0; i < faceList.Count; i++)
		{
			model.m_indexArray_face[i * 3] = (faceList[i] as Face).vertexIndexes[0];
			model.m_indexArray_face[i * 3 + 1] = (faceList[i] as Face).vertexIndexes[1];
			model.m_indexArray_face[i * 3 + 2] = (faceList[i] as Face).vertexIndexes[2];
		}

		for (int i = 0; i < model.m_vertexArray_coloredface.Length; i++)
		{
			model.m_vertexArray_coloredface[i] = coloredVertexList[i].v;
			model.m_uvArray_coloredface[i] = coloredVertexList[i].normal;
			model.m_colorArray_coloredface[i] = coloredVertexList[i].colorCode;
		}
		for (int i = 0; i < coloredFaceList.Count; i++)
		{
			model.m_indexArray_coloredface[i * 3] = (coloredFaceList[i] as Face).vertexIndexes[0];
			model.m_indexArray_coloredface[i * 3 + 1] = (coloredFaceList[i] as Face).vertexIndexes[1];
			model.m_indexArray_coloredface[i * 3 + 2] = (coloredFaceList[i] as Face).vertexIndexes[2];
		}
	}
}
#endregion
