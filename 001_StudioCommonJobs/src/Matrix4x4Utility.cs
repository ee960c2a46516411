using UnityEngine;

namespace Studio.Common {
    public static class Matrix4x4Utility {
        /// <summary>
        /// The rotation of a transform matrix that may carry scale or a mirror; a mirror shows as a
        /// flipped x axis.
        /// </summary>
        public static Quaternion GetQuaternionFromTransformMatrix(this Matrix4x4 matrix) {
            return Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
        }

        /// <summary>
        /// Splits matrix into translation, rotation and scale; a mirrored matrix gets a negative x scale.
        /// </summary>
        public static void GetTRS(Matrix4x4 matrix, out Vector3 translation, out Quaternion rotation, out Vector3 scale) {
            Vector3 x = matrix.GetColumn(0), y = matrix.GetColumn(1), z = matrix.GetColumn(2);
            translation = matrix.GetColumn(3);
            rotation = GetQuaternionFromTransformMatrix(matrix);
            scale = new Vector3(x.magnitude, y.magnitude, z.magnitude);
            if (Vector3.Dot(Vector3.Cross(x, y), z) < 0) {
                scale.x = -scale.x;
            }
        }

        public static Matrix4x4 CombineMatrix(this Matrix4x4 parent, Matrix4x4 child) {
            return parent * child;
        }

        /// <summary>
        /// parent * child with every element rounded to 4 decimals, so repeated products keep
        /// whole-stud values exact.
        /// </summary>
        public static Matrix4x4 MultiplyMatrixWithRound(Matrix4x4 parent, Matrix4x4 child) {
            Matrix4x4 result = parent * child;
            for (int i = 0; i < 16; i++) {
                result[i] = (float)System.Math.Round(result[i], 4);
            }
            return result;
        }
    }
}
