// Stand-in for the Serilog Unity sink: writes each event to the engine's console (Debug.Log, LogWarning or LogError by level).
using System;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using UnityEngine;

namespace Serilog.Sinks.Unity3D
{
    public class Unity3DSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            string message = logEvent.RenderMessage() + (logEvent.Exception != null ? Environment.NewLine + logEvent.Exception : "");
            if (logEvent.Level >= LogEventLevel.Error)
                Debug.LogError(message);
            else if (logEvent.Level == LogEventLevel.Warning)
                Debug.LogWarning(message);
            else
                Debug.Log(message);
        }
    }

    public static class Unity3DSinkExtensions
    {
        public static LoggerConfiguration Unity3D(this LoggerSinkConfiguration sinkConfiguration)
        {
            return sinkConfiguration.Sink(new Unity3DSink());
        }
    }
}
