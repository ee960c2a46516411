/*
 * Exposes the Unity Analytics session ID as the current app-launch identifier.
 */
using UnityEngine.Analytics;

namespace Script.Services
{
    public class AppLaunchIDService : IAppLaunchIDService
    {
        public long CurrentAppLaunchID => AnalyticsSessionInfo.sessionId;
    }
}
