namespace Studio.Connectivity
{
    /// <summary>
    /// The snapping preferences the connectivity tests read.
    /// </summary>
    public interface IConnectivityPreferences
    {
        bool UseAxleSnapIn { get; }
        bool UseAxlePinSnapIn { get; }
    }
}
