/*
 * Poses each link part of this ribbed hose along the simulated chain, then moves the two tip parts
 * to the manipulator's head and tail positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbed57539Mesher : FlexiblePartManipulatorMesherBase
    {
        private Hose8mmRibbed57539Manipulator _manipulator;
        /// <summary>
        /// A fixed Euler rotation applied after the curve frame for every link.
        /// </summary>
        private Vector3 _linkRot = new Vector3(90.0f, 90.0f, 90.0f);
        
        public Hose8mmRibbed57539Mesher(Hose8mmRibbed57539Manipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            Quaternion uprightQuat = Quaternion.Euler(_linkRot);
            float prevLerp = 0.0f;

            Vector3 lastTangent = Vector3.zero;
            Vector3 lastNormal = Vector3.zero;

            // Link i uses curve parameter (i+1)/Count, with the previous link's value as prevLerp,
            // so 4 links give 0.25, 0.5, 0.75 and 1.0. Links Unity reports as destroyed are
            // skipped, and prevLerp then stays at the last posed link.
            var links = _manipulator.LinkTransformList;
            for (var i = 0; i < links.Count; ++i)
            {
                var obj = links[i];
                if (obj)
                {
                    float curLerp = (i + 1) / (float) links.Count;
                    Quaternion frame = GetLinkQuat(curLerp, prevLerp, out lastTangent, out lastNormal, _manipulator);
                    prevLerp = curLerp;

                    frame = frame * uprightQuat;
                    var drawableElement = links[i].GetComponent<DrawableElement>();
                    // MassesPos[i+2] is link i's own mass, because index 0 is padding and index 1
                    // is the head mass.
                    drawableElement.LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(_manipulator.MassesPos[i + 2], frame, Vector3.one);
                }
            }
            
            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
        }
    }
}
