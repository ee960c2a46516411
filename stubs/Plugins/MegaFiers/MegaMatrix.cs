// Stand-in for the MegaFiers asset: in-place edits of a Matrix4x4 (angles in radians; a rotation applies after the matrix).
using UnityEngine;

public static class MegaMatrix
{
	public static void RotateX(ref Matrix4x4 tm, float ang)
	{
		tm = Matrix4x4.Rotate(Quaternion.AngleAxis(ang * Mathf.Rad2Deg, Vector3.right)) * tm;
	}

	public static void RotateY(ref Matrix4x4 tm, float ang)
	{
		tm = Matrix4x4.Rotate(Quaternion.AngleAxis(ang * Mathf.Rad2Deg, Vector3.up)) * tm;
	}

	public static void SetTrans(ref Matrix4x4 tm, Vector3 p)
	{
		tm.SetColumn(3, new Vector4(p.x, p.y, p.z, 1.0f));
	}
}
