/*
 * Sets up a mass-spring simulation for a hose with a tip part at each end and link lengths that
 * vary along it. Its shape is kept as control points stored on the model. On the first run,
 * GenerateInnerStructure lays the points on a straight line between the end masses and adds a
 * generated-mesh submodel. Later runs reuse the stored points and find the existing mesh part.
 * Masses are built on the points, with springs and torque springs sized from the length array. The
 * static GenerateConnectivity separately adds axle and fixed connections at a model's control
 * points.
 */
using System.Collections.Generic;
using UnityEngine;
using Studio.Common;
using Studio.Connectivity;
using Zenject;

namespace Script.FlexiblePartManipulator
{
    public class Hose_2630_Manipulator : FlexiblePartManipulatorBase
    {
        /// <summary>
        /// UpdateMassesPosition subtracts this offset again to recover the tip positions.
        /// </summary>
        private readonly Vector3 k_TipPositionOffset = new Vector3(0, 19, 0);
        private const string k_TipPartName = "2630k01.dat";

        /// <summary>
        /// The array totals 362: two 11s at the ends and seventeen 20s between them. Spring i and
        /// torque spring i read their rest lengths by index.
        /// </summary>
        private readonly float[] k_LinkLengthArray = new float[]
            {11, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 11}; //19

        /// <summary>
        /// Also the length of each axle made by GenerateConnectivity.
        /// </summary>
        private const float k_LinkLength = 20;

        private const float k_SpringConstant = 10;

        private const float k_Radius = 4;

        private const float k_TorqueSpringK = 1f;
        private const float k_TorqueSpringK2 = 2f;
        private const float k_TorqueSpringMax = 2f;

        /// <summary>
        /// Will use here to calculate each link length and position because link length are different.
        /// </summary>
        public int LinkCount
        {
            get { return k_LinkLengthArray.Length; }
        }

        public Mesh Mesh { get; set; }
        public Mesh MeshForCollider { get; set; }

        protected override void FindAndSetHeadAndTailPart()
        {
            // The first match becomes the head; later matches overwrite the tail, so the last one
            // wins.
            for (int i = 0; i < FlexiblePartTransform.childCount; i++)
            {
                var t = FlexiblePartTransform.GetChild(i);
                if (t.gameObject.name.StartsWith(k_TipPartName))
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
            _springConstant = k_SpringConstant;

            _torqueSpringConstant1 = k_TorqueSpringK;
            _torqueSpringConstant2 = k_TorqueSpringK2;
            _torqueSpringMax = k_TorqueSpringMax;

            DoCollide = false;
            SelfCollide = false;

            LinkLength = k_LinkLength;

            //Create Mass
            Vector3 headMassPosition = _headPartTransform.localPosition + _headPartTransform.localRotation * _headPositionOffset;
            Vector3 tailMassPosition = _tailPartTransform.localPosition + _tailPartTransform.localRotation * _tailPositionOffset;


            //Generate flexible if not generated yet.
            if (FlexiblePart.Model.ControlPointPositionForFlexiblePart == null)
            {
                // A null point list means nothing has been generated yet. Otherwise the last
                // drawable non-tip child becomes the mesh part, and LinkLength takes the stored
                // unit length.
                GenerateInnerStructure(headMassPosition, tailMassPosition);
            }
            else
            {
                //Set generated Link
                for (int i = 0; i < this.gameObject.transform.childCount; i++)
                {
                    var itr = this.gameObject.transform.GetChild(i).gameObject;

                    if (itr.GetComponent<DrawableElement>() != null &&
                        itr.transform != HeadTransform && itr.transform != TailTransform)
                    {
                        FlexiblePart.Model.SubPartForFlexibleMesh = itr.GetComponent<DrawableElement>().LDrawPart;
                    }
                }

                LinkLength = FlexiblePart.Model.ControlPointUnitLength;
            }


            ///Configure TotalLength
            TotalLength = 0;
            // Always 362, whatever the number of control points.
            for (int i = 0; i < k_LinkLengthArray.Length; i++)
                TotalLength += k_LinkLengthArray[i];

            //Create Mass
            Mass headMass = new Mass(_mass, headMassPosition);
            Mass tailMass = new Mass(_mass, tailMassPosition);

            _masses.Clear();
            _masses.Add(headMass);

            //Roughly determine initial positions of other masses
            {
                // The last point is dropped and the tail mass stands in for it, so 19 points give
                // 20 masses.
                var pointCount = FlexiblePart.Model.ControlPointPositionForFlexiblePart.Count;

                for (int i = 0; i < pointCount - 1; i++)
                {
                    var itr = FlexiblePart.Model.ControlPointPositionForFlexiblePart[i];
                    Mass mass = new Mass(_mass, itr);
                    _masses.Add(mass);
                }
            }

            _masses.Add(tailMass);

            //Configure Springs

            Springs.Clear();
            // Springs index the length array by spring number, so the point list must hold at most
            // 19 points.
            for (int i = 0; i < _masses.Count - 1; i++)
            {
                Spring s = new Spring(i, i + 1, _springConstant, _springMaxStretchingDistance, k_LinkLengthArray[i]);
                Springs.Add(s);
            }

            ///Configure TorqueSprings
            TorqueSprings.Clear();
            // Torque spring i joins masses i, i + 1 and i + 2, using the lengths of links i and i
            // + 1 and axis (0, 1, 0); 20 masses give 18 of them.
            for (int i = 0; i < _masses.Count - 2; i++)
            {
                TorqueSpring s = new TorqueSpring(i, i + 1, i + 2, _torqueSpringConstant1, _torqueSpringConstant2,
                    _torqueSpringMax, new Vector3(0, 1, 0), k_LinkLengthArray[i], k_LinkLengthArray[(i + 1)]);
                TorqueSprings.Add(s);
            }

            //Configure constraints
            Constraints.Clear();
            var pointC = new PointConstraint(headMass, headMass, _headPartTransform, _headPositionOffset);
            Constraints.Add(pointC);

            pointC = new PointConstraint(tailMass, tailMass, _tailPartTransform, _tailPositionOffset);
            Constraints.Add(pointC);

            _massesPos = new Vector3[_masses.Count + 2]; // add head and tail
            UpdateMassesPosition();

            _flexiblePartManipulatorMesher = new Hose_2630_Mesher(this);
        }

        /// <summary>
        /// Removes drawable non-tip children, stores 19 points between the end masses, and adds a
        /// new empty submodel as the mesh part.
        /// </summary>
        private void GenerateInnerStructure(Vector3 headMassPosition, Vector3 tailMassPosition)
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

            //Create new controlPoint according to linkLength
            FlexiblePart.Model.ControlPointPositionForFlexiblePart = new List<Vector3>();

            // Points sit at the running sum of link lengths from the head mass (11, 31, 51 … 362),
            // whatever the actual tip distance. If the two masses coincide, Normalize leaves a
            // zero vector and every point lands on the head mass.
            Vector3 dir = tailMassPosition - headMassPosition;
            dir.Normalize();

            Vector3 currentPos = headMassPosition;

            for (int i = 0; i < k_LinkLengthArray.Length; i++)
            {
                Vector3 afterPos = currentPos + dir * k_LinkLengthArray[i];

                FlexiblePart.Model.ControlPointPositionForFlexiblePart.Add(afterPos);
                currentPos = afterPos;
            }


            //Create new mesh file
            LDrawPart subPart = new LDrawPart();
            LDrawModel m = new LDrawModel();

            // The submodel gets one empty step and an empty face mesh, and is flagged as
            // generated, parsed and optimized before the loaded file registers it.
            m.FileName = LoadedFileService.LoadedFile.NewSubModelName("__flexiblesubmodel_rope").ToLower();
            m.ModelName = m.FileName;
            m.IsSubModel = true;
            m.meshForFace = new Mesh();
            m.addStep(new LDrawStep());
            m.IsModelForGeneratedMesh = true;
            m.IsParsed = true;
            m.isOptimized = true;

            LoadedFileService.LoadedFile.AddSubModel(m, true);

            // The part refers to the new model by file name. The unit length stored next
            // (LinkLength, 20 here) is read back into LinkLength by later runs.
            subPart.Model = m;
            subPart.PartName = m.FileName;
            subPart.ColorCode = 16;

            //Reset partFor flexible mesh info
            FlexiblePart.Model.ControlPointUnitLength = LinkLength;


            //Generate mesh part
            FlexiblePart.Model.SubPartForFlexibleMesh = subPart;
            FlexiblePart.Model.Steps[0].addSubPrimitive(subPart,
                true);
            FlexiblePart.Model.notifyModified();
        }

