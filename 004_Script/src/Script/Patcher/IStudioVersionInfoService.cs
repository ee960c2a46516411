namespace Script.Patcher
{
    /// <summary>
    /// Call ReloadVersionInfo to refresh these values from the version info file.
    /// </summary>
    public interface IStudioVersionInfoService
    {
        /// <summary>
        /// Initial version of studio
        /// </summary>
        VersionInfoForClient ClientVersionInfo { get; }

        /// <summary>
        /// The version of database that app needs
        /// </summary>
        int PartsDBVersion { get; }

        /// <summary>
        /// Reads the version info file and parses the version info
        /// </summary>
        void ReloadVersionInfo();
    }
}
