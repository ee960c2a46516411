/*
 * Linear spring between two masses, addressed by index into the manipulator's Masses list, with a
 * rest length and a cap on how much stretch or compression counts.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Spring
    {
        private int _p1Index;
        private int _p2Index;
        private float _restlen;
        private float _maxStretchingDistance;
        private float _k;

        public Spring(int p1Index, int p2Index, float k, float maxStretchingDistance, float length)
        {
            _p1Index = p1Index;
            _p2Index = p2Index;
            _k = k;
            _maxStretchingDistance = maxStretchingDistance;
            _restlen = length;
        }

        // apply the force in the spring to both masses given current conditions
        public void DoCalculateSpringForce(IFlexiblePartManipulator manipulator)
        {
            // Forces are added to what the masses already hold rather than replacing it.
            // Coincident masses are skipped, since they give no direction to push along.
            Vector3 dist = manipulator.Masses[_p1Index].Pos - manipulator.Masses[_p2Index].Pos;
            if (dist != Vector3.zero)
            {
                float actualLen = dist.magnitude;
                dist = dist.normalized;

                // The deviation is clamped to ±_maxStretchingDistance. Example: rest length 10,
                // cap 2 and length 15 give 5, clamped to 2. With k 4 the force has size 8, pulling
                // p1 towards p2, while p2 receives the opposite force.
                float stretchedFactor = actualLen - _restlen;

                if (stretchedFactor > _maxStretchingDistance)
                {
                    stretchedFactor = _maxStretchingDistance;
                }
                else if (stretchedFactor < -_maxStretchingDistance)
                {
                    stretchedFactor = -_maxStretchingDistance;
                }

                Vector3 springForce = -_k * stretchedFactor * dist;

                manipulator.Masses[_p1Index].Force += springForce;
                manipulator.Masses[_p2Index].Force -= springForce;
            }
        }
    }
}
