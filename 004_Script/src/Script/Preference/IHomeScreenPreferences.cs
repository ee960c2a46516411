/*
 * Two flags: whether to show the home screen on start, and first launch.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IHomeScreenPreferences : IPreferences<HomeScreenPreferencesData>
    {
        IPreference<bool> ShowOnStart { get; }
        IPreference<bool> IsFirstLaunch { get; }
    }
}
