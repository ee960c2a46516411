/*
 * A PreferenceManager for home screen data that clears the first-launch flag when it is disposed,
 * before the base class disposes.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public class HomeScreenPreferenceManager : PreferenceManager<HomeScreenPreferencesData>
    {
        public HomeScreenPreferenceManager(IPreferenceReader preferenceReader,
                                           IPreferenceWriter preferenceWriter,
                                           IPreferenceSerializer preferenceSerializer,
                                           IPreferences<HomeScreenPreferencesData> preferences,
                                           Framework.Migration.IPreferenceMigrator<HomeScreenPreferencesData>? migrator = null)
            : base(preferenceReader, preferenceWriter, preferenceSerializer, preferences, migrator)
        {
        }

        public override void Dispose()
        {
            // Data returns a struct copy, so the flag is changed on the copy and the copy is
            // written back.
            var data = Preferences.Data;
            data.IsFirstLaunch = false;
            Preferences.Data = data;
            
            // Runs last, so the cleared flag is already in Preferences when the base class handles
            // its own disposal.
            base.Dispose();
        }
    }
}
