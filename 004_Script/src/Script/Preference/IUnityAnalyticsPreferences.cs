/*
 * Analytics consent flags: opted in, opt-in dialog already shown, and data previously tracked.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IUnityAnalyticsPreferences : IPreferences<UnityAnalyticsPreferencesData>
    {
        IPreference<bool> IsOptedIn { get; }
        IPreference<bool> HasDisplayedOptInDialog { get; }
        IPreference<bool> HasPreviouslyTrackedData { get; }
    }
}
