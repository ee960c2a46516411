/// <summary>
/// Two Bezier compute modes: Old is 0 and New is 1.
/// </summary>
public enum MegaShapeBezComputeMode
{
    Old,
    New
}
