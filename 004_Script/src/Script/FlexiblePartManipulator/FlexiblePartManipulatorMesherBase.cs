/*
 * Base mesher with an empty BuildMesh and a helper that returns the rotation facing from spline
 * point last to alpha, plus both points.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	public abstract class FlexiblePartManipulatorMesherBase : IFlexiblePartManipulatorMesher
	{
		public virtual void BuildMesh()
		{
		}

		protected Quaternion GetLinkQuat (float alpha, float last, out Vector3 ps, out Vector3 ps1, IFlexiblePartManipulator manipulator) {
			ps       = manipulator.Interp(last);
			ps1      = manipulator.Interp(alpha);
			
			return Quaternion.LookRotation(ps1 - ps,manipulator.RopeUp);
		}
	}
}
