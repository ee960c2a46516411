/*
 * Sets up a mass-spring chain for a ribbed hose. Its ends are two tip parts found by name prefix,
 * and its links are the other drawable children. ConfigureManipulator makes one mass per tip and
 * per link, adds springs between neighbours and torque springs over each run of three masses, and
 * pins the tips and the masses next to them to the tip transforms. UpdateMassesPosition copies the
 * mass positions into a padded array with an extra extrapolated point at each end; the mesher
 * created here reads that array. FindAndSetHeadAndTailPart must run first, since configuration
 * reads both tip transforms.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbed57539Manipulator : FlexiblePartManipulatorBase
    {
        private const string k_TipPartName = "57539k01.dat";
        private const string k_TipSubPartName = "57539k02.dat";
        private const float k_LinkLength = 5.2444f;
        private const float k_SpringConstant = 1.0f * 2.0f;
        private const float k_Radius = 2.0f;
        private const float k_Mass = 0.003f;
        private const float k_TorqueSpringK = 1.0f;
        private const float k_TorqueSpringK2 = 2.0f;
        private const float k_TorqueSpringMax = 1f;

        /// <summary>
        /// A zero offset, so each end mass sits at its tip's local origin.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(00f, 00.0f, 00.0f);
        /// <summary>
        /// Gap from each tip to the mass next to it. Its magnitude, 13.4, is the rest length of the
        /// two end springs.
        /// </summary>
        private readonly Vector3 k_HeadAndTailSubPositionOffset = new Vector3(0f, -13.4f, 0f);

        public Transform HeadSubTransform { get; set; }
        public Transform TailSubTransform { get; set; }

        /// <summary>
        /// The first child whose name starts with the tip name becomes the head. Each later match
        /// overwrites the tail, so with three matches the last one wins.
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

            // With a zero offset these are just the tips' local positions.
            Vector3 headPos = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailPos = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            LinkTransformList.Clear();

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                GameObject go = gameObject.transform.GetChild(i).gameObject;
                // Every drawable child other than the two tips becomes a link, in child order, and
                // that order sets the mass order.
                if (go != HeadTransform.gameObject && go != TailTransform.gameObject)
                if (go.GetComponent<DrawableElement>() != null)
                {
                    // The sub-parts are noted as head sub (first match) and tail sub (later
                    // matches), but they are still added as ordinary links below.
                    if (go.GetComponent<DrawableElement>().LDrawPart.PartName == k_TipSubPartName)
                    {
                        if (HeadSubTransform == null)
                        {
                            HeadSubTransform = go.transform;
                        }
                        else
                        {
                            TailSubTransform = go.transform;
                        }
                    }
                    
                    LinkTransformList.Add(go.transform);
                }
            }

            // Counts a full LinkLength for every link, so 10 links give 52.444.
            TotalLength = LinkTransformList.Count * LinkLength;
            
            Mass headMass = new Mass(_mass, headPos);
            Mass tailMass = new Mass(_mass, tailPos);
            // Masses go head, then links in list order, then tail, so 10 links give 12 masses.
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
                // The first and last springs join a tip to its neighbour and rest at 13.4; the
                // others use LinkLength. With 12 masses, springs 0 and 10 are the end ones.
                if (i == 0 || i == _masses.Count - 2)
                {
                    spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, k_HeadAndTailSubPositionOffset.magnitude);
                }
                else
                {
                    spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                }

                Springs.Add(spring);
            }

            TorqueSprings.Clear();

            // One torque spring for each three consecutive masses, with the (0, -1, 0) axis
            // vector.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                var torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0, -1.0f, 0), LinkLength, LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            Constraints.Clear();

            // Pins the head and tail masses to their tips. The two constraints after these tie
            // masses[1] and masses[Count-2] to the tips with the (0, -13.4, 0) offset.
            PointConstraint pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(headMass, _masses[1], _headPartTransform,
                k_HeadAndTailSubPositionOffset);
            Constraints.Add(pointConstraint);

            pointConstraint = new PointConstraint(tailMass, _masses[_masses.Count - 2],
                _tailPartTransform, k_HeadAndTailSubPositionOffset);
            Constraints.Add(pointConstraint);
            
            // Two extra slots. Masses fill indices 1 to Count, and index 0 and the last index hold
            // padding points. The array must exist before UpdateMassesPosition runs.
            _massesPos = new Vector3[_masses.Count + 2];
            
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose8mmRibbed57539Mesher(this);
        }
        
        /// <summary>
        /// Extends the chain one LinkLength past each end. Vector3.down * -LinkLength is (0,
        /// LinkLength, 0) turned by the tip's rotation, so each padding point lies along its tip's
        /// local +Y.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * Vector3.down * -LinkLength;
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * Vector3.down * -LinkLength;
        }
    }
}
