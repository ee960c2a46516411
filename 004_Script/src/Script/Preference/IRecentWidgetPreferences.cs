/*
 * Recent widget preferences: integer width, height and X/Y position, plus a hidden flag.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IRecentWidgetPreferences : IPreferences<RecentWidgetPreferencesData>
    {
        IPreference<int> Width { get; }
        IPreference<int> Height { get; }
        IPreference<int> PosX { get; }
        IPreference<int> PosY { get; }
        IPreference<bool> IsHidden { get; }
    }
}
