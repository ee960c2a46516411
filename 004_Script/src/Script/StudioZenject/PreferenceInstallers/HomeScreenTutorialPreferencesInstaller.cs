/*
 * Registers the tutorial banner preference object and starts a preference manager that can also
 * migrate a value from an older comma-separated stored setting. The migrator list, the separator
 * and the old key are combined into one SeparatedValuePreferenceMigrator. The manager receives
 * that migrator alongside the preference object.
 */
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class HomeScreenTutorialPreferencesInstaller : Installer<
        ITutorialBannerPreferences,
        HomeScreenTutorialPreferencesInstaller>
    {
        private readonly ITutorialBannerPreferences _bannerPreferenceObject;
        
        /// <summary>
        /// Key of the older stored setting, passed unchanged to the migrator.
        /// </summary>
        private string k_PrefKeyOldConfig = "BelleMexConfig";
        
        private readonly IPreferenceReader _preferenceReader;
        
        public HomeScreenTutorialPreferencesInstaller(ITutorialBannerPreferences bannerPreferenceObject, IPreferenceReader preferenceReader)
        {
            _bannerPreferenceObject = bannerPreferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // Only registers the passed object when ITutorialBannerPreferences is not yet bound.
            if(!Container.HasBinding<ITutorialBannerPreferences>())
                Container.BindInterfacesTo(_bannerPreferenceObject.GetType()).FromInstance(_bannerPreferenceObject).AsSingle();
            
            // Order matters here: eight IgnoreMigrator entries come before the only converter that
            // writes data, so the ShowBanner converter is the ninth entry, and adding or removing
            // an ignore entry shifts its position. The ref parameter makes the lambda's assignment
            // land on the caller's data rather than on a copy.
            var migrators = new System.Collections.Generic.List<IStringValueMigrator<TutorialBannerPreferencesData>>
            {
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                IgnoreMigrator<TutorialBannerPreferencesData>.Instance,
                new StringToBoolMigrator<TutorialBannerPreferencesData>(
                    (ref TutorialBannerPreferencesData data, bool value) => data.ShowBanner = value)
            };

            // A comma is given as the separator between values in the old setting.
            var preferenceMigrator = new SeparatedValuePreferenceMigrator<TutorialBannerPreferencesData>(",", k_PrefKeyOldConfig, migrators, _preferenceReader);
            // The manager receives both the preference object and the migrator; NonLazy creates it
            // at container startup.
            Container.BindInterfacesTo<PreferenceManager<TutorialBannerPreferencesData>>()
                .AsSingle().WithArguments(_bannerPreferenceObject, preferenceMigrator).NonLazy();
        }
    }
}
