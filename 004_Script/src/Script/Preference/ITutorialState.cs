/*
 * Tutorial state stored as TutorialConfigurationData preferences, with one flag,
 * CompletedSnailTutorial.
 */
using Script.Preference.Framework;
using Script.Tutorial;

namespace Script.Preference
{
    public interface ITutorialState : IPreferences<TutorialConfigurationData>
    {
        IPreference<bool> CompletedSnailTutorial { get; }
    }
}
