/*
 * Builds a flat ring mesh in the XZ plane when the object starts, replaces the MeshFilter's mesh
 * with it, and adds a MeshCollider. Vertices 0 to Slice-1 form the inner circle and Slice to
 * 2*Slice-1 the outer one. Each slice adds triangles in both windings, so the ring shows from
 * above and below.
 */
using UnityEngine;

public class RingMeshGenerator : MonoBehaviour
{
	public float RingInnerRadius = 1f;
	public float RingOutterRadius = 2f;
	/// <summary>
	/// Number of vertices per circle; Start divides by Slice-1, so it must be at least 2.
	/// </summary>
	public int Slice = 24;

	// Use this for initialization
	void Start () {
		Vector3[] innerCorners = new Vector3[Slice];
		Vector3[] outterCorners = new Vector3[Slice];
		int i =0;
		for(int n=0;n<Slice;n++)
		{
			// The angle step is 2π/(Slice-1). With Slice = 24 the step is 2π/23, so vertex 23
			// lands on the same angle as vertex 0.
			innerCorners[n] = new Vector3((float)(RingInnerRadius * Mathf.Cos(n*Mathf.PI*2.0f/(Slice-1))),
										  0.0f,
										 (float)( RingInnerRadius * Mathf.Sin(n*Mathf.PI*2.0f/(Slice-1))));
			outterCorners[n] = new Vector3((float)(RingOutterRadius * Mathf.Cos(n*Mathf.PI*2.0f/(Slice-1))),
										  0.0f,
										  (float)(RingOutterRadius * Mathf.Sin(n*Mathf.PI*2.0f/(Slice-1))));
		}
		
		var mesh = this.gameObject.GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		Vector3[] verts = new Vector3[Slice * 2];
		for(int n=0;n<Slice;n++)
		{
			verts[n] = innerCorners[n];
			verts[n+Slice] = outterCorners[n];
		}
		// Each slice adds four triangles, two per side, or 12 indices; Slice = 24 gives 288.
		int[] indicies = new int[Slice * 2 * 3 * 2];
		i = 0;
		for(int n=0;n<Slice;n++)
		{
			// back face, CCW
			indicies[i++] = n;
			indicies[i++] = (n+1) % verts.Length;
			indicies[i++] = (n+1+Slice) % verts.Length;
			indicies[i++] = (n+1+Slice) % verts.Length;
			indicies[i++] = (n+Slice) % verts.Length;
			indicies[i++] = n;
			// front face, CW
			indicies[i++] = (n+1+Slice) % verts.Length;
			indicies[i++] = (n+1) % verts.Length;
			indicies[i++] = n;
			indicies[i++] = n;
			indicies[i++] = (n+Slice) % verts.Length;
			indicies[i++] = (n+1+Slice) % verts.Length;
		}
		mesh.vertices = verts;
		mesh.triangles = indicies;
	    mesh.RecalculateBounds();				
		// A new collider is added on every Start and built from the mesh as it is at that moment,
		// after the ring geometry is set.
		this.gameObject.AddComponent<MeshCollider>();
	}
}
