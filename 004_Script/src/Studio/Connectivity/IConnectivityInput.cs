namespace Studio.Connectivity
{
    /// <summary>
    /// The modifier keys the connectivity tools look at.
    /// </summary>
    public interface IConnectivityInput
    {
        bool IsShiftPressed();
        bool IsCmdPressed();
        bool IsCtrlPressed();
    }
}
