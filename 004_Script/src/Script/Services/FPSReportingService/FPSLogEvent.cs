namespace Script.Services.FPSReportingService
{
    /// <summary>
    /// Property names and the message template shared by every FPS log record.
    /// </summary>
    public static class FPSLogEvent
    {
        public const string EventNamePropertyName = "EventName";
        public const string TimeSinceInitializationPropertyName = "MilliSecondsSinceInitialization";
        public const string DurationPropertyName = "DurationMs";
        public const string ApplicationContextPropertyName = "ApplicationContext";
        public const string ContextPropertyName = "Context";

        // When the structure of the event changes the version should be changed to a higher number.
        // The log server parses the events, and it needs to know how to do it according to the version
        public static readonly string Template = 
            $"Event: {{{EventNamePropertyName}:l}}, " +
            $"MilliSecondsSinceInitialization: {{{TimeSinceInitializationPropertyName}:0}}, Duration: {{{DurationPropertyName}:0}} " +
            $"ApplicationContext: {{@{ApplicationContextPropertyName}:l}}, " +
            $"Context: {{{ContextPropertyName}:l}}";
    }
}
