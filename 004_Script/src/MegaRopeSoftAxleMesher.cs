/*
 * Builds a tube mesh swept along a rope and hands it to the active flexible brick. BuildMesh sets
 * the segment count from the rope length, fills a fixed cross-section profile, then walks the rope
 * placing one ring of vertices per segment in a frame carried from ring to ring. Triangles are
 * written only when the buffer sizes change. BuildObjectLinksForStudio then copies mass positions
 * into the brick's control points, assigns the mesh for drawing and collision, and moves the head
 * and tail parts.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MegaRopeSoftAxleMesher : MegaRopeMesher
{

	Matrix4x4 tm;
	Matrix4x4 wtm;
	public int sides = 16;
	public int segments = 10;
	public float uvtilex = 1.0f;
	public float uvtiley = 1.0f;
	public float SegsPerUnit= 1.0f;
	public float strandRadius;
	Vector3 ropeup;

	public override void BuildMesh(MegaRope rope, bool isForStudio = false)
	{
		float utile = uvtiley * rope.RopeLength;

		// The cast truncates: a rope length of 12.5 with SegsPerUnit 1 gives 12 segments.
		this.segments = (int)(rope.RopeLength * SegsPerUnit);
		float rad = 0.0f;

		rad = rope.radius;

		BuildCrossSection(rad);

		// Each ring repeats its first point to close the UV seam; with sides 16 and segments 10
		// this is 11 × 17 = 187 vertices and 320 triangles.
		int vc = (segments + 1) * (sides + 1);
		int tc = sides * 2 * segments;

		if ( verts == null || verts.Length != vc)
		{
			verts = new Vector3[vc];
		}

		bool dotri = false;
		// Triangle indices depend only on the vertex layout, so they are rewritten only when the
		// UV buffer is resized.
		if ( uvs == null || uvs.Length != vc)
		{
			uvs = new Vector2[vc];
			tris = new int[tc * 3];
			dotri = true;
		}

		tm = Matrix4x4.identity;

		switch (rope.axis)
		{
			case MegaAxis.X:
				MegaMatrix.RotateY(ref tm, -Mathf.PI * 0.5f);
				break;
			case MegaAxis.Y:
				MegaMatrix.RotateX(ref tm, -Mathf.PI * 0.5f);
				break;
			case MegaAxis.Z:
				break;
		}

		int vert = 0;
		int tri = 0;
		int cv = 0;

		Vector2 uv = Vector2.zero;

		Vector3 tan = Vector3.zero;
		Vector3 norm = Vector3.zero;
		Vector3 binorm = Vector3.zero;

		cv = vert;

		for (int seg = 0; seg <= segments; seg++)
		{
			float alpha = (float)seg / (float)segments;
			// Maps 0–1 onto the range that stops half a link short of each end: with linkcount 4
			// the rings span 0.125 to 0.875.
			alpha = alpha * ((rope.linkcount - 1.0f) / rope.linkcount) + 0.5f / rope.linkcount;

			if ( seg == 0 )
			{
				wtm = rope.GetDeformMat(alpha);

				tan = wtm.MultiplyVector(rope.Velocity(0).normalized);
				norm = (wtm.MultiplyPoint3x4(tm.MultiplyPoint3x4(Vector3.zero)) - wtm.MultiplyPoint3x4(rope.Interp(0.0f))).normalized;
				binorm = Vector3.Cross(tan, norm);
			}

			Vector3 ps = rope.Interp(alpha);

			tan = rope.Velocity(alpha).normalized;

			// Passing norm and binorm by ref lets each ring's frame start from the previous
			// ring's, seeded by the frame built at seg 0.
			wtm = rope.CalcFrame(tan, ref norm, ref binorm);

			MegaMatrix.SetTrans(ref wtm, ps);

			// The loop runs one past the profile and wraps with %, so the last vertex repeats the
			// first with u equal to uvtilex.
			for (int j = 0; j <= cross.Length; j++)
			{
				Vector3 p = tm.MultiplyPoint3x4(cross[j % cross.Length]);
				verts[vert] = wtm.MultiplyPoint3x4(p);
				uv.y = alpha * utile;
				uv.x = ((float)j / (float)(cross.Length)) * uvtilex;
				uvs[vert++] = uv;
			}
		}

		if (dotri)
		{
			int c = sides + 1;

			for (int n = 0; n < segments; n++)
			{
				for (int cr = 0; cr < cross.Length; cr++)
				{
					tris[tri++] = n * c + cr + cv;
					tris[tri++] = (n + 1) * c + (cr + 1) % c + cv;
					tris[tri++] = (n + 1) * c + cr + cv;

					tris[tri++] = n * c + cr + cv;
					tris[tri++] = n * c + (cr + 1) % c + cv;
					tris[tri++] = (n + 1) * c + (cr + 1) % c + cv;
				}
			}
		}

		if ( rope.mesh == null)
		{
			rope.mesh = new Mesh();
			rope.mesh.MarkDynamic();
		}

		// The mesh is cleared before triangles are reset so old indices are not checked against
		// the new vertex array; otherwise only positions and UVs change.
		if (dotri)
		{
			rope.mesh.Clear();
			rope.mesh.vertices = verts;
			rope.mesh.uv = uvs;
			rope.mesh.triangles = tris;
		}
		else
		{
			rope.mesh.vertices = verts;
			rope.mesh.uv = uvs;
		}

		rope.mesh.RecalculateBounds();
		rope.mesh.RecalculateNormals();

		BuildObjectLinksForStudio(rope);
    }

	private void BuildObjectLinksForStudio(MegaRope rope)
	{
		if ( FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.ControlPointPositionForFlexiblePart != null &&
			 FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.ControlPointPositionForFlexiblePart.Count == rope.linkcount )
		{
			List<Vector3> defaultPos = FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.ControlPointPositionForFlexiblePart;

			for (int i = 0; i < rope.linkcount; i++)
			{
                // defaultPos refers to the model's own list, so this overwrites its control points
                // with mass positions offset by three entries.
                defaultPos[i]= rope.masspos[i + 3];
			}
		}

		FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.SubPartForFlexibleMesh.Model.meshForFace = rope.mesh;
		FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.SubPartForFlexibleMesh.Model.meshForCollider = rope.mesh;
		FlexibleBrickManager.Instance.ActiveFlexibleBrick.Model.SubPartForFlexibleMesh.Model.notifyMeshModified();

		if ( rope.massForHead != null )
		{
			rope.head.GetComponent<DrawableElement>().LDrawPart.Position = rope.HeadPosition;
		}
		if ( rope.massForTail != null )
		{
			rope.tail.GetComponent<DrawableElement>().LDrawPart.Position = rope.TailPosition;
		}
	}

	Vector3[] cross;

	void BuildCrossSection(float rad)
	{
		if (cross == null || cross.Length != sides)
		{
			cross = new Vector3[sides];
		}

		// The pipe profile writes indices 0 to 15, an outline in the XZ plane with arms reaching 6
		// from the centre at half-width 2, so it needs sides of at least 16.
		if (sides != 48)
		{
			#region Pipe
			float val0 = 2.0f;
			float val1 = 6.0f;
			float val2 = 5.602f;
			cross[0] = new Vector3(val0, 0, -val2);
			cross[1] = new Vector3(0, 0, -val1);
			cross[2] = new Vector3(-val0, 0, -val2);
			cross[3] = new Vector3(-val0, 0, -val0);
			cross[4] = new Vector3(-val2, 0, -val0);
			cross[5] = new Vector3(-val1, 0, 0);
			cross[6] = new Vector3(-val2, 0, val0);
			cross[7] = new Vector3(-val0, 0, val0);
			cross[8] = new Vector3(-val0, 0, val2);
			cross[9] = new Vector3(0, 0, val1);
			cross[10] = new Vector3(val0, 0, val2);
			cross[11] = new Vector3(val0, 0, val0);
			cross[12] = new Vector3(val2, 0, val0);
			cross[13] = new Vector3(val1, 0, 0);
			cross[14] = new Vector3(val2, 0, -val0);
			cross[15] = new Vector3(val0, 0, -val0);
			#endregion
		}
	}

	Quaternion GetLinkQuat(float alpha, float last, out Vector3 ps, out Vector3 ps1, MegaRope rope)
	{
		ps = rope.Interp(last);
		ps1 = rope.Interp(alpha);

		return Quaternion.LookRotation(ps1 - ps, rope.ropeup);
	}
}
