/*
 * Sets up the mass-spring simulation for a soft axle running between two end tip parts. Head and
 * tail are first found among the child objects. ConfigureManipulator then lays out the masses as
 * head, one per stored control point, then tail. It links neighbours with springs and triples with
 * torque springs, and pins both ends to their tip transforms. When the part has no control points
 * yet, GenerateInnerStructure places them on a straight line and creates a new generated sub-model
 * for the mesh. UpdateMassesPosition mirrors the masses into a padded array that the mesher reads.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class SoftAxleManipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 0, 0f);

        private const string k_TipPartName = "softaxleendtip.dat";

        private const float k_LinkLength = 10f;
        private const float k_SpringConstant = 4;
        private const float k_Radius = 4f;
        private const float k_TorqueSpringK = 15;
        private const float k_TorqueSpringK2 = 1.25f;
        private const float k_TorqueSpringMax = 2f;

        /// <summary>
        /// Number of inner control points, excluding the head and tail masses; the mesher uses it
        /// to remap its samples.
        /// </summary>
        public int LinkCount => FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;
        public Mesh Mesh { get; set; }
        public Mesh MeshForCollider { get; set; }
        #region Start

        /// <summary>
        /// The first child whose name starts with the tip name becomes the head, and every later
        /// match replaces the tail, so with more than two tips the last one wins.
        /// </summary>
        protected override void FindAndSetHeadAndTailPart()
        {
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                Transform t = FlexiblePartTransform.GetChild(i);

                if (t.gameObject.name.StartsWith(k_TipPartName))
                {
                    if (_headPartTransform == null)
                    {
                        _headPartTransform = t;
                        HeadPart = t.GetComponent<DrawableElement>().LDrawPart;
                    }
                    else
                    {
                        _tailPartTransform = t;
                        TailPart = t.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }
        }

        #endregion

        #region Configure

        /// <summary>
        /// Must run after FindAndSetHeadAndTailPart, because it reads both tip transforms. Example:
        /// 3 control points give 5 masses, 4 springs, 3 torque springs, a 9-entry position array
        /// and a TotalLength of 30.
        /// </summary>
        protected override void ConfigureManipulator()
        {
            // update the head and tail position offset
            _headPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);
            _tailPositionOffset.Set(k_TipPositionOffset.x, k_TipPositionOffset.y, k_TipPositionOffset.z);

            // configure radius
            Radius = k_Radius;

            _springConstant = k_SpringConstant;
            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;

            // no self collision
            DoCollide = false;
            SelfCollide = false;

            LinkLength = k_LinkLength;
            Vector3 headMassPosition = _headPartTransform.localPosition +
                                       _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition +
                                       _tailPartTransform.localRotation * _tailPositionOffset;

            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                // find the mid point position
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                // Existing control points mean the generated sub-model is already a child. Any
                // drawable child other than head and tail is taken as that sub-model; if there are
                // several, the last one wins.
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    var t = gameObject.transform.GetChild(i).gameObject;
                    if (t.GetComponent<DrawableElement>() != null && t.transform != HeadTransform &&
                        t.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = t.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }

            // Length comes from the link count, not from the actual spacing of the points.
            TotalLength = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count * LinkLength;

            Mass headMass = new Mass(_mass, headMassPosition);
            Mass tailMass = new Mass(_mass, tailMassPosition);

            _masses.Clear();
            _masses.Add(headMass);
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; i++)
            {
                Mass mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);
            }

            _masses.Add(tailMass);

            Springs.Clear();
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                // Each spring joins two consecutive masses and rests at LinkLength.
                Spring spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                // Each torque spring spans three consecutive masses, with both rest lengths set to
                // LinkLength.
                TorqueSpring torqSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1,
                    _torqueSpringConstant2, _torqueSpringMax, new Vector3(1, 0, 0), LinkLength, LinkLength);
                TorqueSprings.Add(torqSpring);
            }

            Constraints.Clear();
            // Anchor and pinned mass are the same object here, so each end stops following its tip
            // while that mass has an active target position.
            PointConstraint pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform,
                _headPositionOffset);
            Constraints.Add(pointConstraint);
            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Two extra slots at each end hold the extrapolated points filled by
            // UpdateMassesPosition.
            _massesPos = new Vector3[_masses.Count + 4];

            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new SoftAxleMesher(this);

            // The step grows with length up to a cap: TotalLength 30 gives 0.006, 100 gives 0.02,
            // and 250 or more gives 0.05.
            _timeStep = Mathf.Min(0.01f * TotalLength / 50, 0.05f);
        }

        /// <summary>
        /// Places control points every LinkLength from the head, stopping strictly short of the
        /// tail. Example: head and tail 35 apart give points at 10, 20 and 30; exactly 30 apart
        /// gives only 10 and 20.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            Vector3 headToTail = tailMassPosition - headMassPosition;
            float totalMagnitude = headToTail.magnitude;
            headToTail.Normalize();

            for (float i = 1 * LinkLength; i < totalMagnitude; i += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + headToTail * i);
            }

            // Every drawable child other than the tips is removed from its parent step before a
            // new sub-model takes its place.
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                var t = gameObject.transform.GetChild(i).gameObject;
                if (t != HeadTransform.gameObject && t != TailTransform.gameObject &&
                    t.GetComponent<DrawableElement>() != null)
                {
                    t.GetComponent<DrawableElement>().LDrawPart.ParentStep
                        .removeSubPrimitive(t.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            LDrawPart newPart = new LDrawPart();
            LDrawModel model = new LDrawModel();

            // The new sub-model is registered with the loaded file under a new lower-cased name
            // and flagged as generated, parsed and optimized; the mesher replaces its face mesh on
            // each build.
            model.FileName = LoadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            model.ModelName = model.FileName;
            model.IsSubModel = true;
            model.meshForFace = new Mesh();
            model.addStep(new LDrawStep());

            model.IsModelForGeneratedMesh = true;
            model.IsParsed = true;
            model.isOptimized = true;

            LoadedFileService.LoadedFile.AddSubModel(model, true);

            newPart.Model = model;
            newPart.PartName = model.FileName;
            newPart.ColorCode = 16;

            FlexiblePart.Model.SubPartForFlexibleMesh = newPart;

            // The new part, with color code 16, is added to the first step of the flexible part's
            // model, and the model is then notified.
            FlexiblePart.Model.Steps[0].addSubPrimitive(newPart, true);
            FlexiblePart.Model.notifyModified();
        }

        #endregion

        /// <summary>
        /// Masses fill index 2 onward. Two points are extrapolated before the head and two after
        /// the tail, each one LinkLength step along the local -X of its end transform. Example: a
        /// head at the origin with no rotation gives (-10, 0, 0) at index 1 and (-20, 0, 0) at
        /// index 0.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 2] = _masses[i].Pos;
            }

            _massesPos[1] = _massesPos[2] + HeadTransform.localRotation * new Vector3(-LinkLength, 0, 0);
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * new Vector3(-LinkLength, 0, 0);

            _massesPos[_massesPos.Length - 2] =
                _massesPos[_massesPos.Length - 3] + TailTransform.localRotation * new Vector3(-LinkLength, 0, 0);
            _massesPos[_massesPos.Length - 1] =
                _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * new Vector3(-LinkLength, 0, 0);
        }
    }
}
