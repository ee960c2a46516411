/*
 * Sets up a mass-spring simulation for a hose made of a chain of tube parts with a tab part at
 * each end. Tips are found among the children by name. ConfigureManipulator sets the physics
 * constants and rebuilds the tube chain when a child with the marker part name is present. It then
 * sorts the other children into tabs and links, and builds one mass per link between a head and a
 * tail mass, with springs, torque springs and point constraints that pin the end masses to the
 * tips. UpdateMassesPosition fills the array that HoseWithTabMesher reads.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseWithTabManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Offset in each tip's local space from the tip part to its end mass; both ends use it.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, -5, 0);
        private const string k_TipPartName = "750.dat";
        private const string k_TipVariantPartName = "752.dat";
        private const string k_TapPartName = "755.dat";
        private const string k_CenterTubePartName = "756.dat";
        private const string k_TubePartName = "754.dat";

        /// <summary>
        /// Any non-tip child with this part name triggers GenerateInnerStructure.
        /// </summary>
        private const string k_PartNameToCheckInnerStructure = "751.dat";

        private const float k_LinkLength = 2.56f;

        private const float k_SpringConstant = 1;

        private const float k_Radius = 2;
        private const float k_Mass = 0.003f;

        private const float k_TorqueSpringK = 1f;
        private const float k_TorqueSpringK2 = 2f;
        private const float k_TorqueSpringMax = 1f;

        private readonly Vector3 k_OffsetForFirstHalf = new Vector3(5, 0, 0);
        private readonly Vector3 k_OffsetforSecondHalf = new Vector3(2, 0, 0);

        public Transform HeadSubTransform { get; set; }
        public Transform TailSubTransform { get; set; }

        protected override void FindAndSetHeadAndTailPart()
        {
            // The first child matching either tip name becomes the head. Every later match
            // overwrites the tail, so the last one wins; with a single match the tail stays unset.
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var t = FlexiblePartTransform.GetChild(i);
                if (t.gameObject.name.StartsWith(k_TipPartName) ||
                    t.gameObject.name.StartsWith(k_TipVariantPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = t;
                        HeadPart = t.GetComponent<DrawableElement>().LDrawPart;
                        continue;
                    }
                    else
                    {
                        _tailPartTransform = t;
                        TailPart = t.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        protected override void ConfigureManipulator()
        {
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            Radius = k_Radius;
            _mass = k_Mass;
            _springConstant = k_SpringConstant;
            DoCollide = false;
            SelfCollide = false;

            LinkLength = k_LinkLength;

            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;

            //Create Mass
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            // An end mass sits at the tip's local position plus the rotated offset: with identity
            // rotation, a tip at (10, 0, 0) gives a mass at (10, -5, 0).
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;


            //Generate inner structure if not generated yet.
            bool innerStructureGenerated = true;

            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                var itr = this.gameObject.transform.GetChild(i).gameObject;

                if (itr != _headPartTransform.gameObject &&
                    itr != _tailPartTransform.gameObject &&
                    itr.GetComponent<DrawableElement>() != null &&
                    itr.GetComponent<DrawableElement>().LDrawPart.PartName == k_PartNameToCheckInnerStructure)
                {
                    innerStructureGenerated = false;
                }
            }

            // LinkLength is already set above, and GenerateInnerStructure spaces the new tubes by
            // it.
            if (!innerStructureGenerated)
            {
                GenerateInnerStructure();
            }


            // Children are sorted after any regeneration. Tab parts fill HeadSubTransform while it
            // is null and TailSubTransform after that. Every other drawable non-tip child becomes
            // a link, in child order.
            LinkTransformList.Clear();

            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                var itr = this.gameObject.transform.GetChild(i).gameObject;

                if (itr != HeadTransform.gameObject &&
                    itr != TailTransform.gameObject &&
                    itr.GetComponent<DrawableElement>() != null)
                {
                    if (itr.GetComponent<DrawableElement>().LDrawPart.PartName == k_TapPartName)
                    {
                        if (HeadSubTransform == null)
                        {
                            HeadSubTransform = itr.transform;
                        }
                        else
                        {
                            TailSubTransform = itr.transform;
                        }
                    }
                    else
                    {
                        LinkTransformList.Add(itr.transform);
                    }
                }
            }

            // Only links count, so tabs add no length: 51 links of 2.56 give 130.56.
            TotalLength = LinkTransformList.Count * LinkLength;

            //Create Mass
            Mass headMass = new Mass(_mass, headMassPosition);
            Mass tailMass = new Mass(_mass, tailMassPosition);

            // Masses run head, then one per link at its local position, then tail, so N links give
            // N + 2 masses.
            _masses.Clear();
            _masses.Add(headMass);

            //Roughly determine initial positions of other masses
            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                var itr = LinkTransformList[i];

                Mass mass = new Mass(_mass, itr.localPosition);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);

            //Configure Springs

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // The springs from the head mass to the first link and from the last link to the
                // tail mass have rest length 0; the others use LinkLength. With 3 links there are
                // 4 springs, and springs 0 and 3 have zero length.
                Spring s = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance,
                    (i == 0 || i == _masses.Count - 2) ? 0.0f : LinkLength);
                Springs.Add(s);
            }

            ///Configure TorqueSprings
            TorqueSprings.Clear();
            // There is one torque spring per run of three consecutive masses, so N links give N
            // torque springs, each with axis (0, -1, 0).
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring s = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0, -1, 0), LinkLength, k_LinkLength);
                TorqueSprings.Add(s);
            }


            //Configure constraints
            Constraints.Clear();
            var pointC = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointC);

            pointC = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointC);

            // Slot 0 holds the head tip and the last slot the tail tip; the masses fill the slots
            // between.
            _massesPos = new Vector3[_masses.Count + 2]; // add head and tail
            UpdateMassesPosition();

            // Created last, once the link list, tab transforms and position array it reads are in
            // place.
            _flexiblePartManipulatorMesher = new HoseWithTabMesher(this);

        }

        /// <summary>
        /// Removes every drawable non-tip child from its step, then adds two tabs at the tips and
        /// 51 tubes along +X from the head.
        /// </summary>
        private void GenerateInnerStructure()
        {
            //Remove subparts
            for (int i = 0; i < this.gameObject.transform.childCount; i++)
            {
                var itr = this.gameObject.transform.GetChild(i).gameObject;

                if (itr != HeadTransform.gameObject &&
                    itr != TailTransform.gameObject &&
                    itr.GetComponent<DrawableElement>() != null)
                {
                    itr.GetComponent<DrawableElement>().LDrawPart.ParentStep
                        .removeSubPrimitive(itr.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            //Generate part at head mass position
            LDrawPart headTapMesh = new LDrawPart(k_TapPartName);
            headTapMesh.TransformMatrix = Matrix4x4.TRS(HeadTransform.localPosition, Quaternion.Euler(0, 0, -90),
                Vector3.one);
            LDrawPart tailTapMesh = new LDrawPart(k_TapPartName);
            tailTapMesh.TransformMatrix = Matrix4x4.TRS(TailTransform.localPosition, Quaternion.Euler(0, 0, 90),
                Vector3.one);
            FlexiblePart.Model.Steps[0].addSubPrimitive(headTapMesh,
                true);
            FlexiblePart.Model.Steps[0].addSubPrimitive(tailTapMesh,
                true);

            LDrawPart tubeMesh = null;
            // Tube i sits at head + (i × LinkLength, 0, 0) + (5, 0, 0). From index 25 on, (2, 0,
            // 0) is added and the Z turn flips to -90. With LinkLength 2.56, tube 10 is 30.6 along
            // X and tube 30 is 83.8.
            for (int i = 0; i < 51; i++)
            {
                if (i == 24)
                {
                    tubeMesh = new LDrawPart(k_CenterTubePartName);
                    var subQuat = Quaternion.Euler(0, 0, 90);//Since each part has a different orientation, manually set the orientation.
                    var subPosition = HeadTransform.localPosition + Vector3.right * i * LinkLength
                                      + k_OffsetForFirstHalf;//Manual offset

                    tubeMesh.TransformMatrix = Matrix4x4.TRS(subPosition, subQuat, Vector3.one);
                }
                else if (i < 25)
                {
                    tubeMesh = new LDrawPart(k_TubePartName);
                    var subQuat = Quaternion.Euler(0, 0, 90);
                    var subPosition = HeadTransform.localPosition + Vector3.right * i * LinkLength
                                      + k_OffsetForFirstHalf;

                    tubeMesh.TransformMatrix = Matrix4x4.TRS(subPosition, subQuat, Vector3.one);
                }
                else
                {
                    tubeMesh = new LDrawPart(k_TubePartName);
                    var subQuat = Quaternion.Euler(0, 0, -90);
                    var subPosition = HeadTransform.localPosition + Vector3.right * i * LinkLength
                                      + k_OffsetForFirstHalf + k_OffsetforSecondHalf;

                    tubeMesh.TransformMatrix = Matrix4x4.TRS(subPosition, subQuat, Vector3.one);
                }

                FlexiblePart.Model.Steps[0].addSubPrimitive(tubeMesh,
                    true);
            }

            // Forget starts the UniTask without awaiting it, so this method returns before the
            // load completes.
            LoadPhysicsForInnerStructureAsync().Forget();
        }

        /// <summary>
        /// Mass positions fill slots 1 to _masses.Count; HeadPosition and TailPosition fill the two
        /// end slots.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            //Update head part position(Not head mass)
            _massesPos[0] = HeadPosition;
            _massesPos[_massesPos.Length - 1] = TailPosition;
        }
    }
}
