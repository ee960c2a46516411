/*
 * Reference image preferences: a size unit from ReferenceImageSizeUnit and a flag for showing the
 * lock explanation.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface IReferenceImagePreferences : IPreferences<ReferenceImagePreferencesData>
    {
        IPreference<ReferenceImageSizeUnit> SizeUnit { get; }
        IPreference<bool> ShowLockExplanation { get; }
    }

    /// <summary>
    /// Five size units numbered 0 to 4, Studs through LDrawUnits.
    /// </summary>
    public enum ReferenceImageSizeUnit
    {
        Studs,
        Inches,
        Millimeters,
        Centimeters,
        LDrawUnits
    }
}
