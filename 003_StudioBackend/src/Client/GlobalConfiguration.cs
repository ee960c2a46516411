namespace Studio.Backend.Client
{
    /// <summary>
    /// The settings every API object starts from; its own settings are merged over these.
    /// </summary>
    public class GlobalConfiguration : Configuration
    {
        public static IReadableConfiguration Instance { get; set; } = new GlobalConfiguration();
    }
}
