/*
 * Binds the sculpture import preferences object and a preference manager for its data type, and
 * wires in a migrator for settings stored under an older key. The migrator gets a comma separator,
 * the old key, the preference reader and a list of converters. Each converter turns a string into
 * an int or a bool and writes it to one field of the data. The manager receives both the
 * preferences object and this migrator and is created non-lazily.
 */
using System.Collections.Generic;
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class SculptureImportPreferencesInstaller : Installer<ISculptureImportPreferences,
        SculptureImportPreferencesInstaller>
    {
        /// <summary>
        /// Supplied by the caller of Install; it is both bound in the container and passed to the
        /// preference manager.
        /// </summary>
        private readonly ISculptureImportPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        /// <summary>
        /// Key under which the older settings are read; it goes only to the migrator.
        /// </summary>
        private const string k_Import3DModelConfigOldKey = "Import3DModelConfig";

        public SculptureImportPreferencesInstaller(ISculptureImportPreferences preferenceObject,
            IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // Binding only when nothing provides ISculptureImportPreferences yet lets an earlier
            // binding in this container win and avoids a second binding for the same contract.
            if (!Container.HasBinding<ISculptureImportPreferences>())
            {
                // Binding to the runtime type rather than the interface exposes every interface
                // that concrete type implements, all resolving to this one instance.
                Container.BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // Converters for the int fields (ResultSize, the thicknesses, UpDirection) and the
            // bool fields (fill colours, merging, brick sizes, steps, sub-model). Each lambda
            // takes the data by ref, so its assignment lands in the caller's data. The list is
            // passed to the migrator in this order.
            var list = new List<IStringValueMigrator<SculptureImportPreferencesData>>
            {
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    int value) =>
                {
                    data.ResultSize = value;
                }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    int value) =>
                {
                    data.SkinThickness = value;
                }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    int value) =>
                {
                    data.BaseThickness = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.FillColorsForLayers = value;
                }),
                new StringToIntMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    int value) =>
                {
                    data.UpDirection = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.MergeBricks = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    // Use1x2 through Use2x8 are ten consecutive bool entries, one per brick size
                    // flag.
                    data.Use1x2 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use1x3 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use1x4 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use1x6 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use1x8 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use2x2 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use2x3 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use2x4 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use2x6 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.Use2x8 = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.GenerateSteps = value;
                }),
                new StringToBoolMigrator<SculptureImportPreferencesData>((ref SculptureImportPreferencesData data,
                    bool value) =>
                {
                    data.GenerateSubModel = value;
                })
            };
            // Built from the comma separator, the old key, the converter list and the reader, and
            // typed as the interface that the manager receives.
            IPreferenceMigrator<SculptureImportPreferencesData> migrator =
                new SeparatedValuePreferenceMigrator<SculptureImportPreferencesData>(",",
                    k_Import3DModelConfigOldKey, list, _preferenceReader);
            // WithArguments gives the preferences object and the migrator to the manager's
            // constructor. NonLazy has the container create the manager when it initialises, so it
            // is built even if nothing injects it.
            Container.BindInterfacesTo<PreferenceManager<SculptureImportPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject, migrator)
                .NonLazy();
        }
    }
}
