using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// In-place changes of a matrix for the flexible part meshers.
    /// </summary>
    public static class MatrixUtility
    {
        /// <summary>
        /// Turns the matrix by an angle in radians about the X axis.
        /// </summary>
        public static void RotateX(this ref Matrix4x4 tm, float angle)
        {
            tm = Matrix4x4.Rotate(Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.right)) * tm;
        }

        public static void SetTrans(this ref Matrix4x4 tm, Vector3 position)
        {
            tm.SetColumn(3, new Vector4(position.x, position.y, position.z, 1f));
        }
    }
}
