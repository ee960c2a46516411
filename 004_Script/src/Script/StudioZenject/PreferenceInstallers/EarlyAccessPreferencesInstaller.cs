/*
 * Registers early-access preferences and starts their preference manager with a migrator for the
 * older comma-separated setting. The migrator list starts with a shared ignore entry, and the
 * second entry stores the inverse of the parsed bool. The preference object is bound only when no
 * early-access binding is present.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class EarlyAccessPreferencesInstaller : Installer<IEarlyAccessPreferences, EarlyAccessPreferencesInstaller>
    {
        private readonly IEarlyAccessPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        /// <summary>
        /// Old key handed to the migrator along with the reader.
        /// </summary>
        private readonly string k_EarlyAccessPreferencesOldKey = "EarlyAccessConfig";
        
        public EarlyAccessPreferencesInstaller(IEarlyAccessPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            if (!Container.HasBinding<IEarlyAccessPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }
            
            // The first entry is the shared ignore migrator, which sets no field. The second flips
            // the parsed flag: a stored true sets ShowFeedbackBanner to false, and a stored false
            // sets it to true.
            var migrators = new List<IStringValueMigrator<EarlyAccessPreferencesData>>
            {
                IgnoreMigrator<EarlyAccessPreferencesData>.Instance,
                new StringToBoolMigrator<EarlyAccessPreferencesData>((ref EarlyAccessPreferencesData data, bool value) => data.ShowFeedbackBanner = !value),
            };
            
            IPreferenceMigrator<EarlyAccessPreferencesData> migrator = 
                new SeparatedValuePreferenceMigrator<EarlyAccessPreferencesData>(",",
                                                                                 k_EarlyAccessPreferencesOldKey,
                                                                                 migrators, _preferenceReader);
            
            // The manager is one shared instance, built at startup with the preference object and
            // migrator.
            Container.BindInterfacesTo<PreferenceManager<EarlyAccessPreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject, migrator)
                     .NonLazy();
        }
    }
}
