/*
 * Chooses the Serilog logger the app receives. In the editor it writes compact JSON to a daily
 * rolling file under the configured folder and also to the Unity console. In a built player it
 * forwards only FPS report events to the analytics sink. Both loggers are built by factory methods
 * on first resolve and then cached, so _logFilePath must be set during InstallBindings, before
 * anything resolves a logger.
 */
using System;
using System.IO;
using Script.PriviNex;
using Script.PriviNex.DestructuringPolicy;
using Script.Services.FPSReportingService;
using NUnit.Framework;
using Serilog;
using Serilog.Core;
using Serilog.Sinks.Unity3D;
using Studio.NorveVik.API;
using Studio.Common.Path;
using UnityEngine;
using Zenject;
using Logger = Serilog.Core.Logger;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "LoggerInstaller", menuName = "Installers/LoggerInstaller")]
    public class LoggerInstaller : ScriptableObjectInstaller<LoggerInstaller>
    {
        [SerializeField]
        private string logFilename = "studiolog-.log";
        
        [Tooltip("Log Path folder")]
        [SerializeField]
        private DynamicPathBase logFolder;

        private string _logFilePath;
        public override void InstallBindings()
        {
            if (Application.isEditor)
            {
                // While an NUnit test is running in the editor, no logger is bound at all, so
                // tests write nothing to the log folder.
                if (NUnit.Framework.Internal.TestExecutionContext.CurrentContext?.ExecutionStatus ==
                    NUnit.Framework.Internal.TestExecutionStatus.Running)
                {
                    return;
                }
                
                _logFilePath = Path.Combine(logFolder.Path, logFilename);
                Container.BindInterfacesTo<Logger>().FromMethod(CreateGeneralLogger).AsCached();
            }
            else
                Container.BindInterfacesTo<Logger>().FromMethod(CreateFPSAnalyticsLogging).AsCached();
        }

        private Logger CreateGeneralLogger(InjectContext injectContext)
        {
            var logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.Async(a =>
                    {
                        // Writes go through a background queue that holds up to 10000 events. The
                        // file rolls daily, with the date inserted before the extension, and each
                        // file is capped at 1073741824 bytes (1 GiB).
                        a.File(new Serilog.Formatting.Compact.CompactJsonFormatter(), _logFilePath,
                            rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824L);
                    },
                    10000)
                .WriteTo.Unity3D()
                .CreateLogger();

            return logger;
        }

        private Logger CreateFPSAnalyticsLogging(InjectContext injectContext)
        {
            FPSEventReportingSettings settings = new FPSEventReportingSettings();
            IAnalyticsAPI analyticsAPI = injectContext.Container.Resolve<IAnalyticsAPI>();
            var logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .Destructure.With<ApplicationContextDestructuringPolicy>()
                .WriteTo.Logger(configuration => 
                    configuration   
                        .Filter.ByExcluding(logEvent=>!logEvent.MessageTemplate.Text.Equals(FPSLogEvent.Template))
                        .WriteTo.FPSPriviNexAnalyticsSink(analyticsAPI,settings))
                .CreateLogger();

            return logger;
        }
    }
}
