/*
 * Poses the links and end tabs of the hose set up by HoseWithTabManipulator. Each link gets a
 * rotation from GetLinkQuat, an axis correction that changes after index 25, and the position of
 * its mass. Each tab is then placed at its tip's position, using the tip's rotation turned 180
 * degrees about Z.
 */
using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    public class HoseWithTabMesher : FlexiblePartManipulatorMesherBase
    {
        private HoseWithTabManipulator _manipulator;

        private Vector3 _linkRot = new Vector3(90, 90, -90);
        private Vector3 _linkRot1 = new Vector3(90, 90, 90);


        public HoseWithTabMesher(HoseWithTabManipulator manipulator)
        {
            _manipulator = manipulator;
        }

        public override void BuildMesh()
        {
            Quaternion rot = Quaternion.Euler(_linkRot);
            Quaternion rot1 = Quaternion.Euler(_linkRot1);
            float lastLength = 0;
            Vector3 dir, prevDir = Vector3.zero;


            var list = _manipulator.LinkTransformList;
            int linkCount = list.Count;

            //Set each link's rotation matrix.
            for (int i = 0; i < linkCount; i++)
            {
                if (_manipulator.LinkTransformList[i])
                {
                    float currentLength = (i + 1.0f) / linkCount;

                    var quat = GetLinkQuat(currentLength, lastLength, out dir, out prevDir, _manipulator);

                    lastLength = currentLength;


                    //Correct axis
                    if (i <= 25)
                    {
                        // The two corrections differ only in the sign of the Z turn: -90 up to
                        // index 25 and +90 after it.
                        quat *= rot;
                    }
                    else
                    {
                        quat *= rot1;
                    }


                    // MassesPos[i + 2] is link i's mass, since slot 0 holds the head tip and slot
                    // 1 the head mass.
                    _manipulator.LinkTransformList[i].GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                        Matrix4x4.TRS(_manipulator.MassesPos[i + 2], quat, Vector3.one);
                }
            }
            

            _manipulator.HeadTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.HeadPosition;
            // Needs HeadSubTransform and TailSubTransform, which ConfigureManipulator takes from
            // the tab parts.
            _manipulator.HeadSubTransform.GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                Matrix4x4.TRS(_manipulator.HeadPosition, _manipulator.HeadPart.Rotation * Quaternion.Euler(0, 0, 180),
                    Vector3.one);


            _manipulator.TailTransform.GetComponent<DrawableElement>().LDrawPart.Position = _manipulator.TailPosition;
            _manipulator.TailSubTransform.GetComponent<DrawableElement>().LDrawPart.TransformMatrix =
                Matrix4x4.TRS(_manipulator.TailPosition, _manipulator.TailPart.Rotation * Quaternion.Euler(0, 0, 180),
                    Vector3.one);
        }
    }
}
