/*
 * Exposes the current Unity Analytics session ID as the app launch identifier.
 */
using UnityEngine.Analytics;

namespace Script.Services.Info
{
    public class AppLaunchIDService : IAppLaunchIDService
    {
        public long CurrentAppLaunchID => AnalyticsSessionInfo.sessionId;
    }
}
