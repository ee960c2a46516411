/*
 * Sets up the spring-mass simulation for a hose made of two tip parts and a chain of tube links,
 * and generates a default chain when the expected center tube is missing.
 * FindAndSetHeadAndTailPart picks the tips first. ConfigureManipulator then builds one mass per
 * link plus one per tip, springs and torque springs between neighbours, and constraints tying the
 * ends to the tips, and it creates a Hose_751_Mesher last. UpdateMassesPosition writes mass
 * positions with the tip positions at both ends, the indexing the mesher reads.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_751_Manipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// A zero offset puts each tip mass exactly at its tip part's local position.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0f, 0f, 0f);
        
        private const string k_TipPartName = "755.dat";
        private const string k_CenterTubePartName = "756.dat";
        private const string k_TubePartName = "754.dat";
        /// <summary>
        /// Whether this part is found decides if the link chain already exists.
        /// </summary>
        private const string k_PartNameToCheckInnerStructure = "756.dat";
        
        /// <summary>
        /// Rest spacing between links, and also the step used to stack generated links along Y.
        /// </summary>
        private const float k_LinkLength = 2.56f;
        private const float k_SpringConstant = 1.0f;
        private const float k_Radius = 2.0f;
        private const float k_Mass = 0.003f;
        private const float k_TorqueSpringK = 1f;
        private const float k_TorqueSpringK2 = 2f;
        private const float k_TorqueSpringMax = 1f;
        /// <summary>
        /// This offset should be added to first half of inner structure of hoses.
        /// </summary>
        private readonly Vector3 k_OffsetForFirstHalf = new Vector3(0, 5, 0);
        /// <summary>
        /// This offset also should be added to second half of inner structure of hoses because
        /// curvature of hoses part is changing dramatically at the half of manipulated hoses.
        /// </summary>
        private readonly Vector3 k_OffsetforSecondHalf = new Vector3(0, 2, 0);
        
        /// <summary>
        /// The first child whose name starts with the tip prefix becomes the head. Each later match
        /// replaces the tail, so with more than two tips the last one is the tail.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var child = FlexiblePartTransform.GetChild(i);
                if (child.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = child;
                        HeadPart = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = child;
                        TailPart = child.GetComponent<DrawableElement>().LDrawPart;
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
 
            var headMassPosition = _headPartTransform.localPosition +
                                   _headPartTransform.localRotation * _headPositionOffset;
            var tailMassPosition = _tailPartTransform.localPosition +
                                   _tailPartTransform.localRotation * _tailPositionOffset;
            var hasInnerStructure = false;
            // The chain counts as present only if a child at index 6 or later is the center tube
            // part; otherwise the children are replaced by a generated chain. LinkLength is
            // assigned above because the generator spaces links with it.
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child.GetComponent<DrawableElement>() != null && child.GetComponent<DrawableElement>().LDrawPart.PartName == k_PartNameToCheckInnerStructure
                    && i > 5)
                {
                    hasInnerStructure = true;
                    break;
                }
            }

            if (!hasInnerStructure)
            {
                GenerateInnerStructure();
            }

            // Every drawable child that is neither a tip nor a tip-named part becomes a link, in
            // child order, and that order is the order of masses along the hose.
            LinkTransformList.Clear();
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child != HeadTransform.gameObject && child != TailTransform.gameObject
                    && child.GetComponent<DrawableElement>() != null && child.GetComponent<DrawableElement>().LDrawPart.PartName != k_TipPartName)
                {
                    LinkTransformList.Add(child.transform);
                }
            }

            // Example: 51 links give 51 × 2.56 = 130.56.
            TotalLength = LinkTransformList.Count * LinkLength;

            var massHead = new Mass(_mass, headMassPosition);
            var massTail = new Mass(_mass, tailMassPosition);

            // Mass order: index 0 is the head, 1..N are the links, and N + 1 is the tail.
            _masses.Clear();
            _masses.Add(massHead);
            for (int i = 0; i < LinkTransformList.Count; i++)
            {
                var mass = new Mass(_mass, LinkTransformList[i].localPosition);
                _masses.Add(mass);
            }
            _masses.Add(massTail);

            Springs.Clear();
            for (var i = 0; i < _masses.Count - 1; ++i)
            {
                // Rest length 1 for the two tip-to-link springs and LinkLength for the springs
                // between links.
                var spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance,
                    i == 0 || i == _masses.Count - 2 ? 1f :  LinkLength);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();
            // One torque spring for each run of three consecutive masses, bending about local Y.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                var ts = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0f, 1f, 0f), LinkLength,
                    k_LinkLength);
                TorqueSprings.Add(ts);
            }

            // The first two constraints pin the tip masses to their tip transforms; the other two
            // pair each tip mass with its neighbouring link mass through that link's transform.
            Constraints.Clear();
            var point_constraint = new PointConstraint(massHead, massHead, _headPartTransform, _headPositionOffset);
            Constraints.Add(point_constraint);
            point_constraint = new PointConstraint(massTail, massTail, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(point_constraint);
            point_constraint =
                new PointConstraint(massHead, _masses[1], LinkTransformList[0], Vector3.zero);
            Constraints.Add(point_constraint);
            point_constraint = new PointConstraint(massTail, _masses[_masses.Count - 2],
                LinkTransformList[LinkTransformList.Count - 1], Vector3.zero);
            Constraints.Add(point_constraint);

            // Two extra slots hold the tip positions on either side of the mass positions.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose_751_Mesher(this);
        }
        
        /// <summary>
        /// Removes every drawable non-tip child from its parent step and adds 51 new links to the
        /// first step. They are stacked upward from the head at LinkLength spacing and raised by
        /// k_OffsetForFirstHalf. Index 24 is the center tube, and earlier links turn +90° about Z.
        /// Links from 25 on turn -90° and rise a further 2. Example: link 30 sits at head + (0, 30
        /// × 2.56 + 7, 0) = head + (0, 83.8, 0).
        /// </summary>
        private void GenerateInnerStructure()
        {
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var child = gameObject.transform.GetChild(i).gameObject;
                if (child != HeadTransform.gameObject && child != TailTransform.gameObject
                    && child.GetComponent<DrawableElement>() != null)
                {
                    child.GetComponent<DrawableElement>().LDrawPart.ParentStep
                        .removeSubPrimitive(child.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            LDrawPart dummyLdrawPart = null;
            for (int i = 0; i <= 50; i++)
            {
                if (i == 24)
                {
                    dummyLdrawPart = new LDrawPart(k_CenterTubePartName);
                    var ThisquatAdjust2 = Quaternion.Euler(0f, 0f, 90f);
                    var smallPos = HeadTransform.localPosition + Vector3.up * i * LinkLength + k_OffsetForFirstHalf;
                    dummyLdrawPart.TransformMatrix = Matrix4x4.TRS(
                        smallPos, ThisquatAdjust2,
                        Vector3.one
                    );
                }
                else if (i < 25)
                {
                    dummyLdrawPart = new LDrawPart(k_TubePartName);
                    var ThisquatAdjust2 = Quaternion.Euler(0f, 0f, 90f);
                    var smallPos = HeadTransform.localPosition + Vector3.up * i * LinkLength + k_OffsetForFirstHalf;
                    dummyLdrawPart.TransformMatrix = Matrix4x4.TRS(
                        smallPos, ThisquatAdjust2,
                        Vector3.one
                    );
                }
                else
                {
                    dummyLdrawPart = new LDrawPart(k_TubePartName);
                    var ThisquatAdjust2 = Quaternion.Euler(0f, 0f, -90f);
                    var smallPos = HeadTransform.localPosition + Vector3.up * i * LinkLength + k_OffsetForFirstHalf + k_OffsetforSecondHalf;
                    dummyLdrawPart.TransformMatrix = Matrix4x4.TRS(
                        smallPos, ThisquatAdjust2,
                        Vector3.one
                    );
                }
                FlexiblePart.Model.Steps[0].addSubPrimitive(dummyLdrawPart, true);
            }
            
            // Physics loading is started without awaiting it, so the caller goes on before it
            // completes.
            LoadPhysicsForInnerStructureAsync().Forget();
        }

        /// <summary>
        /// Slot 0 holds HeadPosition, slots 1..Count hold the masses (head mass, links, tail mass),
        /// and the last slot holds TailPosition, so link k's mass is at slot k + 2.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            _massesPos[0] = HeadPosition;
            _massesPos[_massesPos.Length - 1] = TailPosition;
        }
    }
}
