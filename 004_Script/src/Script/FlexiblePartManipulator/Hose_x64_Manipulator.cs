/*
 * Sets up the spring-mass simulation for a hose whose shape is kept as control points in the
 * flexible part's model, and creates that model data the first time. ConfigureManipulator finds or
 * generates the control points and a generated sub-model. It turns the points into masses between
 * the two tip masses and joins them with springs whose rest lengths come from a fixed segment
 * table. GenerateConnectivity separately places an axle or a fixed connection at each control
 * point of a model.
 */
using System;
using System.Collections.Generic;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    public class Hose_x64_Manipulator : FlexiblePartManipulatorBase
    {
        private readonly Vector3 k_HeadTipPositionOffset = new Vector3(7f, 2, 0);
        private readonly Vector3 k_TailTipPositionOffset = new Vector3(-7f, 2f, 0);

        /// <summary>
        /// Number of table segments, 49, not the number of masses.
        /// </summary>
        public int LinkCount => k_LinkLengthArray.Length;
        
        /// <summary>
        /// 2, then nine repeats of 9.5, 9.5, 1.5, 18, 1.5, then 9.5, 9.5, 2, summing to 2 + 9 × 40
        /// + 21 = 383. Entry i is the rest length of spring i and the step to control point i when
        /// points are generated.
        /// </summary>
        private readonly float[] k_LinkLengthArray = new float[]
        {
            2f, 9.5f, 9.5f, 1.5f, 18f, 1.5f, 9.5f, 9.5f, 1.5f,
            18f, 1.5f, 9.5f, 9.5f, 1.5f, 18f, 1.5f, 9.5f, 9.5f, 1.5f, 
            18f, 1.5f, 9.5f, 9.5f, 1.5f, 18f, 1.5f, 9.5f, 9.5f, 1.5f,
            18f, 1.5f, 9.5f, 9.5f, 1.5f, 18f, 1.5f, 9.5f, 9.5f, 1.5f,
            18f, 1.5f, 9.5f, 9.5f, 1.5f, 18f, 1.5f, 9.5f, 9.5f, 2f 
        };

        /// <summary>
        /// Created mesh
        /// </summary>
        public Mesh Mesh { get; set; }

        /// <summary>
        /// Mesh for collider
        /// </summary>
        public Mesh MeshForCollider { get; set; }

        private const string k_TipPartName = "572a.dat";
        /// <summary>
        /// Saved as ControlPointUnitLength on first generation and used as the axle length in
        /// GenerateConnectivity.
        /// </summary>
        private const float k_LinkLength = 18f;
        private const float k_SpringConstant = 10.0f;
        private const float k_Radius = 1.5f;
        private const float k_TorqueSpringK = 1f;
        private const float k_TorqueSpringK2 = 2f;
        private const float k_TorqueSpringMax = 2f;

        /// <summary>
        /// Search for head and tail part of x64 hoses and set transform data for manipulator.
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
            // The tip offsets are 7 along the tip's X, with opposite signs for head and tail, and
            // 2 along Y, both in the tip's own frame.
            _headPositionOffset.Set(k_HeadTipPositionOffset.x, k_HeadTipPositionOffset.y,
                k_HeadTipPositionOffset.z);
            _tailPositionOffset.Set(k_TailTipPositionOffset.x, k_TailTipPositionOffset.y,
                k_TailTipPositionOffset.z);
            Radius = k_Radius;
            _springConstant = k_SpringConstant;
            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;
            DoCollide = false;
            SelfCollide = false;
            LinkLength = k_LinkLength;

            var headMassPosition = _headPartTransform.localPosition +
                                   _headPartTransform.localRotation * _headPositionOffset;
            var tailMassPosition = _tailPartTransform.localPosition +
                                   _tailPartTransform.localRotation * _tailPositionOffset;

            // A null control-point list means the hose has no shape yet, so a straight chain is
            // generated. Otherwise a drawable non-tip child is taken as the mesh sub-part, the
            // last one if there are several, and the stored unit length is restored.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                GenerateInnerStructure(headMassPosition, tailMassPosition);
                
            }
            else
            {
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    var child = gameObject.transform.GetChild(i).gameObject;
                    if (child.GetComponent<DrawableElement>() != null 
                        && child.transform != HeadTransform && child.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = child.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                LinkLength = FlexiblePart.Model.ControlPointUnitLength;
            }

            // Always 383, whatever the control points are.
            TotalLength = 0;
            foreach(var length in k_LinkLengthArray)
            {
                TotalLength += length;
            }

            var massHead = new Mass(_mass, headMassPosition);
            var massTail = new Mass(_mass, tailMassPosition);

            _masses.Clear();
            _masses.Add(massHead);
            // Masses are the head, control points 0 to Count - 2, and the tail, so the last point
            // is left out and the tail mass takes its place. With 49 points this gives 50 masses
            // and 49 springs, one per table entry.
            for (int i = 0, count = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;
                i < count - 1 ;
                i++)
            {
                var mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);
            }
            _masses.Add(massTail);

            Springs.Clear();
            for (var i = 0; i < _masses.Count - 1; ++i)
            {
                // Even springs have stiffness 10 and odd ones 50; the rest length is the table
                // entry, e.g. spring 4 rests at 18.
                var spring = new Spring(i, i + 1, i % 2 == 0 ? k_SpringConstant : 50f, _springMaxStretchingDistance,
                    k_LinkLengthArray[i]);
                Springs.Add(spring);
            }

            TorqueSprings.Clear();
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                // Torque springs exist only where i % 5 is 3 or 4, bending about X. Example: i = 3
                // joins segments 1.5 and 18, and i = 4 joins 18 and 1.5, so each 18-long segment
                // is held at both ends.
                if (i % 5 == 3 || i % 5 == 4)
                {
                    var ts = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                        _torqueSpringMax, new Vector3(1f, 0f, 0f), k_LinkLengthArray[i], k_LinkLengthArray[i + 1]);
                    TorqueSprings.Add(ts);
                }
            }

            // Only the tip masses get point constraints here.
            Constraints.Clear();
            var point_constraint = new PointConstraint(massHead, massHead, _headPartTransform, _headPositionOffset);
            Constraints.Add(point_constraint);
            point_constraint = new PointConstraint(massTail, massTail, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(point_constraint);

            // Two extra slots hold the tip reference points at both ends.
            _massesPos = new Vector3[_masses.Count + 2];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose_x64_Mesher(this);
        }

        /// <summary>
        /// Replaces all drawable non-tip children with a straight chain of control points running
        /// from the head mass toward the tail mass, stepping by the table entries. The chain always
        /// spans 383, whatever the head-to-tail distance. If the two positions coincide, Normalize
        /// yields a zero vector and every point lands on the head mass.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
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
            
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();
            var diff = tailMassPosition - headMassPosition;
            diff.Normalize();
            var pos = headMassPosition;
            for (var i = 0; i < k_LinkLengthArray.Length; ++i)
            {
                var targetPos = pos + (diff * k_LinkLengthArray[i]);
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(targetPos);
                pos = targetPos;
            }

            // An empty generated sub-model with a unique lower-case name and one step is
            // registered in the loaded file, then wrapped in a part with color code 16 and added
            // to the first step.
            var subPart = new LDrawPart();
            var model = new LDrawModel();
            model.FileName = LoadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            model.ModelName = model.FileName;
            model.IsSubModel = true;
            model.meshForFace = new Mesh();
            model.addStep(new LDrawStep());
            model.IsModelForGeneratedMesh = true;
            model.IsParsed = true;
            model.isOptimized = true;
            
            LoadedFileService.LoadedFile.AddSubModel(model, true);
            subPart.Model = model;
            subPart.PartName = model.FileName;
            subPart.ColorCode = 16;
            // Storing the unit length lets the other branch of ConfigureManipulator restore
            // LinkLength.
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;
            FlexiblePart.Model.SubPartForFlexibleMesh = subPart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(subPart, true);
            FlexiblePart.Model.notifyModified();
        }

        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            // Slot 0 steps back from the head mass by the rotated offset, undoing the offset added
            // when the head mass was placed; the last slot does the same for the tail.
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * -_headPositionOffset;
            _massesPos[_massesPos.Length - 1] =
                _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * -_tailPositionOffset;
        }

        /// <summary>
        /// When the third sub-primitive of step 0 is a part, gives it a fresh connectivity list
        /// with one entry per control point. A point with i % 5 == 3, other than the last, gets an
        /// axle of length 18 aimed from point i toward point i + 1. On generated points, point 3 to
        /// point 4 is table entry 4, exactly 18. Excluding the last point, 48, keeps i + 1 in
        /// range. All other points get a Fixed entry with identity rotation.
        /// </summary>
        public static void GenerateConnectivity(LDrawModel model)
        {
            var part = model.Steps[0].SubPrimitives[2] as LDrawPart;
            if (part != null)
            {
                part.ConnectivityList = new List<IConnectivity>();
                for (var i = 0; i < model.ControlPointPositionForFlexiblePart.Count; ++i)
                {
                    if (i % 5 == 3 && i != model.ControlPointPositionForFlexiblePart.Count - 1)
                    {
                        // Created through the Zenject project container so its dependencies are
                        // injected.
                        var connectivity = ProjectContext.Instance.Container.Instantiate<Axle>();
                        connectivity.AxleType = AxleType.Axle;
                        connectivity.length = k_LinkLength;
                        connectivity.ParentTransformable = part;
                        connectivity.OriginalParentTransformable = part;
                        connectivity.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(Vector3.down,
                                model.ControlPointPositionForFlexiblePart[i + 1] -
                                model.ControlPointPositionForFlexiblePart[i])
                            , Vector3.one
                        );
                        part.ConnectivityList.Add(connectivity);
                    }
                    else
                    {
                        var connectivity = ProjectContext.Instance.Container.Instantiate<Fixed>();
                        connectivity.SubType = int.MinValue;
                        connectivity.ParentTransformable = part;
                        connectivity.OriginalParentTransformable = part;
                        connectivity.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i], Quaternion.identity, Vector3.one
                        );
                        part.ConnectivityList.Add(connectivity);
                    }
                }
            }
        }
    }
}
