/*
 * Places a chain of link parts along a rope and seats the head and tail parts. BuildMesh goes
 * straight to BuildObjectLinksForStudio, which reuses the link transforms cached by
 * InitLinkObjectsForStudio when rebuild is set. It orients each link's drawable part by the rope
 * direction over its span and puts it at a simulated mass position. Head and tail parts, with
 * their sub-parts, are then moved to the rope's end positions.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MegaRopeHoseTabMesher : MegaRopeMesher
{
	public Vector3 linkOff = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 linkScale = Vector3.one;
	public Vector3 linkOff1 = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 linkPivot = new Vector3(0.0f, 0.0f, 0.0f);
	public List<GameObject> LinkObj1 = new List<GameObject>();
	public float LinkSize = 1.0f;
	public Vector3 LinkRot = new Vector3(90.0f, 90.0f, -90.0f);
	public Vector3 LinkRot2 = new Vector3(90.0f, 90.0f, +90.0f);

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
		Quaternion tmpq2 = Quaternion.Euler(LinkRot2);

		float lastalpha = 0;

		Vector3 ps = Vector3.zero;
		Vector3 ps1 = Vector3.zero;
		for (int i = 0; i < linkcount; i++)
		{
			if (linkobjs[i])
			{
				// Link i covers the span i/linkcount to (i+1)/linkcount, so with linkcount 4 the
				// spans run from 0–0.25 up to 0.75–1.
				float alpha = (float)(i + 1) / linkcount;
				Quaternion q1 = GetLinkQuat(alpha, lastalpha, out ps, out ps1, rope);
				lastalpha = alpha;
				// Links at index 25 or below use LinkRot and later ones use LinkRot2; the two
				// differ only in the sign of their Z angle.
				if (i <= 25)
				{
					q1 = q1 * tmpq;
				}
				else
				{
					q1 = q1 * tmpq2;
				}

				var part = linkobjs[i].GetComponent<DrawableElement>().LDrawPart;
				// Mass positions are read two entries ahead of the link index, so masspos needs at
				// least linkcount + 2 entries.
				part.TransformMatrix = Matrix4x4.TRS(rope.masspos[i + 2], q1, Vector3.one);
			}
		}

		if (rope.massForHead!=null)
		{
			var headLink = rope.head.GetComponent<DrawableElement>();
			headLink.LDrawPart.Position = rope.HeadPosition;
			
			DrawableElement headSubLink = rope.headSub.GetComponent<DrawableElement>();
			// The sub-part shares the head's position and takes the head's rotation turned 180
			// degrees about Z.
			headSubLink.LDrawPart.TransformMatrix = Matrix4x4.TRS(rope.HeadPosition, headLink.LDrawPart.Rotation * Quaternion.Euler(0, 0, 180), Vector3.one);
		}

		if (rope.massForTail!=null)
		{
			var tailLink = rope.tail.GetComponent<DrawableElement>();
			tailLink.LDrawPart.Position = rope.TailPosition;
			
			DrawableElement tailSubLink=rope.tailSub.GetComponent<DrawableElement>();
			tailSubLink.LDrawPart.TransformMatrix = Matrix4x4.TRS(rope.TailPosition, tailLink.LDrawPart.Rotation * Quaternion.Euler(0, 0, 180), Vector3.one);
		}
	}

	Quaternion GetLinkQuat(float alpha, float last, out Vector3 ps, out Vector3 ps1, MegaRope rope)
	{
		ps = rope.Interp(last);
		ps1 = rope.Interp(alpha);

		return Quaternion.LookRotation(ps1 - ps, rope.ropeup);
	}
}
