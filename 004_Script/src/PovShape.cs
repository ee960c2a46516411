/*
 * Holds a shape's corner points as a list. The array constructor transforms each point by a matrix
 * and throws if any two transformed points lie closer than SMOOTH_EPSILON. The two-, three- and
 * four-point constructors store their points as given, with no transform and no spacing check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PovShape
{
	public const float SMOOTH_THRESHOLD = 0.9063078f;

	public const float SMOOTH_EPSILON = 0.001f;

	public PovShape(Vector3[] pts, Matrix4x4 matrix)
	{
		this.points = new List<Vector3>();
		for (int i = 0; i < pts.Length; i++)
		{
			// MultiplyPoint3x4 applies rotation, scale and translation but ignores the matrix's
			// projective row.
			this.points.Add(matrix.MultiplyPoint3x4(pts[i]));
		}
		// Checks every pair, O(n²), after the transform, so points that are distinct in local
		// space can still be rejected once scaled down. For example, a distance of 0.0005 throws.
		for (int i = 0; i < this.points.Count; i++)
		{
			for (int j = i + 1; j < this.points.Count; j++)
			{
				if (Vector3.Distance(this.points[i], this.points[j]) < PovShape.SMOOTH_EPSILON)
				{
					throw new Exception("Shape points too close together.");
				}
			}
		}
	}

	public PovShape(Vector3 p1, Vector3 p2)
	{
		this.points = new List<Vector3>
		{
			p1,
			p2
		};
	}

	public PovShape(Vector3 p1, Vector3 p2, Vector3 p3)
	{
		this.points = new List<Vector3>
		{
			p1,
			p2,
			p3
		};
	}

	public PovShape(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
	{
		this.points = new List<Vector3>
		{
			p1,
			p2,
			p3,
			p4
		};
	}

	public List<Vector3> points;
}
