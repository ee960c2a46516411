/*
 * Serilog sink that turns log events into custom tracked-activity requests built from named event
 * properties. HandleLogEvent drops events once the report cap is reached, or while the delay since
 * the last report is still running. The remaining events are parsed and, when parsing succeeds,
 * sent without awaiting; only then do the count and time advance.
 */
using System;
using UnityEngine;
using Serilog.Events;
using System.Collections.Generic;
using Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;
using Script.PriviNex.Analytics;

namespace Script.PriviNex
{
    public class FPSPriviNexAnalyticsSink : PriviNexAnalyticsSink<PriviNexTrackedActivityEvent>
    {
        private readonly int _maxReportedEvents;
        private readonly TimeSpan _reportingDelay;
        private int _reportedEvents;

        /// <summary>
        /// Starts at DateTime.MinValue, so the delay never holds back the first event.
        /// </summary>
        public DateTime LastLoggedEventTime { get; private set; } = DateTime.MinValue;

        public FPSPriviNexAnalyticsSink(IAnalyticsAPI analyticsAPI, FPSEventReportingSettings settings) : base(analyticsAPI)
        {
            EventCode = EventCodeForTracking.Custom;
            _maxReportedEvents = settings.MaxReportedEvents;
            _reportingDelay = TimeSpan.FromMilliseconds(settings.DelayReportMilliSeconds);
        }

        protected override void HandleLogEvent(LogEvent logEvent)
        {
            // With default settings, an event 10 s after the last report is dropped and one 31 s
            // after passes. After 10 reports, every later event is dropped for the sink's
            // lifetime.
            if (_reportedEvents >= _maxReportedEvents || (DateTime.Now - LastLoggedEventTime) < _reportingDelay)
            {
                return;
            }

            base.HandleLogEvent(logEvent);
        }

        protected override bool TryParseLogEvent(LogEvent logEvent, out PriviNexTrackedActivityEvent parsedData)
        {
            try
            {
                // A missing property, such as DurationMs, throws KeyNotFoundException from the
                // dictionary indexer and lands in the catch, which logs and returns false.
                StructureValue performanceAnalyticsMetadata = new StructureValue(new List<LogEventProperty>
                {
                    new LogEventProperty("InitTime", logEvent.Properties["MilliSecondsSinceInitialization"]),
                    new LogEventProperty("Duration", logEvent.Properties["DurationMs"]),
                    new LogEventProperty("FPSContext", logEvent.Properties["Context"])
                });
                
                // EventName uses the "l" format, so a string renders without quotes, while
                // ApplicationContext uses plain ToString, which keeps them.
                parsedData = new PriviNexTrackedActivityEvent
                {
                    EventCode = (int)EventCode,
                    StrArg1 = logEvent.Properties["EventName"].ToString("l", null),
                    StrArg2 = performanceAnalyticsMetadata.ToString(),
                    StrArg3 = logEvent.Properties["ApplicationContext"].ToString()
                };

                return true;
            }
            catch (Exception ex)
            {
                Debug.LogException(new Exception($"{FailedParsingLogErrorMessage} {logEvent.MessageTemplate}.", ex));
                parsedData = default;
                return false;
            }
        }

        protected override void LogToPriviNexAnalytics(PriviNexTrackedActivityEvent data)
        {
            AnalyticsAPI.RequestTrackActivityAsync(data.EventCode, data.StrArg1, new[] { data.StrArg2, data.StrArg3 }).Forget();
            _reportedEvents++;
            LastLoggedEventTime = DateTime.Now;
        }
    }
}
