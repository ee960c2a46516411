// Stand-in for the MegaFiers asset: one point mass of a rope, with the force on it and the target a drag pulls it to.
using UnityEngine;

public class MegaRopeMass
{
	public Vector3 pos;
	public Vector3 force;
	public Vector3 targetPos;
	public bool isActiveTargetPos;

	public MegaRopeMass(Vector3 p)
	{
		pos = p;
		targetPos = p;
	}
}
