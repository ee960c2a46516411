/*
 * A single triangulation algorithm value, DTSweep, which is 0.
 */
namespace Poly2Tri
{
	public enum TriangulationAlgorithm
	{
	    DTSweep,
	}
}
