// Stand-in for the MegaFiers asset: a spline shape component; the project only names it as a path target.
using UnityEngine;

public class MegaShape : MonoBehaviour
{
}
