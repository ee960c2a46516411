/*
 * Builds a hashable, orderable key that identifies an infinite line from two points on it. The
 * direction is normalized with a sign chosen by comparing the two points, so either point order
 * gives the same key. The intercept is where the line crosses the z=0 plane, or else y=0, or else
 * x=0. Equality, hashing and ordering use only epsilon-rounded copies of these vectors, so lines
 * that differ by less than the rounding compare equal.
 */
using System;
using UnityEngine;

public struct PovLineKey
{
	public PovLineKey(Vector3 point1, Vector3 point2, float epsilon, float invEpsilon)
	{
		// Always points from the lesser to the greater point per comparePoints, so swapping point1
		// and point2 yields the same direction.
		if (PovHelper.comparePoints(point1, point2, epsilon, invEpsilon) < 0)
		{
			this.direction = point2 - point1;
		}
		else
		{
			this.direction = point1 - point2;
		}
		this.direction = Vector3.Normalize(this.direction);
		float x = 0f;
		float y = 0f;
		float z = 0f;
		// Uses the first axis, in the order z, y, x, with a direction component above epsilon. For
		// example, (0,0,1) and (2,0,3): t = -1/2, so x = 0 + 2·(-0.5) = -1, giving intercept
		// (-1,0,0).
		if (Mathf.Abs(this.direction[2]) > epsilon)
		{
			float t = -point1[2] / (point2[2] - point1[2]);
			x = point1[0] + (point2[0] - point1[0]) * t;
			y = point1[1] + (point2[1] - point1[1]) * t;
		}
		else if (Mathf.Abs(this.direction[1]) > epsilon)
		{
			float t = -point1[1] / (point2[1] - point1[1]);
			x = point1[0] + (point2[0] - point1[0]) * t;
			z = point1[2] + (point2[2] - point1[2]) * t;
		}
		else if (Mathf.Abs(this.direction[0]) > epsilon)
		{
			float t = -point1[0] / (point2[0] - point1[0]);
			y = point1[1] + (point2[1] - point1[1]) * t;
			z = point1[2] + (point2[2] - point1[2]) * t;
		}
		else
		{
			// All direction components within epsilon means the two points effectively coincide.
			// Callers catch this exception to reject degenerate edges.
			throw new Exception("Line points cannot be equal.");
		}
		this.intercept = new Vector3(x, y, z);
		this.directionRounded = PovHelper.epRound(this.direction, epsilon, invEpsilon);
		this.interceptRounded = PovHelper.epRound(this.intercept, epsilon, invEpsilon);
		this.epsilon = epsilon;
		this.invEpsilon = invEpsilon;
	}

	public override bool Equals(object other)
	{
		if (!(other is PovLineKey))
		{
			return false;
		}
		PovLineKey lineKey = (PovLineKey)other;
		return this == lineKey;
	}

	public override int GetHashCode()
	{
		// Equal keys have equal rounded vectors and therefore equal sums, so the hash agrees with
		// ==.
		return (this.directionRounded + this.interceptRounded).GetHashCode();
	}

	public static bool operator <(PovLineKey lineKey1, PovLineKey lineKey2)
	{
		// Orders by rounded direction first and uses the rounded intercept only to break ties. The
		// zero tolerances apply because rounding already happened at construction.
		int num = PovHelper.comparePoints(lineKey1.directionRounded, lineKey2.directionRounded, 0f, 0f);
		if (num != 0)
		{
			return num < 0;
		}
		num = PovHelper.comparePoints(lineKey1.interceptRounded, lineKey2.interceptRounded, 0f, 0f);
		return num < 0;
	}

	public static bool operator >(PovLineKey lineKey1, PovLineKey lineKey2)
	{
		return lineKey2 < lineKey1;
	}

	public static bool operator ==(PovLineKey lineKey1, PovLineKey lineKey2)
	{
		return PovHelper.vEq(lineKey1.directionRounded, lineKey2.directionRounded, 0f, 0f) && PovHelper.vEq(lineKey1.interceptRounded, lineKey2.interceptRounded, 0f, 0f);
	}

	public static bool operator !=(PovLineKey lineKey1, PovLineKey lineKey2)
	{
		return !(lineKey1 == lineKey2);
	}

	public Vector3 direction;

	public Vector3 intercept;

	public Vector3 directionRounded;

	public Vector3 interceptRounded;

	private float epsilon;

	private float invEpsilon;
}
