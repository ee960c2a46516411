/*
 * Declares a rotation tool attached to an IConnectivity target. It has a Zenject placeholder
 * factory, destroy and show-controller events, and calls to add per-axis arrows and to resync the
 * tool's placement with its target.
 */
using System;
using Studio.Connectivity;
using Zenject;

namespace Script.UI_Script.RotationTool
{
	public interface IRotationTool
	{
		public class Factory : PlaceholderFactory<IRotationTool>
		{
		}

		/// <summary>
		/// This enum is a separate type from the one in IRotationToolSelectable, so values of one
		/// cannot be passed to the other without a cast.
		/// </summary>
		public enum RotationArrowAxisT
		{
			X,
			Y,
			Z,
		}

		event Action<IRotationTool> OnDestroyed;
		event Action<IRotationTool> OnShowController;

		void Destroy();

		bool ShowPoseOfFlexToolOnNoneState
		{
			get;
			set;
		}

		public bool IsForHingeTool
		{
			get;
			set;
		}

		public IConnectivity TargetConn
		{
			get;
			set;
		}

		void AddRotationAxis(RotationArrowAxisT axisT=RotationArrowAxisT.Y);
		void UpdateTargetPositionNRotation();
		void ShowController();
	}
}
