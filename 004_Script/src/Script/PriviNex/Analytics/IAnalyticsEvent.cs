/*
 * An analytics event made of a tracking code, a name and an untyped payload.
 */
namespace Script.PriviNex.Analytics
{
    public interface IAnalyticsEvent
    {
        /// <summary>
        /// Message template whose placeholders match this interface's three properties.
        /// </summary>
        public const string LogTemplate = "Analytics event {EventName}, {EventCode}, {EventPayload}";

        EventCodeForTracking EventCode { get; }
        string EventName { get; }
        object EventPayload { get; }
    }
}
