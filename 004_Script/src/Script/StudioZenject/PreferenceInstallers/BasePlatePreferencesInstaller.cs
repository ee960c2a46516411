/*
 * Registers base plate preferences and starts a preference manager for them, with a
 * comma-separated migrator for the older stored form. The preference object is bound under its
 * runtime type's interfaces only when no base plate binding exists. Four field migrators, for the
 * auto-size flag, the two manual stud sizes and the hidden flag, are wrapped with the old key and
 * reader and passed to the manager.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class BasePlatePreferencesInstaller : Installer<IBasePlatePreferences, BasePlatePreferencesInstaller>
    {
        private readonly IBasePlatePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        private const string k_BasePlateOldKey = "BasePlate";
        
        public BasePlatePreferencesInstaller(IBasePlatePreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // A binding made earlier is kept, so installing twice does not create a duplicate.
            if (!Container.HasBinding<IBasePlatePreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }
            
            // Each entry parses one text value and sets one field by ref. The stud sizes are
            // parsed as ints and the two flags as bools.
            var migrators = new List<IStringValueMigrator<BasePlatePreferencesData>>
            {
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsAutoSized = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeX = value),
                new StringToIntMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, int value) => data.ManualStudSizeZ = value),
                new StringToBoolMigrator<BasePlatePreferencesData>((ref BasePlatePreferencesData data, bool value) => data.IsHidden = value)
            };

            IPreferenceMigrator<BasePlatePreferencesData> migrator = 
                new SeparatedValuePreferenceMigrator<BasePlatePreferencesData>(",",
                                                                               k_BasePlateOldKey,
                                                                               migrators, _preferenceReader);
            
            // The manager is bound non-lazily, so it is built and can run its migration as soon as
            // the container starts.
            Container.BindInterfacesTo<PreferenceManager<BasePlatePreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject, migrator)
                     .NonLazy();
        }
    }
}
