/*
 * Stores one flag, HasDismissedTooltip, in FloatingTooltipForGrabbingPartPreferencesData
 * preferences.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IFloatingTooltipForGrabbingPartPreferences : IPreferences<FloatingTooltipForGrabbingPartPreferencesData>
    {
        IPreference<bool> HasDismissedTooltip { get; }

    }
}
