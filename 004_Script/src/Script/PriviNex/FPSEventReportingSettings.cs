/*
 * Settable defaults: at most 10 reports, at least 30000 ms apart.
 */
namespace Script.PriviNex
{
    public class FPSEventReportingSettings
    {
        public int MaxReportedEvents { get; set; } = 10;
        public int DelayReportMilliSeconds { get; set; } = 30000; // 30 seconds
    }
}
