/*
 * Declares a rotation tool variant aimed at an ISelectable rather than a connection, with its own
 * Zenject factory, axis enum, destroy event and placement update.
 */
using System;
using Zenject;

namespace Script.UI_Script.RotationTool
{
	public interface IRotationToolSelectable
	{
		public class Factory : PlaceholderFactory<IRotationToolSelectable>
		{
		}

		public enum RotationArrowAxisT
		{
			X,
			Y,
			Z
		}
		
		event Action OnDestroyed;

		void Destroy();
		ISelectable TargetObject { get; set; }
		void AddRotationAxis(RotationArrowAxisT axisT=RotationArrowAxisT.Y);
		void UpdateTargetPositionNRotation();
	}
}
