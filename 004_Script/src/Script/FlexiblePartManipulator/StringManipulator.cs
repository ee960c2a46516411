/*
 * Sets up a rope-like flexible part as a chain of masses joined by springs. It finds the two tip
 * parts and places one mass at each tip's offset point, with one mass for each stored control
 * point in between. Neighbouring masses are joined by springs, and each consecutive triple gets a
 * torque spring. Each tip mass is tied to its tip transform by a point constraint. When the model
 * has no control points yet, the leftover child parts become control points and are replaced by a
 * generated sub-model that later receives the mesh. ConfigureManipulator reads both tip
 * transforms, which FindAndSetHeadAndTailPart assigns, and finishes by creating the StringMesher
 * that builds the geometry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Custom Flexible Part Manipulator for string.
    /// </summary>
    public class StringManipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// Tip offsets in each tip's local frame: +7 in x for the head and −7 for the tail, with
        /// the same +2 in y.
        /// </summary>
        readonly Vector3 k_HeadTipPositionOffset = new Vector3(7f, 2f, 0f);
        readonly Vector3 k_TailTipPositionOffset = new Vector3(-7f, 2f, 0f);
        private const string k_TipPartName = "572a.dat";
        /// <summary>
        /// Rest length of every spring and torque-spring arm, and the unit each control point adds
        /// to TotalLength.
        /// </summary>
        private const float k_LinkLength = 18f;
        private const float k_SpringConstant = 1f;
        private const float k_Radius = 1.5f;
        private const float k_TorqueSpringK = 0.1f;
        private const float k_TorqueSpringK2 = 0.25f;
        private const float k_TorqueSpringMax = 0.25f;

        public Mesh Mesh { get; set; }
        public Mesh MeshForCollider { get; set; }

        protected override void FindAndSetHeadAndTailPart()
        {
            // The first child whose name starts with the tip prefix becomes the head. Every later
            // match overwrites the tail, so with more than two tips the last one wins, and with a
            // single tip the tail is not assigned here.
            for (int i = 0; i < FlexiblePartTransform.childCount; ++i)
            {
                Transform child = FlexiblePartTransform.GetChild(i);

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
            // Set positions
            _headPositionOffset.Set(k_HeadTipPositionOffset.x, k_HeadTipPositionOffset.y, k_HeadTipPositionOffset.z);
            _tailPositionOffset.Set(k_TailTipPositionOffset.x, k_TailTipPositionOffset.y, k_TailTipPositionOffset.z);
            Radius = k_Radius;

            _springConstant = k_SpringConstant;
            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;
            DoCollide = false;
            SelfCollide = true;
            LinkLength = k_LinkLength;

            // Mass positions are in the flexible part's local space: the tip's local position plus
            // the offset turned by the tip's local rotation. For example, an unrotated head at the
            // origin gives (7, 2, 0).
            Vector3 headMassPosition = _headPartTransform.localPosition +
                                       _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition +
                                       _tailPartTransform.localRotation * _tailPositionOffset;

            // Check whether there is valid information in the file.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                // Do what we used to do.
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                // Find the left over inner struct and treat it as our sub-part for generated mesh
                for(int i = 0; i < gameObject.transform.childCount; ++i)
                {
                    // With loaded control points, the generated sub-model child already exists.
                    // Any DrawableElement child other than the two tips is taken as that sub-part,
                    // and if there are several, the last one wins.
                    GameObject child = gameObject.transform.GetChild(i).gameObject;
                    if (child.GetComponent<DrawableElement>() != null &&
                        child.transform != HeadTransform && child.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }

            // The control-point list is non-null here in both branches, since
            // GenerateInnerStructure creates it. The length depends only on the count: 5 control
            // points × 18 = 90.
            TotalLength = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count * LinkLength;

            var m1 = new Mass(_mass, headMassPosition);
            var m2 = new Mass(_mass, tailMassPosition);

            // Add Masses
            _masses.Clear();
            // Mass order is head, then the control points in list order, then tail. Index 0 and
            // index Count − 1 are therefore the tip masses that TorqueSpring handles specially.
            _masses.Add(m1);
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; ++i)
            {
                var newMass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(newMass);
            }

            _masses.Add(m2);

            // Add springs
            Springs.Clear();
            // One spring for each adjacent pair: 7 masses give 6 springs, from (0, 1) to (5, 6).
            for (int i = 0; i < _masses.Count - 1; ++i)
            {
                var spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                Springs.Add(spring);
            }

            // Add torque spring
            TorqueSprings.Clear();
            // One torque spring for each consecutive triple, centred on the middle mass: 7 masses
            // give 5. The first starts at index 0 and the last ends at index 6; these end triples
            // align to (0, −1, 0) turned by the tip rotation.
            for (int i = 0; i < _masses.Count - 2; ++i)
            {
                var torqueSpring = new TorqueSpring(
                    i,
                    i + 1,
                    i + 2,
                    _torqueSpringConstant1,
                    _torqueSpringConstant2,
                    _torqueSpringMax,
                    new Vector3(0f, -1f, 0f),
                    LinkLength,
                    LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            // Add constraints
            Constraints.Clear();
            // Each tip mass gets a point constraint tied to its tip transform, with the same
            // offset that set its starting position.
            var headMassConstraint = new PointConstraint(m1, m1, _headPartTransform, _headPositionOffset);
            Constraints.Add(headMassConstraint);

            var tailMassConstraint = new PointConstraint(m2, m2, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(tailMassConstraint);

            // Two extra slots hold the padded copies that UpdateMassesPosition writes at each end.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new StringMesher(this);
        }

        /// <summary>
        /// Turns each non-tip DrawableElement child into a control point at its part position and
        /// removes that part from its step. It then creates an empty generated sub-model and
        /// registers it with the loaded file. A part referencing that sub-model is added to the
        /// flexible model's first step and becomes SubPartForFlexibleMesh, which the mesher later
        /// fills.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            // Find the left over inner struct and treat it as our sub-part for generated mesh
            for(int i = 0; i < gameObject.transform.childCount; ++i)
            {
                GameObject child = gameObject.transform.GetChild(i).gameObject;
                DrawableElement drawableEle = child.GetComponent<DrawableElement>();
                if (drawableEle != null && child.transform != HeadTransform && child.transform != TailTransform)
                {
                    FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(drawableEle.LDrawPart.Position);
                    drawableEle.LDrawPart.ParentStep.removeSubPrimitive( drawableEle.LDrawPart, true );
                }
            }

            var part = new LDrawPart();
            var model = new LDrawModel();
            // The name from NewSubModelName is lower-cased and used as the file name, the model
            // name and the part's PartName.
            model.FileName = LoadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            model.ModelName = model.FileName;
            model.IsSubModel = true;
            model.meshForFace = new Mesh();
            model.addStep(new LDrawStep());
            model.IsModelForGeneratedMesh = true;
            model.IsParsed = true;
            model.isOptimized = true;

            LoadedFileService.LoadedFile.AddSubModel(model, true);

            part.Model = model;
            part.PartName = model.FileName;
            part.ColorCode = 16;
            FlexiblePart.Model.SubPartForFlexibleMesh = part;
            FlexiblePart.Model.Steps[0].addSubPrimitive(part, true);

            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// Copies the masses into _massesPos shifted by one and duplicates both ends. For example,
        /// 4 masses give [m0, m0, m1, m2, m3, m3]. StringMesher reads control point i back from
        /// index i + 2, which holds mass i + 1.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            _massesPos[0] = _massesPos[1];
            _massesPos[_massesPos.Length - 1] = _massesPos[_massesPos.Length - 2];
        }
    }
}
