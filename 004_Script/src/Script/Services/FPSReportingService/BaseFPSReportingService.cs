/*
 * Listens for the FPS monitor's low-FPS start and end events and writes one structured log entry
 * per episode to every configured logger. On start it snapshots a context supplied by the subclass
 * and the application context. On end it computes the episode's duration and the time since this
 * service was created, then logs them. A temporary context, set through SetTemporaryContext or a
 * ContextSignal, takes the place of the start snapshot when it is non-null and was set no more
 * than TemporaryContextLifetime before the episode ended. Initialize must run before events
 * arrive, since it subscribes and fetches the undo manager that subclasses read.
 */
using System;
using System.Collections.Generic;
using Script.Services.ApplicationContextService;
using Script.Services.FPSMonitoringService;
using Script.StudioZenject.Signals;
using Script.UI_Script.PopUpDialog;
using Serilog;
using Zenject;

namespace Script.Services.FPSReportingService
{
    /// <summary>
    /// A service that reports low FPS events to a logger.
    /// - Depends on <see cref="T"/> for the ILogger.ForContext type.
    /// </summary>
    /// <typeparam name="T">A class that identifies the service. This allows to filter the service events back to the service easily in a server logging system</typeparam>
    public abstract class BaseFPSReportingService<T> : IFPSReportingService, IInitializable, IDisposable
    {
        public const string LowFPSEventName = "LowFPS";

        public TimeSpan TemporaryContextLifetime { get; }
        protected readonly IFPSMonitoringService FPSMonitoringService;
        protected readonly IApplicationContextService ApplicationContextService;
        protected readonly List<ILogger> Loggers;
        /// <summary>
        /// Captured at construction and used as the zero point for the
        /// MilliSecondsSinceInitialization value.
        /// </summary>
        protected readonly DateTime ReportingSessionStartTime = DateTime.Now;
        protected UndoRedoManager UndoManager;
        
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Guards the temporary context and its set time together, so a reader never sees one
        /// updated without the other.
        /// </summary>
        private readonly object _syncRoot = new object();
        
        private DateTime _temporaryContextSetTime;
        private object _temporaryContext;
        
        private DateTime _lowFPSEventStartTime;
        private DateTime _lowFPSEventEndTime;
        private object _contextFromLowFPSEventStart;
        private ApplicationContext _applicationContextFromLowFPSEventStart;

        protected BaseFPSReportingService(IFPSMonitoringService fpsMonitoringService, IApplicationContextService applicationContextService, List<ILogger> loggers, SignalBus signalBus, int temporaryContextLifetime = 1000)
        {
            FPSMonitoringService = fpsMonitoringService;
            ApplicationContextService = applicationContextService;
            Loggers = loggers;
            _signalBus = signalBus;
            // The lifetime defaults to 1000 ms; the subclasses shown here do not pass a value.
            TemporaryContextLifetime = TimeSpan.FromMilliseconds(temporaryContextLifetime);
        }

        public void Initialize()
        {
            FPSMonitoringService.LowFPSStartEvent += OnLowFPSStartEvent;
            FPSMonitoringService.LowFPSEndEvent += OnLowFPSEndEvent;
            _signalBus.Subscribe<ContextSignal>(OnContextSignal);
            // UndoManager is assigned here rather than in the constructor, so subclass GetContext
            // calls depend on Initialize having run.
            UndoManager = UndoRedoManager.Instance;
        }

        private void OnContextSignal(ContextSignal signal)
        {
            SetTemporaryContext(signal.Context);
        }

        /// <summary>
        /// It allows setting a temporary context to be reported with a low FPS event during <see cref="TemporaryContextLifetime"/>.
        /// </summary>
        /// <param name="context"></param>
        public void SetTemporaryContext(object context)
        {
            lock (_syncRoot)
            {
                _temporaryContextSetTime = DateTime.Now;
                _temporaryContext = context;
            }
        }

        private void OnLowFPSStartEvent(int fps, DateTime eventTime)
        {
            // Captured at the start so the log describes what was happening when the frame rate
            // dropped, not when it recovered.
            _contextFromLowFPSEventStart = GetContext();
            _applicationContextFromLowFPSEventStart = GetApplicationContext();
            _lowFPSEventStartTime = eventTime;
        }

        private void OnLowFPSEndEvent(int fps, DateTime eventTime)
        {
            _lowFPSEventEndTime = eventTime;
            ReportLowFPSEvent();
        }

        protected abstract object GetContext();

        private ApplicationContext GetApplicationContext()
        {
            return ApplicationContextService.GetApplicationContext();
        }

        private void ReportLowFPSEvent()
        {
            // Example: a start at 12:00:00.000 and an end at 12:00:02.500 give 2500 ms.
            double durationMs = (_lowFPSEventEndTime - _lowFPSEventStartTime).TotalMilliseconds;
            double timeSinceInitializationMs = (_lowFPSEventEndTime - ReportingSessionStartTime).TotalMilliseconds;

            object context;
            lock (_syncRoot)
            {
                // Expired only if a context was ever set and its age, measured against the
                // episode's end time, exceeds the lifetime. With a 1000 ms lifetime, a context set
                // 1200 ms before the end is expired and cleared.
                bool currentTemporaryContextExpired = _temporaryContextSetTime != default && _lowFPSEventEndTime - _temporaryContextSetTime > TemporaryContextLifetime;
                if (currentTemporaryContextExpired)
                {
                    _temporaryContextSetTime = default;
                    // Expiry clears both the set time and the context object, so it is not read
                    // again until a new one is set.
                    _temporaryContext = null;
                    context = null;
                }
                else
                {
                    context = _temporaryContext;
                }
            }
            // A null or expired temporary context falls back to the context captured at the
            // episode start.
            object finalContext = context ?? _contextFromLowFPSEventStart;

            foreach (ILogger logger in Loggers)
            {
                // ForContext<T> tags each entry with the concrete subclass type, so build-mode and
                // instruction-mode reports can be told apart. The arguments follow the placeholder
                // order of FPSLogEvent.Template.
                logger.ForContext<T>().Information(
                    FPSLogEvent.Template,
                    LowFPSEventName,
                    timeSinceInitializationMs, durationMs,
                    _applicationContextFromLowFPSEventStart,
                    finalContext
                );
            }
        }
        

        /// <summary>
        /// Undoes every subscription made in Initialize, so no handler runs after disposal.
        /// </summary>
        public void Dispose()
        {
            FPSMonitoringService.LowFPSStartEvent -= OnLowFPSStartEvent;
            FPSMonitoringService.LowFPSEndEvent -= OnLowFPSEndEvent;
            _signalBus.Unsubscribe<ContextSignal>(OnContextSignal);
            UndoManager = null;
        }
    }
}
