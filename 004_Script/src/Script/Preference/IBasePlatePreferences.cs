/*
 * Base plate preferences: hidden and auto-sized flags, plus manual stud sizes along X and Z.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IBasePlatePreferences : IPreferences<BasePlatePreferencesData>
    {
        IPreference<bool> IsHidden { get; }
        IPreference<bool> IsAutoSized { get; }
        
        IPreference<int> ManualStudSizeX { get; }
        IPreference<int> ManualStudSizeZ { get; }
    }
}
