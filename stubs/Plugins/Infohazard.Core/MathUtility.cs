// Stand-in for Infohazard.Core: MathUtility's vector and angle helpers the project calls.
using UnityEngine;

namespace Infohazard.Core
{
    public static class MathUtility
    {
        public static Vector2 ToXY(this Vector3 v) => new Vector2(v.x, v.y);
        public static Vector3 AsXY(this Vector2 v) => new Vector3(v.x, v.y, 0);

        // The same angle in degrees within [0, 360).
        public static float NormalizeAngle(float degree)
        {
            degree %= 360f;
            return degree < 0 ? degree + 360f : degree;
        }
    }
}
