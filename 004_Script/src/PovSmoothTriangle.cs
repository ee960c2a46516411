/*
 * Holds the per-triangle state for normal smoothing: vertex indices, three edge line keys,
 * per-edge normals, hard-edge flags and a normal for each corner point. initSmoothTriangle fills
 * this state from three points that must already be registered in both the vertices and
 * indexToVert maps. It then appends the triangle to trianglePoints under each corner, so triangles
 * sharing a point can be found later. setNormal then updates a corner's normal while keeping its
 * orientation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PovSmoothTriangle
{
	public void setNormal(Vector3 point, Vector3 normal)
	{
		// The point must already be a key, which initSmoothTriangle ensures, or the dictionary
		// lookup throws. The incoming normal is negated when shouldFlipNormal reports that it
		// opposes the current one.
		if (PovHelper.shouldFlipNormal(normal, this.normals[point]))
		{
			this.normals[point] = -normal;
		}
		else
		{
			this.normals[point] = normal;
		}
	}

	public bool initLineKeys(ref Dictionary<int, Vector3> indexToVert, float epsilon, float invEpsilon)
	{
		for (int i = 0; i < 3; i++)
		{
			// Edge i runs from vertex i to vertex (i+1)%3, giving edges 0→1, 1→2 and 2→0.
			int num = (i + 1) % 3;
			try
			{
				this.lineKeys[i] = new PovLineKey(indexToVert[this.vertexIndices[i]], indexToVert[this.vertexIndices[num]], epsilon, invEpsilon);
			}
			catch (Exception)
			{
				Debug.Log("Invalid triangle.");
				return false;
			}
		}
		return true;
	}

	public static bool initSmoothTriangle(ref PovSmoothTriangle triangle, ref Dictionary<Vector3, int> vertices, ref Dictionary<Vector3, List<PovSmoothTriangle>> trianglePoints, ref Dictionary<int, Vector3> indexToVert, Vector3 point1, Vector3 point2, Vector3 point3, float epsilon, float invEpsilon)
	{
		triangle.smoothPass = 0;
		// Throws if a point was not registered in vertices beforehand.
		triangle.vertexIndices[0] = vertices[point1];
		triangle.vertexIndices[1] = vertices[point2];
		triangle.vertexIndices[2] = vertices[point3];
		if (!triangle.initLineKeys(ref indexToVert, epsilon, invEpsilon))
		{
			return false;
		}
		// The face normal's direction depends on winding. For example, p1=(0,0,0), p2=(1,0,0),
		// p3=(0,1,0) gives (0,1,0)×(1,0,0) = (0,0,-1).
		Vector3 vector = Vector3.Cross(point3 - point1, point2 - point1).normalized;
		// Every corner and edge starts with the face normal and a soft edge. Add would throw if
		// this triangle were initialized twice.
		triangle.normals.Add(point1, vector);
		triangle.normals.Add(point2, vector);
		triangle.normals.Add(point3, vector);
		triangle.edgeNormals[0] = vector;
		triangle.edgeNormals[1] = vector;
		triangle.edgeNormals[2] = vector;
		triangle.hardEdges[0] = false;
		triangle.hardEdges[1] = false;
		triangle.hardEdges[2] = false;
		Vector3[] array = new Vector3[]
		{
			point1,
			point2,
			point3
		};
		// Registers the triangle under each corner point, creating the list the first time a point
		// is seen.
		for (int i = 0; i < array.Length; i++)
		{
			List<PovSmoothTriangle> list;
			if (trianglePoints.TryGetValue(array[i], out list))
			{
				list.Add(triangle);
			}
			else
			{
				trianglePoints.Add(array[i], new List<PovSmoothTriangle>
				{
					triangle
				});
			}
		}
		return true;
	}

	public int colorCode;

	public int smoothPass;

	public int[] vertexIndices = new int[3];

	public int[] normalIndices = new int[3];

	public PovLineKey[] lineKeys = new PovLineKey[3];

	public Vector3[] edgeNormals = new Vector3[3];

	public bool[] hardEdges = new bool[3];

	public Dictionary<Vector3, Vector3> normals = new Dictionary<Vector3, Vector3>();
}
