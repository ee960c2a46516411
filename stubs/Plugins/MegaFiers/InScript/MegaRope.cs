// Stand-in for the MegaFiers asset: MegaRope keeps the settings the studio sets, lays its masses on the part's ends and
// links (or control points) and interpolates a Catmull-Rom curve through them; no physics runs, a dragged mass goes to its target;
// a tube's mesh is built on the first frame and after each drag.
using System.Collections.Generic;
using UnityEngine;

public class MegaRope : MonoBehaviour
{
	public MegaRopeType type;
	public Transform head;
	public Transform tail;
	public Transform headSub;
	public Transform tailSub;
	public LayerMask layer;
	public float boxsize;
	public bool fixedends;
	public float radius;
	public float innerRadius;
	public float timeStep;
	public float timeScale;
	public Vector3 gravity;
	public float Mass;
	public float spring;
	public float damp;
	public float bounce;
	public bool DoCollide;
	public bool SelfCollide;
	public bool IsForStudio;
	public bool DisplayDebug;
	public MegaRopeSolverType solverType;
	public float pointMultiplier;
	public float LinkLength;
	public float torqueSpringK;
	public float torqueSpringK2;
	public float torqueSpringMax;
	public MegaAxis axis = MegaAxis.Y;
	public Vector3 ropeup = Vector3.up;
	public MegaRopeSoftAxleMesher softAxleMesher = new MegaRopeSoftAxleMesher();
	public MegaRopeSoftAxleMesher hose3mmMesher = new MegaRopeSoftAxleMesher();
	public Mesh mesh;

	public List<MegaRopeMass> masses = new List<MegaRopeMass>();
	public MegaRopeMass massForHead;
	public MegaRopeMass massForTail;
	public List<Transform> trList = new List<Transform>();
	public int linkcount;
	public float RopeLength;
	// The mass positions with guide points past each end (two for the tube types, whose meshers read them so), so that the
	// curve passes through every mass.
	public Vector3[] masspos;

	public Vector3 HeadPosition => masses[0].pos;
	public Vector3 TailPosition => masses[masses.Count - 1].pos;

	public void InitForStudio()
	{
		trList.Clear();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child != head && child != tail && child != headSub && child != tailSub)
				trList.Add(child);
		}

		List<Vector3> links = GetComponent<DrawableElement>().LDrawPart.Model.ControlPointPositionForFlexiblePart;
		if (links == null || links.Count == 0)
			links = trList.ConvertAll(t => t.localPosition);
		linkcount = links.Count;

		masses.Clear();
		massForHead = head != null ? AddMass(head.localPosition) : null;
		links.ForEach(p => AddMass(p));
		massForTail = tail != null ? AddMass(tail.localPosition) : null;

		RopeLength = 0.0f;
		for (int i = 1; i < masses.Count; i++)
			RopeLength += (masses[i].pos - masses[i - 1].pos).magnitude;
		UpdateMassPos();
	}

	MegaRopeMass AddMass(Vector3 p)
	{
		MegaRopeMass mass = new MegaRopeMass(p);
		masses.Add(mass);
		return mass;
	}

	void UpdateMassPos()
	{
		int n = masses.Count;
		if (n < 2)
		{
			masspos = null;
			return;
		}
		int g = type == MegaRopeType.SoftAxle || type == MegaRopeType.Hose_3mm ? 2 : 1;
		masspos = new Vector3[n + 2 * g];
		for (int i = 0; i < n; i++)
			masspos[i + g] = masses[i].pos;
		for (int k = 1; k <= g; k++)
		{
			masspos[g - k] = masspos[g] + k * (masspos[g] - masspos[g + 1]);
			masspos[n + g - 1 + k] = masspos[n + g - 1] + k * (masspos[n + g - 1] - masspos[n + g - 2]);
		}
	}

	void Update()
	{
		bool dragged = false;
		foreach (MegaRopeMass mass in masses)
		{
			if (mass.isActiveTargetPos)
			{
				mass.pos = mass.targetPos;
				dragged = true;
			}
		}
		if (!dragged && mesh != null)
			return;
		UpdateMassPos();
		if (masspos != null)
			(type == MegaRopeType.SoftAxle ? softAxleMesher : type == MegaRopeType.Hose_3mm ? hose3mmMesher : null)?.BuildMesh(this, IsForStudio);
	}

	// alpha runs 0..1 over the whole rope; t is the place within the span found.
	float Span(float alpha, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
	{
		int spans = masspos.Length - 3;
		float f = Mathf.Clamp01(alpha) * spans;
		int i = Mathf.Min((int)f, spans - 1);
		p0 = masspos[i];
		p1 = masspos[i + 1];
		p2 = masspos[i + 2];
		p3 = masspos[i + 3];
		return f - i;
	}

	public Vector3 Interp(float alpha)
	{
		float t = Span(alpha, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
		return p1 + 0.5f * t * ((p2 - p0) + t * ((2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) + t * (3.0f * (p1 - p2) + p3 - p0)));
	}

	// The curve's derivative by the span's own parameter.
	public Vector3 Velocity(float alpha)
	{
		float t = Span(alpha, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
		return 0.5f * ((p2 - p0) + t * (2.0f * (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) + 3.0f * t * (3.0f * (p1 - p2) + p3 - p0)));
	}

	public Matrix4x4 GetDeformMat(float alpha)
	{
		return Matrix4x4.TRS(Interp(alpha), Quaternion.LookRotation(Velocity(alpha), ropeup), Vector3.one);
	}

	// Turns the carried normal and binormal as little as needed to stand square to tan; the matrix maps X, Y, Z to them and tan.
	public Matrix4x4 CalcFrame(Vector3 tan, ref Vector3 norm, ref Vector3 binorm)
	{
		norm = Vector3.Cross(binorm, tan).normalized;
		if (norm.sqrMagnitude < 0.5f)
			norm = Vector3.Cross(tan, Mathf.Abs(tan.y) < 0.9f ? Vector3.up : Vector3.right).normalized;
		binorm = Vector3.Cross(tan, norm).normalized;
		Matrix4x4 m = Matrix4x4.identity;
		m.SetColumn(0, norm);
		m.SetColumn(1, binorm);
		m.SetColumn(2, tan);
		return m;
	}
}
