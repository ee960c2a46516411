/*
 * Exposes the average FPS and paired events marking where low-FPS periods start and end.
 */
using System;

namespace Script.Services.FPSMonitoringService
{
    public interface IFPSMonitoringService
    {
        float AverageFPS { get; }

        event Action<int, DateTime> LowFPSStartEvent;
        event Action<int, DateTime> LowFPSEndEvent;
    }
}
