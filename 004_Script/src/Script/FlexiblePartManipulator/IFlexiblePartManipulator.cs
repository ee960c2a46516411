/*
 * Contract for a flexible part modelled as masses joined by springs and torque springs, running
 * from a head part to a tail part. Mass positions are exposed both as the MassesPos array and
 * through the Masses list. The queries that take an alpha sample the chain for an interpolated
 * position, a point index, a velocity and a deformation matrix. Collision is set by a layer mask,
 * bounce, radius and flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Script.Services;

namespace Script.FlexiblePartManipulator
{	
	/// <summary>
	/// Flexible part manipulator class.
	/// 
	/// Contains Mass and Spring(softbody) data.
	/// Contains Constraint datas .
	/// Each constraint will deform flexible part
	/// Contains collision data.
	/// </summary>

	public interface IFlexiblePartManipulator
	{
		ILoadedFileService LoadedFileService {get;set;}
		
		LDrawPart FlexiblePart { get; set; }
		Transform FlexiblePartTransform { get; set; }
		
		void Initialize();

		LDrawPart HeadPart { get; }
		LDrawPart TailPart { get; }

		bool DoCollide { get; }
		bool SelfCollide { get; }
		float AirDrag { get; }
		float Radius { get; }

		Vector3 RopeUp { get; }

		Vector3 HeadPosition { get; }
		Vector3 TailPosition { get; }

		Transform HeadTransform { get; }
		Transform TailTransform { get; }


		Vector3[] MassesPos{ get; }

		Mass HeadMass { get; }
		Mass TailMass { get; }
		List<Mass> Masses { get; }
		float LinkLength { get; }
		float TotalLength { get; }
		List<Spring> Springs { get; }
		List<TorqueSpring> TorqueSprings { get; }
		List<IConstraint> Constraints { get; }
		int Iterations { get; }

		// Collision
		LayerMask CollisionLayerMask { get; }
		float Bounce { get; }



		Vector3 Interp( float alpha );
		int GetCurrentPoint( float alpha);
		Vector3 Velocity( float alpha);
		Matrix4x4 GetDeformMat(float alpha);

		/// <summary>
		/// The ref parameters let the call rewrite the caller's N and B along with the matrix it
		/// returns for tangent T.
		/// </summary>
		Matrix4x4 CalcFrame(Vector3 T, ref Vector3 N, ref Vector3 B);
	}

}
