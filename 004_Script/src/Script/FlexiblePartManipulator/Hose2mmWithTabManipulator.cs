/*
 * Sets up a spring-mass simulation for a hose whose two ends are tip parts among the flexible
 * part's children. FindAndSetHeadAndTailPart must run first, because ConfigureManipulator reads
 * both tip transforms to place the end masses. If the model holds no control points yet,
 * GenerateInnerStructure lays them out on the straight line between the tips and creates a
 * generated submodel to carry the mesh. ConfigureManipulator then builds one mass per control
 * point between the head and tail masses. It links neighbours with springs and triples with torque
 * springs, pins the ends to the tips and hands itself to a Hose2mmWithTabMesher.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace Script.FlexiblePartManipulator
{
    public class Hose2mmWithTabManipulator : FlexiblePartManipulatorBase
    {
        private const string k_TipPartName = "27965k01.dat";

        private const float k_LinkLength = 14.0f;
        private const float k_SpringConstant = 10f;

        private const float k_Radius = 2.5f;

        private const float k_TorqueSpringK = 1f;
        private const float k_TorqueSpringK2 = 2.0f;
        private const float k_TorqueSpringMax = 2.0f;

        /// <summary>
        /// Offset from a tip's local origin to where its end mass sits, turned by the tip's local
        /// rotation in ConfigureManipulator. With an unrotated tip at the origin, the mass lands at
        /// (0, 28, 0).
        /// </summary>
        readonly Vector3 k_TipPositionOffset = new Vector3(0, 28, 0);

        public float InnerRadius { get; protected set; } = 2f;

        public Mesh Mesh { get; set; }
        public Mesh MeshForCollider { get; set; }


        protected override void FindAndSetHeadAndTailPart()
        {
            // The first child whose name starts with k_TipPartName becomes the head, and each
            // later match overwrites the tail, so with three matches the third is the tail.
            // ConfigureManipulator reads both tip transforms, so at least two children must match.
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
            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;
            DoCollide = false;
            SelfCollide = true;

            LinkLength = k_LinkLength;

            // Each end mass sits at the tip's local position plus the offset turned by the tip's
            // local rotation, so it follows how the tip is oriented rather than a fixed axis.
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // Stored control points are reused as they are and the mesh part is found again among
            // the children; without them the points and the mesh submodel are generated.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                for (var i = 0; i < gameObject.transform.childCount; i++)
                {
                    var childGameObject = gameObject.transform.GetChild(i).gameObject;

                    // Any drawable child other than the two tips is taken as the mesh part; if
                    // several qualify, the last one in child order wins.
                    if (childGameObject.GetComponent<DrawableElement>() != null
                        && childGameObject.transform != HeadTransform
                        && childGameObject.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = childGameObject.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
                // Loaded hoses keep the spacing that was stored when their points were generated;
                // a negative stored value falls back to k_LinkLength.
                LinkLength = FlexiblePart.Model.ControlPointUnitLength;
                if (LinkLength < 0.0f)
                {
                    LinkLength = k_LinkLength;
                }
            }

            int innerMassCount = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;
            // Length is counted along the chain, not between the tips: 3 inner points give (3 + 1)
            // * 14 = 56, even when the tips are 50 apart.
            TotalLength = (innerMassCount + 1) * LinkLength;

            // Initialize Masses
            Mass headMass = new Mass(_mass, headMassPosition);
            Mass tailMass = new Mass(_mass, tailMassPosition);
            _masses.Clear();
            _masses.Add(headMass);
            for (int i = 0; i < innerMassCount; ++i)
            {
                Mass mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            // Initialize Springs
            Springs.Clear();
            // Springs join each neighbouring pair of masses by list index, each with rest length
            // LinkLength, so 5 masses give 4 springs.
            for (int i = 0; i < _masses.Count - 1; ++i)
            {
                Spring spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                Springs.Add(spring);
            }

            // Initialize TorqueSprings
            TorqueSprings.Clear();
            // Each torque spring spans three consecutive masses, so 5 masses give 3, and a chain
            // of only head and tail gets none.
            for (int i = 0; i < _masses.Count - 2; ++i)
            {
                TorqueSpring torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2, _torqueSpringMax, new Vector3(0, 1, 0), LinkLength, LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            // Initialize Constraints
            Constraints.Clear();
            // Both end masses are pinned to their tip transforms with the same offsets used for
            // their start positions, so the hose ends follow the tips.
            var pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);
            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Initialize position data
            _massesPos = new Vector3[_masses.Count + 4];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose2mmWithTabMesher(this);
        }

        void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            // Every drawable child except the two tips is removed from its parent step before the
            // new mesh part is added.
            for (int i = 0; i < gameObject.transform.childCount; ++i)
            {
                var childGameObject = gameObject.transform.GetChild(i).gameObject;
                if (childGameObject != HeadTransform.gameObject
                    && childGameObject != TailTransform.gameObject
                    && childGameObject.GetComponent<DrawableElement>() != null)
                {
                    childGameObject.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(
                        childGameObject.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            Vector3 direction = tailMassPosition - headMassPosition;
            float totalLength = direction.magnitude;
            direction.Normalize();
            var position = headMassPosition;

            // Points go at every whole LinkLength strictly short of the tail distance: tips 50
            // apart give points at 14, 28 and 42, while tips 14 apart or closer give none, leaving
            // only the head and tail masses.
            for (var s = 1.0f * LinkLength; s < totalLength; s += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(position + direction * s);
            }

            var flexibleLDrawPart = new LDrawPart();
            LDrawModel meshModel = new LDrawModel();
            // The submodel takes a new lowercased sub-model name from the loaded file and one
            // empty step, so it can hold a generated mesh rather than parsed content.
            meshModel.FileName = LoadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            meshModel.ModelName = meshModel.FileName;
            meshModel.IsSubModel = true;
            meshModel.meshForFace = new Mesh();
            // add empty step for mesh model
            meshModel.addStep(new LDrawStep());
            meshModel.IsModelForGeneratedMesh = true;
            meshModel.IsParsed = true;
            meshModel.isOptimized = true;

            LoadedFileService.LoadedFile.AddSubModel(meshModel, true);

            flexibleLDrawPart.Model = meshModel;
            flexibleLDrawPart.PartName = meshModel.FileName;
            flexibleLDrawPart.ColorCode = 16;

            // Storing the spacing lets a later load read it back in ConfigureManipulator's branch
            // for existing control points.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = flexibleLDrawPart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(flexibleLDrawPart, true);
            FlexiblePart.Model.notifyModified();
        }

        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                // Mass i goes to slot i + 2, which leaves slots 0 and 1 free in front of the head
                // mass.
                _massesPos[i + 2] = _masses[i].Pos;
            }

            // Padding continues straight out from the head along its local down direction, one
            // LinkLength per slot. For example, a head mass at (0, 28, 0) with no rotation gives
            // slot 1 = (0, 14, 0) and slot 0 = (0, 0, 0).
            _massesPos[1] = _massesPos[2] + HeadTransform.localRotation * new Vector3(0, -LinkLength, 0);
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * new Vector3(0, -LinkLength, 0);

            // Slot Length - 3 holds the tail mass; the last two slots extend past it along the
            // tail's local down direction in the same way.
            _massesPos[_massesPos.Length - 2] = _massesPos[_massesPos.Length - 3] + TailTransform.localRotation * new Vector3(0, -LinkLength, 0);
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * new Vector3(0, -LinkLength, 0);
        }


    }
}
