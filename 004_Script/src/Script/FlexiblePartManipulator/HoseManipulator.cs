/*
 * Sets up a mass-spring chain for a plain hose between two tip parts found by name prefix. The
 * links are the other drawable children, every spring uses the same rest length, and only the two
 * end masses are pinned to the tips. Self collision is turned on. UpdateMassesPosition fills a
 * padded position array whose end entries copy the end masses, and HoseMesher reads that array.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Tip parts are found by this name prefix; the first match is the head, and later matches
        /// overwrite the tail.
        /// </summary>
        private const string k_TipPartName = "79.dat";
        private const float k_LinkLength = 6.25f;
        private const float k_SpringConstant = 1.0f;
        private const float k_Radius = 4.5f;
        private const float k_TorqueSpringK = 1.0f;
        private const float k_TorqueSpringK2 = 2.5f;
        private const float k_TorqueSpringMax = 1f;
        
        private readonly Vector3 k_TipPositionOffset = Vector3.zero;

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
            // _mass is not assigned here, so every mass gets whatever value _mass already holds.
            _springConstant = k_SpringConstant;

            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;

            DoCollide = false;
            // Unlike the ribbed hoses, this one turns self collision on.
            SelfCollide = true;

            LinkLength = k_LinkLength;

            Vector3 headPos = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailPos = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            LinkTransformList.Clear();

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject go = gameObject.transform.GetChild(i).gameObject;
                // Tips are left out by comparing against the found tip transforms themselves.
                if (go.GetComponent<DrawableElement>() != null)
                {
                    if (go.transform != _headPartTransform && go.transform != _tailPartTransform)
                    {
                        LinkTransformList.Add(go.transform);
                    }
                }
            }

            // Every spring, the end ones included, uses LinkLength, so the length is links plus one
            // times LinkLength.
            TotalLength = (LinkTransformList.Count + 1) * LinkLength;
            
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
                // Every spring, the end ones included, rests at LinkLength; there is no separate
                // tip gap.
                var spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();

            for (int i = 0; i < _masses.Count - 2; i++)
            {
                // k_LinkLength equals LinkLength here, since LinkLength was just set from it.
                var torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0, -1.0f, 0), LinkLength, k_LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();

            // Only the two end masses are pinned; no constraint holds the masses next to the tips.
            PointConstraint pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);
            
            _massesPos = new Vector3[_masses.Count + 2];
            
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new HoseMesher(this);
        }
        
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // The padding entries copy the end masses instead of extrapolating, so index 0 equals
            // the head mass position and the last index the tail mass position.
            _massesPos[0] = _massesPos[1];
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2];
        }
    }
}
