/*
 * Positions and stretches a chain of link parts along a rope curve. BuildMesh goes straight to
 * BuildObjectLinksForStudio, which works on the link transforms cached by InitLinkObjectsForStudio
 * when rebuild is set. A first pass orients each link's drawable part along the curve, and a
 * second pass sets each link's local Y scale from the gaps to its neighbours plus a bend term,
 * also scaling the head and tail.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MegaRopeHoseNarrowMesher : MegaRopeMesher
{
	public Vector3 linkOff = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 linkScale = Vector3.one;
	public Vector3 linkOff1 = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 linkPivot = new Vector3(0.0f, 0.0f, 0.0f);
	public List<GameObject> LinkObj1 = new List<GameObject>();
	public float LinkSize = 1.0f;
	public Vector3 LinkRot = new Vector3(90.0f, 90.0f, -90.0f);

	public bool RandomOrder = false;
	public int seed = 0;

	float linkLength = 13.75f;

	Matrix4x4 tm;
	Matrix4x4 wtm;
	Matrix4x4 mat;

	int linkcount;
	int remain;

	Transform[] linkobjs;
	public bool rebuild = false;

	[ContextMenu("Rebuild")]
	public void Rebuild(MegaRope rope)
	{
		BuildMesh(rope);
	}

	public override void BuildMesh(MegaRope rope, bool isForStudio = false)
	{
		BuildObjectLinksForStudio(rope);
	}

	private void InitLinkObjectsForStudio(MegaRope rope)
	{
		// Clearing the flag makes later builds reuse this cache; linkobjs is allocated only here,
		// so rebuild must be set before the first build.
		rebuild = false;
		linkcount = rope.linkcount;

		linkobjs = new Transform[linkcount];

		for (int i = 0; i < linkcount; i++)
		{
			linkobjs[i] = rope.trList[i];
		}
	}

	private void BuildObjectLinksForStudio(MegaRope rope)
	{
		if (rebuild)
		{
			InitLinkObjectsForStudio(rope);
		}

		Quaternion tmpq = Quaternion.Euler(LinkRot);

		Vector3 off = linkPivot;
		off.Scale(linkScale * LinkSize);

		// Sampling starts one step in: with linkcount 4, lastalpha is 0.2 and the links get spans
		// 0.2–0.4, 0.4–0.6, 0.6–0.8 and 0.8–1.0.
		float lastalpha = 1.0f / (linkcount + 1);

		Vector3 ps = Vector3.zero;
		for (int i = 0; i < linkcount; i++)
		{
			if (linkobjs[i])
			{
				float alpha = (float)(i + 2) / ((float)linkcount + 1);
				// Each link sits at the earlier sample and faces the later one; LinkRot then turns
				// the part's own axes onto that direction.
				Quaternion q1 = GetLinkQuat(alpha, lastalpha, out ps, rope);
				lastalpha = alpha;
				q1 = q1 * tmpq;
				
				linkobjs[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix = Matrix4x4.TRS(ps + linkPivot, q1, Vector3.one);
			}
		}

		for (int i = 0; i < linkcount; i++)
		{
			if (linkobjs[i])
			{
				Vector3 prevPos;
				Vector3 currPos;
				Vector3 nextPos;

				if (i == 0)
				{
					prevPos = rope.head.localPosition;
				}
				else
				{
					prevPos = linkobjs[i - 1].localPosition;
				}
				currPos = linkobjs[i].localPosition;
				if (i == linkcount - 1)
				{
					nextPos = rope.tail.localPosition;
				}
				else
				{
					nextPos = linkobjs[i + 1].localPosition;
				}

				//端数を求める
				float zeroOffsetY = Mathf.Max(
					(prevPos - currPos).magnitude / rope.LinkLength,
					(currPos - nextPos).magnitude / rope.LinkLength);

				float bend = 0.0f;

				//曲がりの強い箇所に端数を割り振る
				if (i == 0)
				{
					// The head is scaled by the neighbour gap alone, before the bend is added.
					rope.head.localScale = new Vector3(1, (1 + (zeroOffsetY - 1)), 1);
					// Bend grows as the first link's direction departs from the head's local -Y
					// axis: a dot of 0.95 gives 0.5, and the result is capped at 1.5.
					bend = Mathf.Min((1 - Vector3.Dot((currPos - prevPos).normalized, rope.head.localRotation * new Vector3(0, -1, 0))) * 10, 1.5f);
				}
				else if (i == linkcount - 1)
				{
					rope.tail.localScale = new Vector3(1, (1 + (zeroOffsetY - 1)), 1);
					bend = Mathf.Min((1 - Vector3.Dot((nextPos - currPos).normalized, rope.tail.localRotation * new Vector3(0, 1, 0))) * 10, 1.5f);
				}
				else
				{
					bend = Mathf.Min((1 - Vector3.Dot((currPos - prevPos).normalized, (nextPos - currPos).normalized)) * 10, 1.5f);
				}

				zeroOffsetY += bend;
				// 1 + (z - 1) equals z, so neighbour gaps of 1.2 and 1.0 link lengths plus a bend
				// of 0.5 give 1.7, and the cap keeps the scale at most 2.
				linkobjs[i].localScale = new Vector3(1, Mathf.Min((1 + (zeroOffsetY - 1)), 2.0f), 1);
			}
		}
	}

	Quaternion GetLinkQuat(float alpha, float last, out Vector3 ps, MegaRope rope)
	{
		ps = rope.Interp(last);

		return Quaternion.LookRotation(rope.Interp(alpha) - ps, rope.ropeup);
	}
}
