/*
 * Poses each link part of the ribbed hose along the simulated chain, then moves the tip parts to
 * the manipulator's head and tail positions.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class Hose8mmRibbedMesher : FlexiblePartManipulatorMesherBase
    {
        private Hose8mmRibbedManipulator _manipulator;
        /// <summary>
        /// Euler rotation applied after the curve frame for every link.
        /// </summary>
        private Vector3 _linkRot = new Vector3(90.0f, 90.0f, 90.0f);

        public Hose8mmRibbedMesher(Hose8mmRibbedManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            Quaternion uprightQuat = Quaternion.Euler(_linkRot);
            float prevLerp = 0.0f;

            Vector3 lastTangent = Vector3.zero;
            Vector3 lastNormal = Vector3.zero;

            // Link i gets curve parameter (i+1)/Count, so 5 links give 0.2 to 1.0 in steps of 0.2.
            // Destroyed links are skipped without advancing prevLerp.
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
                    // Index i+2 skips the padding entry and the head mass, so it lands on link i's
                    // own mass.
                    drawableElement.LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(_manipulator.MassesPos[i + 2], frame, Vector3.one);
                }
            }
            
            // Runs after the link loop whether or not any links were skipped.
            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
        }
    }
}
