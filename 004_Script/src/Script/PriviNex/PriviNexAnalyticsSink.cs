/*
 * Base for Serilog sinks: Emit passes each event to HandleLogEvent, which calls TryParseLogEvent
 * and forwards the result to LogToPriviNexAnalytics only on success. Subclasses supply both
 * abstract steps and set EventCode. They may override HandleLogEvent to filter, calling the base
 * to continue the pipeline.
 */
using Serilog.Events;
using Serilog.Core;
using Serilog.Parsing;
using Serilog.Formatting.Display;
using Serilog.Configuration;
using Serilog;
using Studio.NorveVik;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;
using Script.PriviNex.Analytics;
using UnityEngine;

namespace Script.PriviNex
{
    public abstract class PriviNexAnalyticsSink<T> : ILogEventSink
    {
        public const string FailedParsingLogErrorMessage = "Failed to parse Log Event Message Template:";

        protected readonly IAnalyticsAPI AnalyticsAPI;
        /// <summary>
        /// Not set here; it keeps its default value until a subclass assigns it.
        /// </summary>
        protected EventCodeForTracking EventCode;

        protected PriviNexAnalyticsSink(IAnalyticsAPI analyticsAPI)
        {
            AnalyticsAPI = analyticsAPI;
        }

        public void Emit(LogEvent logEvent)
        {
            HandleLogEvent(logEvent);
        }

        protected virtual void HandleLogEvent(LogEvent logEvent)
        {
            if (TryParseLogEvent(logEvent, out T parsedData))
            {
                LogToPriviNexAnalytics(parsedData);
            }
        }
        
        protected abstract bool TryParseLogEvent(LogEvent logEvent, out T parsedData);

        protected abstract void LogToPriviNexAnalytics(T data);
    }
}
