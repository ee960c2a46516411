/*
 * Adds WriteTo-style registration of FPSPriviNexAnalyticsSink. Each call builds a new sink from
 * the API and settings, then adds it with the given minimum level and an optional switch that
 * changes that level at runtime. The level is Verbose by default, so every event reaches the sink.
 */
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Script.PriviNex;
using Script.PriviNex.Analytics;
using Studio.NorveVik.API;

namespace Script.PriviNex
{
    public static class PriviNexAnalyticsSinkExtensions
    {
        public static LoggerConfiguration FPSPriviNexAnalyticsSink(
            this LoggerSinkConfiguration sinkConfiguration,
            IAnalyticsAPI analyticsAPI,
            FPSEventReportingSettings settings,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
            LoggingLevelSwitch levelSwitch = null)
        {
            if (sinkConfiguration == null) throw new ArgumentNullException(nameof(sinkConfiguration));
            return sinkConfiguration.Sink(new FPSPriviNexAnalyticsSink(analyticsAPI, settings), restrictedToMinimumLevel, levelSwitch);
        }
    }
}
