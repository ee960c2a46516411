/*
 * Early access preferences holding one flag, ShowFeedbackBanner.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IEarlyAccessPreferences : IPreferences<EarlyAccessPreferencesData>
    {
        IPreference<bool> ShowFeedbackBanner { get; }
    }
}
