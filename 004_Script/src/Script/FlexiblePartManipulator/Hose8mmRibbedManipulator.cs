/*
 * Sets up a mass-spring chain for a ribbed hose whose ends are tip parts found by name prefix.
 * Unlike the 57539 variant, the gap from tip to first link differs at the head and the tail, and
 * no sub-parts are tracked. Masses go head, links, tail. Springs join neighbours, torque springs
 * cover each three consecutive masses, and four point constraints tie the ends and their
 * neighbours to the tips. UpdateMassesPosition pads the position array with one point past each
 * end for the mesher.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbedManipulator : FlexiblePartManipulatorBase
    {
        private const string k_TipPartName = "14301k01.dat";
        private const float k_LinkLength = 5.2444f;
        private const float k_SpringConstant = 1.0f * 2.0f;
        private const float k_Radius = 2.0f;
        private const float k_Mass = 0.003f;
        private const float k_TorqueSpringK = 1.0f;
        private const float k_TorqueSpringK2 = 2.0f;
        private const float k_TorqueSpringMax = 1f;

        private readonly Vector3 k_TipPositionOffset = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Gap from the head tip to the first link; its magnitude, 7.2903, is the first spring's
        /// rest length.
        /// </summary>
        private readonly Vector3 k_HeadSubPositionOffset = new Vector3(0f, 7.2903f, 0f);
        /// <summary>
        /// Gap from the tail tip to the last link; its magnitude, 14.8889, is the last spring's
        /// rest length.
        /// </summary>
        private readonly Vector3 k_TailSubPositionOffset  = new Vector3(0f, 14.8889f, 0f);
        
        /// <summary>
        /// The first matching child becomes the head, and each later match overwrites the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; ++i)
            {
                Transform childTransform = FlexiblePartTransform.GetChild(i);
                if (childTransform.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = childTransform;
                        HeadPart = childTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = childTransform;
                        TailPart = childTransform.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }
        
        protected override void ConfigureManipulator()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _springConstant = k_SpringConstant;
            _mass = k_Mass;

            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;

            DoCollide = false;
            SelfCollide = false;

            LinkLength = k_LinkLength;

            Vector3 headPos = _headPartTransform.localPosition + (_headPartTransform.localRotation * _headPositionOffset);
            Vector3 tailPos = _tailPartTransform.localPosition + (_tailPartTransform.localRotation * _tailPositionOffset);

            LinkTransformList.Clear();

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject go = gameObject.transform.GetChild(i).gameObject;
                // Every drawable child except the two tips becomes a link, in child order.
                if (go != HeadTransform.gameObject && go != TailTransform.gameObject)
                if (go.GetComponent<DrawableElement>() != null)
                {
                    LinkTransformList.Add(go.transform);
                }
            }

            // The Count-1 gaps between links take a full LinkLength each, and the two tip gaps are
            // added on top. For 10 links: 9 * 5.2444 + 7.2903 + 14.8889 = 69.3788.
            TotalLength = (LinkTransformList.Count - 1) * LinkLength + k_HeadSubPositionOffset.magnitude + k_TailSubPositionOffset.magnitude;
            
            Mass headMass = new Mass(_mass, headPos);
            Mass tailMass = new Mass(_mass, tailPos);
            _masses.Clear();
            _masses.Add(headMass);
            for (var i = 0; i < LinkTransformList.Count; i++)
            {
                Mass mass = new Mass(_mass, LinkTransformList[i].localPosition);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);
            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                Spring spring;
                var springLength = LinkLength;
                // With no links there are only the head and tail masses, and spring 0 is both
                // first and last. The tail check runs second, so 14.8889 wins.
                if (i == 0)
                {
                    springLength = k_HeadSubPositionOffset.magnitude;
                }

                if (i == _masses.Count - 2)
                {
                    springLength = k_TailSubPositionOffset.magnitude;
                }

                spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, springLength);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();

            for (int i = 0; i < _masses.Count - 2; i++)
            {
                // Same triple pattern as the other hoses, but with the axis vector (0, 1, 0).
                var torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0, 1.0f, 0), LinkLength, LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();

            PointConstraint pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Each neighbour mass is tied to its tip with that tip's own offset, so the head and
            // tail gaps stay different.
            pointConstraint = new PointConstraint(headMass, _masses[1], _headPartTransform,
                k_HeadSubPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(tailMass, _masses[_masses.Count - 2],
                _tailPartTransform, k_TailSubPositionOffset);
            Constraints.Add(pointConstraint);
            
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose8mmRibbedMesher(this);
        }
        
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // Vector3.up * -LinkLength puts each padding point one LinkLength along its tip's
            // local -Y, the opposite side from the 57539 variant.
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * Vector3.up * -LinkLength;
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * Vector3.up * -LinkLength;
        }
    }
}
