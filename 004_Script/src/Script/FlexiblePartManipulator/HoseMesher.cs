/*
 * Poses a hose's links and end tips from its manipulator's simulated state, in two passes over the
 * link transforms. The first pass gives each link a rotation from GetLinkQuat, turned by a fixed
 * Euler correction, and places it at its MassesPos entry. The head and tail parts then take the
 * manipulator's end positions. The second pass stretches each link and the end tips along local Y
 * so neighbours still meet, adding length where the hose bends. It rebuilds matrices from the
 * position and rotation the first pass wrote, so the passes must run in this order.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseMesher : FlexiblePartManipulatorMesherBase
    {
        private HoseManipulator _hoseManipulator;

        //Tip part rotates only X+,so add Y & Z rotation.X rotation is added after determining the direction.
        private Vector3 _linkRot = new Vector3(90, 90, -90);

        public HoseMesher(HoseManipulator hoseManipulator)
        {
            _hoseManipulator = hoseManipulator;
        }

        public override void BuildMesh()
        {
            Quaternion rot = Quaternion.Euler(_linkRot);

            // lastLength is the hose fraction reached by the previous drawn link; GetLinkQuat gets
            // it with the current fraction, so each rotation covers the span between the two.
            float lastLength = 0;
            Vector3 dir, prevDir = Vector3.zero;

            var list = _hoseManipulator.LinkTransformList;
            int linkCount = list.Count;

            //Set each link's rotation matrix.
            for (int i = 0; i < linkCount; i++)
            {
                if (list[i])
                {
                    // With 4 links, link 0 ends at 0.25 and link 3 at 1.0. A null entry is skipped
                    // without moving lastLength, so the next drawn link's span starts where the
                    // last drawn one ended.
                    float currentLength = (i + 1.0f) / linkCount;

                    var quat = GetLinkQuat(currentLength, lastLength, out dir, out prevDir, _hoseManipulator);

                    lastLength = currentLength;

                    //Correct axis
                    quat *= rot;

                    // Index i + 2 skips the two MassesPos entries ahead of this link's mass.
                    list[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(_hoseManipulator.MassesPos[i + 2], quat, Vector3.one);
                }
            }


            // These must be set before the second pass, which builds the tip matrices from
            // HeadPart.Position and TailPart.Position.
            _hoseManipulator.HeadPart.Position = _hoseManipulator.HeadPosition;
            _hoseManipulator.TailPart.Position = _hoseManipulator.TailPosition;

            //Connection parts Scale calculation.
            for (int i = 0; i < linkCount; i++)
            {
                if (list[i])
                {
                    Vector3 prevPosition;
                    Vector3 myPosition;
                    Vector3 nextPosition;

                    // With a single link, both i == 0 and i == linkCount - 1 hold; this branch
                    // wins and takes the tail transform as the next neighbour.
                    if (i == 0)
                    {
                        prevPosition = _hoseManipulator.HeadTransform.localPosition;
                        myPosition = list[i].localPosition;
                        nextPosition = linkCount == 1
                            ? _hoseManipulator.TailTransform.localPosition
                            : list[i + 1].localPosition;
                    }
                    else if (i == linkCount - 1)
                    {
                        prevPosition = list[i - 1].localPosition;
                        myPosition = list[i].localPosition;
                        nextPosition = _hoseManipulator.TailTransform.localPosition;
                    }
                    else
                    {
                        prevPosition = list[i - 1].localPosition;
                        myPosition = list[i].localPosition;
                        nextPosition = list[i + 1].localPosition;
                    }

                    //Extend scale to match between prev or next link
                    float scale = Mathf.Max(
                        (prevPosition - myPosition).magnitude / _hoseManipulator.LinkLength,
                        (myPosition - nextPosition).magnitude / _hoseManipulator.LinkLength);

                    //Bending angle calc
                    float bendAngle = 0;

                    // scale is now the longer neighbour gap over LinkLength: with LinkLength 2.56,
                    // gaps of 2.56 and 3.2 give 1.25. The head tip takes this scale before any
                    // bend is added. Its bend compares the head-to-link direction with the head's
                    // local -Y.
                    if (i == 0)
                    {
                        //Extend scale matching link towards head tip
                        _hoseManipulator.HeadTransform.localScale =
                            new Vector3(1, 1 + (scale - 1), 1);

                        bendAngle =
                            Mathf.Min(
                                (1 - Vector3.Dot(
                                    (myPosition - prevPosition).normalized,
                                    _hoseManipulator.HeadTransform.localRotation * new Vector3(0, -1, 0))) * 10, 1.5f);

                        _hoseManipulator.HeadPart.TransformMatrix = Matrix4x4.TRS(_hoseManipulator.HeadPart.Position,
                            _hoseManipulator.HeadPart.Rotation, _hoseManipulator.HeadTransform.localScale);
                    }
                    else if (i == linkCount - 1)
                    {
                        // Reached only when there are two or more links; with one link the tail
                        // keeps its earlier scale.
                        _hoseManipulator.TailTransform.localScale =
                            new Vector3(1, 1 + (scale - 1), 1);

                        bendAngle =
                            Mathf.Min(
                                (1 - Vector3.Dot(
                                    (nextPosition - myPosition).normalized,
                                    _hoseManipulator.TailTransform.localRotation * new Vector3(0, 1, 0))) * 10, 1.5f);

                        _hoseManipulator.TailPart.TransformMatrix = Matrix4x4.TRS(_hoseManipulator.TailPart.Position,
                            _hoseManipulator.TailPart.Rotation, _hoseManipulator.TailTransform.localScale);
                    }
                    else
                    {
                        // The bend is one minus the dot of the two unit directions, times 10,
                        // capped at 1.5: a straight run gives 0 and a dot of 0.95 gives 0.5. A
                        // right angle gives 10, which is capped. The link's Y scale is scale plus
                        // bend, capped at 2, so 1.25 + 1.5 becomes 2. Its matrix is then rebuilt
                        // so the new scale reaches the LDrawPart.
                        bendAngle =
                            Mathf.Min(
                                (1 - Vector3.Dot(
                                    (myPosition - prevPosition).normalized,
                                    (nextPosition - myPosition).normalized)) * 10, 1.5f);
                    }

                    //Update scale with considering the bending angle.
                    scale += bendAngle;

                    //Clamp scale
                    list[i].localScale = new Vector3(1, Mathf.Min(1 + (scale - 1), 2), 1);

                    //Connectivity axis number is determined by LDrawPart[0].TransformMatrix,so update manually
                    list[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(list[i].GetComponent<DrawableElement>().LDrawPart.Position,
                            list[i].GetComponent<DrawableElement>().LDrawPart.Rotation, list[i].localScale);
                }
            }
        }
    }
}
