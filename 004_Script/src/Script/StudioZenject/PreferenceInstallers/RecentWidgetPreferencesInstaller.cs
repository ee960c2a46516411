/*
 * Registers the recent widget preference object and starts a preference manager that can carry
 * over hidden state, size and position from an older comma-separated setting. Five converters, one
 * per data field, are bundled into a SeparatedValuePreferenceMigrator. The manager receives that
 * migrator along with the preference object.
 */
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class RecentWidgetPreferencesInstaller : Installer<IRecentWidgetPreferences, RecentWidgetPreferencesInstaller>
    {
        private readonly IRecentWidgetPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        /// <summary>
        /// Key of the older setting that the migrator reads through the preference reader.
        /// </summary>
        private const string k_OldPreferenceKey = "RecentWidgetConfig";
        
        public RecentWidgetPreferencesInstaller(IRecentWidgetPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // Skips registering the object when IRecentWidgetPreferences is already bound.
            if(!Container.HasBinding<IRecentWidgetPreferences>())
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            
            // The order is significant: IsHidden, Width, Height, PosX, PosY, one converter per
            // value, with the first converting to bool and the other four to int. A new field's
            // converter belongs at the end, so that existing entries keep their positions.
            var migrators = new System.Collections.Generic.List<IStringValueMigrator<RecentWidgetPreferencesData>>
            {
                new StringToBoolMigrator<RecentWidgetPreferencesData>(
                    (ref RecentWidgetPreferencesData data, bool value) => data.IsHidden = value),
                new StringToIntMigrator<RecentWidgetPreferencesData>(
                    (ref RecentWidgetPreferencesData data, int value) => data.Width = value),
                new StringToIntMigrator<RecentWidgetPreferencesData>(
                    (ref RecentWidgetPreferencesData data, int value) => data.Height = value),
                new StringToIntMigrator<RecentWidgetPreferencesData>(
                    (ref RecentWidgetPreferencesData data, int value) => data.PosX = value),
                new StringToIntMigrator<RecentWidgetPreferencesData>(
                    (ref RecentWidgetPreferencesData data, int value) => data.PosY = value),
            };
            
            // A comma is given as the separator between the stored values.
            var preferenceMigrator = new SeparatedValuePreferenceMigrator<RecentWidgetPreferencesData>(",", k_OldPreferenceKey, migrators, _preferenceReader);
            
            // NonLazy builds the manager at startup with both the preference object and the
            // migrator.
            Container.BindInterfacesTo<PreferenceManager<RecentWidgetPreferencesData>>()
                .AsSingle().WithArguments(_preferenceObject, preferenceMigrator).NonLazy();
        }
    }
}
