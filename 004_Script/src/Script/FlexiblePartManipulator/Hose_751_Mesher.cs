/*
 * Poses each link part of the hose along the simulated curve and moves the tip parts to the
 * manipulator's tip positions. No mesh is built; the existing link parts are transformed in place.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose_751_Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose_751_Manipulator _manipulator;

        private Vector3 _linkRot = new Vector3(0f, 90f, -90f);
        private Vector3 _linkRot1 = new Vector3(0f, 90f, 90f);
        
        public Hose_751_Mesher(Hose_751_Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            Quaternion quatAdjust1 = Quaternion.Euler(_linkRot);
            Quaternion quatAdjust2 = Quaternion.Euler(_linkRot1);
            float distanceYet = 0f;
            Vector3 point;
            Vector3 tangent;
            
            var linkTransformList = _manipulator.LinkTransformList;
            for (var i = 0; i < linkTransformList.Count; i++)
            {
                // Destroyed or missing link transforms are skipped and leave distanceYet
                // unchanged.
                if (_manipulator.LinkTransformList[i])
                {
                    // Link i spans from the previous fraction up to (i + 1) / Count of the curve;
                    // with 51 links, link 0 covers 0 to about 0.0196.
                    float distant = (i + 1f) / linkTransformList.Count;
                    var quat = GetLinkQuat(distant, distanceYet, out point, out tangent, _manipulator) ;
                    distanceYet = distant;

                    // Links up to index 25 and the links after it get opposite roll corrections.
                    if (i <= 25)
                    {
                        quat *= quatAdjust1;
                    }
                    else
                    {
                        quat *= quatAdjust2;
                    }

                    // The position is MassesPos[i + 2], which holds link i's mass in the
                    // manipulator's slot layout.
                    linkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(_manipulator.MassesPos[i + 2], quat, Vector3.one);
                }
            }
            
            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
        }
    }
}
