/*
 * Registers appearance preferences with the Zenject container and starts a preference manager that
 * can carry forward values kept in an older single-string form. The preference object is bound to
 * every interface its runtime type implements, unless an appearance binding already exists. A
 * comma-separated migrator is then built from the old key, the reader and seven typed field
 * migrators. The manager receives the preference object and that migrator.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class AppearancePreferencesInstaller : Installer<IAppearancePreferences, AppearancePreferencesInstaller>
    {
        private readonly IAppearancePreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        /// <summary>
        /// Key of the older combined setting; it reaches the manager only through the migrator
        /// built below.
        /// </summary>
        private const string k_AppearanceOldKey = "Appearance";

        public AppearancePreferencesInstaller(IAppearancePreferences preferenceObject, 
                                              IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // An existing binding wins, so this installer never adds a second appearance
            // preference object to the container.
            if (!Container.HasBinding<IAppearancePreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }
            
            // Each entry parses one text value as a Color, bool or int and writes it into one
            // field of the data by ref. The list is passed on as is, so its order is the order the
            // migrator sees.
            var migrators = new List<IStringValueMigrator<AppearancePreferencesData>>
            {
                new StringToColorMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, Color value) => data.BackGroundColor = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.OutlineEdge = value),
                new StringToIntMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, int value) => data.RenderingQuality = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.DuplexGround = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseMaxFrameRate60 = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.ShowOriginIndicator = value),
                new StringToBoolMigrator<AppearancePreferencesData>((ref AppearancePreferencesData data, bool value) => data.UseLargeGizmo = value),
            };

            IPreferenceMigrator<AppearancePreferencesData> migrator = 
                new SeparatedValuePreferenceMigrator<AppearancePreferencesData>(",",
                                                                                k_AppearanceOldKey,
                                                                                migrators, _preferenceReader);
            
            // The manager is one shared instance under all its interfaces. It is created at
            // container startup, not on first request, and gets the preference object and migrator
            // as explicit arguments.
            Container.BindInterfacesTo<PreferenceManager<AppearancePreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject, migrator)
                     .NonLazy();
        }
    }
}
