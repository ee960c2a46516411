/*
 * Signal with no data, marking a request to delete analytics data.
 */
namespace Script.StudioZenject.Signals
{
    public class UnityAnalyticsDataDeletionRequestedSignal
    {
    }
}
