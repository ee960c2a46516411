using System.Collections.Generic;
using UnityEngine;

namespace Script.UI_Script.RotationTool
{
    public static class RotationToolUtility
    {
        /// <summary>
        /// Places each arrow out from the target along its axis frame, turned 90 degrees about up;
        /// arrows and their distance grow with the zoom.
        /// </summary>
        public static void RepositionRotationArrows(List<Transform> arrows, List<Quaternion> axisRotations, float arrowDistance,
            Vector3 arrowScale, float zoomDistance, Vector3 targetPosition, Quaternion targetRotation)
        {
            for (var i = 0; i < arrows.Count && i < axisRotations.Count; i++)
            {
                var rotation = targetRotation * axisRotations[i] * Quaternion.Euler(Vector3.up * 90);
                arrows[i].localScale = arrowScale * zoomDistance;
                arrows[i].localRotation = rotation;
                arrows[i].position = targetPosition + rotation * Vector3.back * (arrowDistance * zoomDistance);
            }
        }

        /// <summary>
        /// Where the line from lineFrom through lineTo meets the plane through planeOrigin with the
        /// given normal; lineTo when the line runs along the plane or meets it behind lineFrom.
        /// </summary>
        public static Vector3 LineToPlaneIntersection(Vector3 planeOrigin, Vector3 planeNormal, Vector3 lineFrom, Vector3 lineTo)
        {
            var direction = lineTo - lineFrom;
            var denominator = Vector3.Dot(planeNormal, direction);
            if (Mathf.Abs(denominator) < 0.0001f)
                return lineTo;
            var t = -Vector3.Dot(planeNormal, lineFrom - planeOrigin) / denominator;
            return t < 0 ? lineTo : lineFrom + t * direction;
        }
    }
}
