/// <summary>
/// Three planar modes, Normal, Local and World, numbered 0 to 2.
/// </summary>
public enum MegaPlanarMode
{
    Normal,
    Local,
    World
}
