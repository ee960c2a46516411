using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	// Constraint's base class
	// Modify transform here

	public interface IConstraint
	{
		bool Active { get; set; }
		/// <summary>
		/// Receives the whole manipulator, so a constraint can read or move any of its masses.
		/// </summary>
		void Apply(IFlexiblePartManipulator manipulator );
	}
}
