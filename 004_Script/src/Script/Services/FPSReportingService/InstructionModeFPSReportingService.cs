/*
 * Instruction-mode FPS reporter whose start context is always what the undo manager reports; its
 * log entries are tagged with this type.
 */
using System.Collections.Generic;
using Script.Services.ApplicationContextService;
using Script.Services.FPSMonitoringService;
using Serilog;
using Zenject;

namespace Script.Services.FPSReportingService
{
    public class InstructionModeFPSReportingService : BaseFPSReportingService<InstructionModeFPSReportingService>
    {
        public InstructionModeFPSReportingService(IFPSMonitoringService fpsMonitoringService, IApplicationContextService applicationContextService, List<ILogger> loggers, SignalBus signalBus)
            :base(fpsMonitoringService, applicationContextService, loggers, signalBus)
        {
        }

        protected override object GetContext()
        {
            // UndoManager comes from the base class Initialize, so this depends on that having
            // run.
            return UndoManager.GetContext();
        }
    }
}
