// Stand-in for the MegaFiers asset: the axis a rope's cross-section is laid along.
public enum MegaAxis
{
	X,
	Y,
	Z
}
