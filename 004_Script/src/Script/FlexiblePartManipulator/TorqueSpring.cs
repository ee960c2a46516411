/*
 * Computes bending forces for one triple of chain masses. The bend at the middle mass is measured
 * as its deviation from a straight 180 degrees and turned into a capped magnitude. That magnitude
 * is applied to the outer masses, and opposite to their average on the middle one. Triples
 * touching the head or tail use the live tip positions, leave the tip masses' forces alone, and
 * add a tripled term that turns the middle mass toward the tip's rotated direction vector.
 */
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// An unnormal spring that forces a particle into a certain direction (defined by _directionVector).
    /// This spring is always in a triangular formation.
    /// </summary>
    public class TorqueSpring
    {
        public int _p1Index;
        public int _p2Index;
        public int _p3Index;
        public float _k1;
        public float _k2;
        public float _maxTorque;
        /// <summary>
        /// Arm lengths, used only to place a virtual point one arm length behind a tip along its
        /// direction.
        /// </summary>
        float _restlen1 = 1;
        float _restlen2 = 1;
        Vector3 _directionVector = new Vector3(0f, 0f, 1f);

        public TorqueSpring(int p1Index,
            int p2Index,
            int p3Index,
            float springConstant1,
            float springConstant2,
            float maxTorque,
            Vector3 directionVector,
            float linkLength1,
            float linkLength2)
        {
            _p1Index = p1Index;
            _p2Index = p2Index;
            _p3Index = p3Index;
            _k1 = springConstant1;
            _k2 = springConstant2;
            _maxTorque = maxTorque;
            _directionVector = directionVector;
            _restlen1 = linkLength1;
            _restlen2 = linkLength2;
        }

        /// <summary>
        /// Call this during updates... Will update the forces of the masses involved.
        /// </summary>
        public void DoCalculateTorqueSpringForce(IFlexiblePartManipulator manipulator)
        {
            var p1 = manipulator.Masses[_p1Index].Pos;
            var p2 = manipulator.Masses[_p2Index].Pos;
            var p3 = manipulator.Masses[_p3Index].Pos;

            // Index 0 and the last index are the tip masses, so the live tip positions replace
            // their stored ones.
            if (_p1Index == 0)
            {
                p1 = manipulator.HeadPosition;
            }

            if (_p3Index == manipulator.Masses.Count - 1)
            {
                p3 = manipulator.TailPosition;
            }

            float angle1, angle2;
            Vector3 n1 = GetTorqueDirectionVector(p1, p2, p3, out angle2);
            Vector3 n2 = GetTorqueDirectionVector(p3, p2, p1, out angle1);
            
            // Both outer forces share one magnitude from the p1-p2-p3 deviation; a 90 degree bend
            // gives 90 / 180 = 0.5 before GetMagnitude.
            float m1 = angle2 / 180f;
            m1 = GetMagnitude(m1);

            // Tip masses receive no force here.
            if (_p3Index != manipulator.Masses.Count - 1)
            {
                manipulator.Masses[_p3Index].Force += n1 * m1;
            }

            if (_p1Index != 0)
            {
                manipulator.Masses[_p1Index].Force += n2 * m1;
            }

            // The middle mass takes the negated average of the two outer directions.
            manipulator.Masses[_p2Index].Force -= (n2 + n1) / 2 * m1;

            if (_p1Index == 0 || _p3Index == manipulator.Masses.Count - 1)
            {
                Vector3 n3;
                float a0 = 0;

                // For an end triple, a virtual point one rest length behind the tip forms a second
                // triple with the tip and the middle mass. When a triple touches both ends, as
                // with three masses, only this head branch runs.
                if (_p1Index == 0)
                {
                    Vector3 v1 = manipulator.HeadTransform.localRotation * _directionVector;
                    n3 = GetTorqueDirectionVector(p1 - v1 * _restlen1, p1, p2, out a0);
                    m1 = a0 / 180f;
                }
                else
                {
                    Vector3 v2 = manipulator.TailTransform.localRotation * _directionVector;
                    n3 = GetTorqueDirectionVector(p3 - v2 * _restlen2, p3, p2, out a0);
                    m1 = a0 / 180f;
                }

                m1 = GetMagnitude(m1) * 3f;
                manipulator.Masses[_p2Index].Force += n3 * m1;
            }
        }

        /// <summary>
        /// Computes (k2^(1 + x) − k2) × k1, capped at _maxTorque, which is 0 when x = 0. With
        /// StringManipulator's k1 = 0.1 and k2 = 0.25, x = 0.5 gives (0.125 − 0.25) × 0.1 =
        /// −0.0125. So for k2 below 1 the result is zero or negative, and the 0.25 cap is not
        /// reached.
        /// </summary>
        float GetMagnitude(float originalMagnitude)
        {
            return Mathf.Min((Mathf.Pow(_k2, 1 + originalMagnitude) - _k2) * _k1, _maxTorque);
        }

        /// <summary>
        /// Get the direction towards which is useful for calculating the torque force.
        /// </summary>
        Vector3 GetTorqueDirectionVector(Vector3 pos1, Vector3 pos2, Vector3 pos3, out float angleOutput)
        {
            // v and n point from the middle point toward the other two. Opposite collinear points
            // give an angle of 180 and an angleOutput of 0, while a right angle gives 90.
            Vector3 v = (pos1 - pos2).normalized;
            Vector3 n = (pos3 - pos2).normalized;
            Quaternion q = Quaternion.FromToRotation(v, n);
            q.ToAngleAxis(out float angle, out Vector3 axis);

            if (angle > 180)
            {
                angleOutput = angle - 180; //difference with 180 
            }
            else
            {
                angleOutput = 180 - angle; //differce with 180
            }

            //rotate 90 degrre towards p2
            if (angle > 180)
            {
                angle -= 90;
            }
            else
            {
                angle += 90;
            }

            q = Quaternion.AngleAxis(angle, axis);
            return q * v;
        }
    }
}
