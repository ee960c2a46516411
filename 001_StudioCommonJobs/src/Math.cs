using UnityEngine;

namespace Studio.Common {
    public static class Math {
        /// <summary>
        /// The unit normal of the triangle a, b, c.
        /// </summary>
        public static Vector3 GetNormal(Vector3 a, Vector3 b, Vector3 c) {
            return Vector3.Cross(b - a, c - a).normalized;
        }
    }
}
