/*
 * When Zenject initializes it, this sends one analytics activity holding the ShowOnStart
 * preference. It does so only the first time in the process, because the guard flag is static and
 * shared by every instance.
 */
using Script.PriviNex.Analytics;
using Script.Preference;
using Zenject;

namespace Script.ActivityTracking.General
{
    /// <summary>
    /// Reports once per run whether the home screen opens on start.
    /// </summary>
    public class ReportShowHomeScreenSettingOnce : IInitializable
    {
        private static bool s_reported;

        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IHomeScreenPreferences _homeScreenPreferences;

        public ReportShowHomeScreenSettingOnce(IStudioAnalyticsService studioAnalyticsService, IHomeScreenPreferences homeScreenPreferences)
        {
            _studioAnalyticsService = studioAnalyticsService;
            _homeScreenPreferences = homeScreenPreferences;
        }

        public void Initialize()
        {
            if (s_reported)
                return;
            // The flag is set before tracking, so if TrackActivity throws, no later instance tries
            // again.
            s_reported = true;
            _studioAnalyticsService.TrackActivity("HomeScreen", "ShowOnStart: " + _homeScreenPreferences.ShowOnStart.Value);
        }
    }
}
