/*
 * Pins one simulated mass to a transform each time Apply runs, unless a gating mass has its target
 * position switched on.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    // Constrain a point mass to transform position
    public class PointConstraint : IConstraint
    {
        private Mass _anchorTargetMass;
        private Mass _pointMass;
        private Transform _pointTransform;
        private Vector3 _offset;
        public bool Active { get; set; }

        public PointConstraint(Mass anchorTargetMass, Mass pointMass, Transform pointTrans, Vector3 offset)
        {
            _anchorTargetMass = anchorTargetMass;
            _pointMass = pointMass;
            _pointTransform = pointTrans;
            Active = true;
            _offset = offset;
        }

        public void Apply(IFlexiblePartManipulator manipulator)
        {
            // Places the mass at the transform's local position plus the offset turned by its
            // local rotation. It then zeroes velocity and force, so accumulated spring forces
            // cannot move the mass away. When anchor and point are the same mass, an active target
            // position on that mass disables the pin.
            if (Active && !_anchorTargetMass.IsActiveTargetPos)
            {
                _pointMass.Pos = _pointTransform.localPosition + _pointTransform.localRotation * _offset;
                _pointMass.Vel.Set(0, 0, 0);
                _pointMass.Force.Set(0, 0, 0);
            }
        }
    }
}
