/*
 * Sets up a spring-mass simulation for a hose whose two ends are tip parts found among the
 * flexible part's children, and derives axle connections along it. FindAndSetHeadAndTailPart must
 * run before ConfigureManipulator. ConfigureManipulator places the end masses from both tip
 * transforms and creates control points between them when none are stored. It then chains masses,
 * springs, torque springs and end constraints and hands itself to a Hose3mmMesher.
 * UpdateMassesPosition fills a padded position array with short lead-in points at both ends.
 * GenerateConnectivity is static and works from a model alone, adding one axle per stored control
 * point.
 */
using System.Collections.Generic;
using Studio.Connectivity;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    public class Hose3mmManipulator : FlexiblePartManipulatorBase
    {
        private const string k_TipPartName = "u9053.dat";

        private const float k_LinkLength = 5.0f;
        private const float k_SpringConstant = 1f;

        private const float k_Radius = 4f;

        private const float k_TorqueSpringK = 20f;
        private const float k_TorqueSpringK2 = 1.25f;
        private const float k_TorqueSpringMax = 2.0f;

        /// <summary>
        /// End masses sit this far from each tip's local origin, turned by the tip's local
        /// rotation; an unrotated tip at the origin puts its mass at (0, 5, 0).
        /// </summary>
        readonly Vector3 k_TipPositionOffset = new Vector3(0, 5, 0);

        public float InnerRadius { get; protected set; } = 2f;

        public Mesh Mesh { get; set; }
        public Mesh MeshForCollider { get; set; }


        protected override void FindAndSetHeadAndTailPart()
        {
            // The first matching child becomes the head and each later match overwrites the tail,
            // so the last match is the tail. ConfigureManipulator needs at least two matches,
            // since it reads both tip transforms.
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

            // Each end mass follows its tip's orientation, because the offset is turned by the
            // tip's local rotation before being added.
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;

            // A model without stored control points gets its points and mesh submodel generated;
            // otherwise the stored points are kept and the mesh part is found again among the
            // children.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                for (var i = 0; i < gameObject.transform.childCount; i++)
                {
                    var childGameObject = gameObject.transform.GetChild(i).gameObject;

                    // Any drawable child other than the tips becomes the mesh part; if there are
                    // several, the last one in child order is kept.
                    if (childGameObject.GetComponent<DrawableElement>() != null
                        && childGameObject.transform != HeadTransform
                        && childGameObject.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = childGameObject.GetComponent<DrawableElement>().LDrawPart;
                    }
                }
            }

            // LinkLength stays at k_LinkLength on both branches, so points are spaced 5 apart
            // whether they were just generated or loaded: 9 inner points give (9 + 1) * 5 = 50.
            TotalLength = (FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count + 1) * LinkLength;

            // Initialize Masses
            Mass headMass = new Mass(_mass, headMassPosition);
            Mass tailMass = new Mass(_mass, tailMassPosition);
            _masses.Clear();
            _masses.Add(headMass);
            // Masses go in chain order: head, then inner points in list order, then tail. Spring
            // and torque spring indices rely on that order.
            for (int i = 0; i < FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count; ++i)
            {
                Mass mass = new Mass(_mass, FlexiblePart.Model.ControlPointPositionForFlexiblePart[i]);
                _masses.Add(mass);
            }
            _masses.Add(tailMass);

            // Initialize Springs
            Springs.Clear();
            // One spring per neighbouring pair, with rest length LinkLength, so 11 masses give 10
            // springs.
            for (int i = 0; i < _masses.Count - 1; ++i)
            {
                Spring spring = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, LinkLength);
                Springs.Add(spring);
            }

            // Initialize TorqueSprings
            TorqueSprings.Clear();
            // One torque spring per three consecutive masses, so 11 masses give 9, and a hose with
            // no inner points gets none.
            for (int i = 0; i < _masses.Count - 2; ++i)
            {
                TorqueSpring torqueSpring = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2, _torqueSpringMax, new Vector3(0, 1, 0), LinkLength, LinkLength);
                TorqueSprings.Add(torqueSpring);
            }

            // Initialize Constraints
            Constraints.Clear();
            // Each end mass is pinned to its tip transform at the same offset used for its start
            // position.
            var pointConstraint = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointConstraint);
            pointConstraint = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointConstraint);

            // Initialize position data
            _massesPos = new Vector3[_masses.Count + 4];
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose3mmMesher(this);

            const float timeStep = 0.01f;
            // The step grows with length and is capped: a total length of 100 gives 0.01 * 100 /
            // 50 = 0.02, while 300 would give 0.06 and is cut to 0.05.
            _timeStep = Mathf.Min(timeStep * TotalLength / 50.0f, 0.05f);
        }

        void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
        {
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            Vector3 direction = tailMassPosition - headMassPosition;
            float totalLength = direction.magnitude;
            direction.Normalize();

            // One point per whole LinkLength strictly short of the tip distance: tips 12 apart
            // give points at 5 and 10, and tips 5 apart or closer give none.
            for (var s = 1.0f * LinkLength; s < totalLength; s += LinkLength)
            {
                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(headMassPosition + direction * s);
            }

            // remove submesh & replace sub part after set FlexiblePart.Model.ControlPointPositionForFlexiblePart
            for (var i = 0; i < gameObject.transform.childCount; i++)
            {
                var childGameObject = gameObject.transform.GetChild(i).gameObject;

                // Every drawable child except the two tips is taken out of its parent step, so
                // only the new mesh part remains beside the tips.
                if (childGameObject != HeadTransform.gameObject
                    && childGameObject != TailTransform.gameObject
                    && childGameObject.GetComponent<DrawableElement>() != null)
                {
                    childGameObject.GetComponent<DrawableElement>().LDrawPart.ParentStep.removeSubPrimitive(
                        childGameObject.GetComponent<DrawableElement>().LDrawPart, true);
                }
            }

            var flexibleLDrawPart = new LDrawPart();
            LDrawModel meshModel = new LDrawModel();
            // A new lowercased sub-model name from the loaded file, plus one empty step, lets the
            // model carry a generated mesh instead of parsed content.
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

            FlexiblePart.Model.SubPartForFlexibleMesh = flexibleLDrawPart;
            // The new part goes into the flexible part's first step, and notifyModified then
            // reports the change.
            FlexiblePart.Model.Steps[0].addSubPrimitive(flexibleLDrawPart, true);
            FlexiblePart.Model.notifyModified();
        }

        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; ++i)
            {
                // Masses fill slot 2 onward, with the head mass first and the tail mass at Length
                // - 3.
                _massesPos[i + 2] = _masses[i].Pos;
            }

            _massesPos[0] = HeadPosition;
            // Slot 1 lies 1/LinkLength = 0.2 of the way from HeadPosition toward the head mass; if
            // the two are 5 apart, that is 1 unit from HeadPosition. The tail end mirrors this.
            _massesPos[1] = Vector3.Lerp(HeadPosition, _massesPos[2], 1.0f/LinkLength);
            _massesPos[_massesPos.Length-1] = TailPosition;
            _massesPos[_massesPos.Length-2] = Vector3.Lerp(TailPosition, _massesPos[_massesPos.Length - 3], 1f / LinkLength);
        }


        public static void GenerateConnectivity(LDrawModel model)
        {
            // Acts only when the third primitive of the first step is an LDrawPart; otherwise the
            // model is left unchanged. Any connectivity already on that part is replaced, not
            // added to, and no control points means an empty list.
            if (model.Steps[0].SubPrimitives[2] is LDrawPart meshPart)
            {
                meshPart.ConnectivityList = new List<IConnectivity>();

                for (int i = 0; i < model.ControlPointPositionForFlexiblePart.Count; i++)
                {
                    // Axles are created through the Zenject project container, so their
                    // dependencies are injected; one is made per control point, in list order.
                    var axle = ProjectContext.Instance.Container.Instantiate<Axle>();

                    axle.AxleType = AxleType.Hose3mm;

                    axle.length = 5;

                    axle.ParentTransformable = meshPart;
                    axle.OriginalParentTransformable = meshPart;

                    // The last point has no successor, so it takes the direction from the previous
                    // point. A single control point keeps the axle on its local down axis.
                    if (i == model.ControlPointPositionForFlexiblePart.Count - 1)
                    {
                        axle.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(
                                Vector3.down,
                                i > 0 ? model.ControlPointPositionForFlexiblePart[i] - model.ControlPointPositionForFlexiblePart[i - 1] : Vector3.down), Vector3.one);
                    }
                    else
                    {
                        // The axle sits on its control point and is turned so its local down axis
                        // points toward the next point; a step from (0, 0, 0) to (0, 0, 5) turns
                        // down into +z.
                        axle.TransformMatrix = Matrix4x4.TRS(
                            model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(
                                Vector3.down, model.ControlPointPositionForFlexiblePart[i + 1] -
                                model.ControlPointPositionForFlexiblePart[i]), Vector3.one);
                    }

                    meshPart.ConnectivityList.Add(axle);
                }
            }
        }


    }
}