        /// <summary>
        /// This reverses the mass placement: with identity rotation, a head mass at (0, 19, 0)
        /// gives the head tip at the origin.
        /// </summary>
        protected override void UpdateMassesPosition()
        {
            for (int i = 0; i < _masses.Count; i++)
            {
                _massesPos[i + 1] = _masses[i].Pos;
            }

            //Update head part position(Not head mass)
            _massesPos[0] = _massesPos[1] + HeadTransform.localRotation * -_headPositionOffset;

            int l = _massesPos.Length - 1;
            _massesPos[l] = _massesPos[_massesPos.Length - 2] + TailTransform.localRotation * -_tailPositionOffset;
        }

        /// <summary>
        /// 26482 Make connectivity.
        /// The figure changes into one object when reopening the file.
        /// We deal with this phenomenon by adding connectivity.
        /// </summary>
        /// <param name="model"></param>
        public static void GenerateConnectivity(LDrawModel model)
        {
            // Uses the third sub-primitive of the first step; if that is not an LDrawPart, nothing
            // changes. Any existing connectivity list is replaced.
            LDrawPart subPart = model.Steps[0].SubPrimitives[2] as LDrawPart;
            if (subPart != null)
            {
                subPart.ConnectivityList = new List<IConnectivity>();

                //Generate Axle, fixed
                for (int i = 0; i < model.ControlPointPositionForFlexiblePart.Count; i++)
                {
                    // Even points other than the last get a double axle turned from down toward
                    // the next point; the rest get a fixed connection. With 19 points, that is 9
                    // axles (0, 2 … 16) and 10 fixed connections. The last-point check keeps i + 1
                    // in range.
                    if (i % 2 == 0 && i != model.ControlPointPositionForFlexiblePart.Count - 1)
                    {
                        // Built through the project-wide Zenject container, so the instance
                        // receives its injected dependencies.
                        var instance = ProjectContext.Instance.Container.Instantiate<Axle>();

                        instance.AxleType = AxleType.AxleDouble;
                        instance.length = k_LinkLength;
                        instance.ParentTransformable = subPart;
                        instance.OriginalParentTransformable = subPart;
                        instance.TransformMatrix = Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.FromToRotation(Vector3.down,
                                model.ControlPointPositionForFlexiblePart[i + 1] -
                                model.ControlPointPositionForFlexiblePart[i]), Vector3.one);

                        subPart.ConnectivityList.Add(instance);
                    }
                    else
                    {
                        var instance = ProjectContext.Instance.Container.Instantiate<Fixed>();
                        instance.SubType = int.MinValue;
                        instance.ParentTransformable = subPart;
                        instance.OriginalParentTransformable = subPart;
                        instance.TransformMatrix = Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i],
                            Quaternion.identity,
                            Vector3.one);

                        subPart.ConnectivityList.Add(instance);
                    }
                }
            }
        }
    }
}
