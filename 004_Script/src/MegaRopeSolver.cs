/*
 * Base integration step; the default returns dt unchanged.
 */
using UnityEngine;

public class MegaRopeSolver
{
	public virtual float doIntegration1(MegaRope rope, float dt)	{ return dt; }
}
