/// <summary>
/// Shared types of the instruction maker's resources and windows.
/// </summary>
public static class Ins_ResourcesManager
{
    public delegate void VoidDelegate();
}
