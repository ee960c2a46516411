/*
 * Lets callers attach a temporary context, typed as object, to FPS reporting.
 */
namespace Script.Services.FPSReportingService
{
    public interface IFPSReportingService
    {
        void SetTemporaryContext(object context);
    }
}
