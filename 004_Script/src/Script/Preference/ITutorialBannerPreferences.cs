/*
 * Tutorial banner preferences holding one flag, ShowBanner.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface ITutorialBannerPreferences : IPreferences<TutorialBannerPreferencesData>
    {
        IPreference<bool> ShowBanner { get; }
    }
}
