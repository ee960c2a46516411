/*
 * Turns a chain part's child transforms into a mass-spring rope for the simulation in
 * FlexiblePartManipulatorBase. FindAndSetHeadAndTailPart picks the two end pieces by name prefix.
 * ConfigureManipulator then uses those transforms to build a mass for each end and masses for the
 * links, a spring between each consecutive pair, and a point constraint for each end.
 * UpdateMassesPosition copies mass positions into a padded array that the base class's spline
 * interpolation reads, and ChainMesher then places each link along that spline.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
	public class ChainManipulator : FlexiblePartManipulatorBase
	{
		/// <summary>
		/// Offset from an end piece's local origin to where its mass sits; it is rotated by the
		/// piece's local rotation before use.
		/// </summary>
		private readonly Vector3 k_TipPositionOffset = new(0, 2f, -16f);
		private const string         k_TipPartName       = "208.dat";
		private const string         k_TipVariantPartName = "s/15532s01.dat";
		private const float          k_LinkLength_Chain       = 13.75f;
		private const float          k_LinkLength_Chain_Short = 12.75f;
		private const float          k_SpringConstant    = 20f;
		private const float          k_Radius            = 4.5f;

		#region "Properties"

		/// <summary>
		/// Read only in ConfigureManipulator, so it must be set before Initialize for the shorter
		/// link length to apply.
		/// </summary>
		public bool IsShortChain { get; set; }

		#endregion

		protected override void FindAndSetHeadAndTailPart()
		{
			// Find Head and Tail part
			for (int i = 0; i < FlexiblePartTransform.childCount; i++)
			{
				Transform subPart = FlexiblePartTransform.GetChild(i);
				if (subPart.gameObject.name.StartsWith(k_TipPartName) || subPart.gameObject.name.StartsWith(k_TipVariantPartName))
				{
					// The first child whose name matches either prefix becomes the head, and each
					// later match overwrites the tail, so with more than two matches the last one
					// wins.
					if (_headPartTransform == null)
					{
						_headPartTransform = subPart;
						HeadPart = subPart.GetComponent<DrawableElement>().LDrawPart;
					}
					else
					{
						_tailPartTransform = subPart;
						TailPart = subPart.GetComponent<DrawableElement>().LDrawPart;
					}
				}
			}
		}

		protected override void ConfigureManipulator()
		{
			_headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
			_tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
			Radius              = k_Radius;
			_springConstant = k_SpringConstant;
			// Chains skip scene collisions but keep mass-to-mass separation, using Radius 4.5.
			DoCollide       = false;
			SelfCollide     = true;
			LinkLength      = IsShortChain ? k_LinkLength_Chain_Short : k_LinkLength_Chain;

			// End masses start at the piece's local position plus its rotated offset; HeadPosition
			// and TailPosition undo this.
			var headPos = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
			var tailPos = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

			LinkTransformList.Clear();
			foreach (Transform child in gameObject.transform)
			{
				GameObject chain = child.gameObject;
				// Every other drawable child is a link, taken in child order.
				if (chain.GetComponent<DrawableElement>() != null &&
				    chain.transform != _headPartTransform &&
				    chain.transform != _tailPartTransform)
				{
					LinkTransformList.Add(chain.transform);
				}
			}
			// With 10 links of normal length, TotalLength is 10 × 13.75 = 137.5.
			TotalLength     = LinkTransformList.Count * LinkLength;
			var headMass = new Mass(_mass, headPos);
			var tailMass = new Mass(_mass, tailPos);
			_masses.Clear();
			_masses.Add(headMass);
			// Only the first Count − 1 links get masses, so 10 links give 11 masses (head, 9
			// links, tail) and 10 springs of rest length LinkLength.
			for (int i = 0; i < LinkTransformList.Count - 1; i++)
			{
				var link = new Mass(_mass, LinkTransformList[i].localPosition);
				_masses.Add(link);
			}
			_masses.Add(tailMass);
			Springs.Clear();
			for (int i = 0; i < _masses.Count - 1; i++)
			{
				var spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
				Springs.Add(spring);
			}
			
			Constraints.Clear();
			
			PointConstraint headPoint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
			Constraints.Add(headPoint);
			
			PointConstraint tailPoint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
			Constraints.Add(tailPoint);
			// Two extra slots pad the ends, because Interp needs a point before the first mass and
			// one after the last.
			_massesPos = new Vector3[_masses.Count + 2];
			UpdateMassesPosition();

			_flexiblePartManipulatorMesher = new ChainMesher(this);
		}

		protected override void UpdateMassesPosition()
		{
			for (int i = 0; i < _masses.Count; i++)
			{
				_massesPos[i + 1] = _masses[i].Pos;
			}
			// Copying the first and last mass positions into the padding slots makes the spline
			// start at the head mass and end at the tail mass; with 11 masses the array has 13
			// entries, where [0] = [1] and [12] = [11].
			_massesPos[0] = _massesPos[1];
			_massesPos[^1] = _massesPos[^2];
		}
	}
}
