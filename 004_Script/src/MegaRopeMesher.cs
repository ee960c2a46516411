/*
 * Base for rope meshers: holds vertex, UV and triangle buffers, and its BuildMesh does nothing.
 */
using UnityEngine;

[System.Serializable]
public class MegaRopeMesher
{
	public Vector3[] verts;
	public Vector2[] uvs;
	public int[] tris;
	public bool show;
	public virtual void BuildMesh(MegaRope rope, bool isForStudio = false)	{}
}
