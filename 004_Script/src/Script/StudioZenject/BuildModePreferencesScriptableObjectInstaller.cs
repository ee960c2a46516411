/*
 * Passes each serialized preference asset to its matching per-type installer, casting the
 * ScriptableObject field to the interface named in its Expandable attribute. It then injects and
 * runs a nested home screen gallery installer against the same container. Last, it registers two
 * plain preference objects, each paired with a non-lazy PreferenceManager, and only when their
 * interface is not bound yet. An asset that does not implement the expected interface makes its
 * cast throw InvalidCastException during installation, while a null field casts to null and is
 * passed on as-is.
 */
using System;
using Infohazard.Core;
using Script.Preference;
using Script.Preference.Framework;
using Script.StudioZenject.PreferenceInstallers;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "BuildModePreferencesScriptableObjectInstaller", menuName = "Installers/BuildModePreferencesScriptableObjectInstaller")]
    public class BuildModePreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Fields are typed as ScriptableObject so any asset can be assigned; the interface listed
        /// in each Expandable attribute is the type the cast in InstallBindings expects.
        /// </summary>
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(IReferenceImagePreferences) })]
        private ScriptableObject _referenceImagePreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(ISculptureImportPreferences) })]
        private ScriptableObject _sculptureImportPreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(IBasePlatePreferences) })]
        private ScriptableObject _basePlatePreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(IEarlyAccessPreferences) })]
        private ScriptableObject _earlyAccessPreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(ITutorialBannerPreferences) })]
        private ScriptableObject _homeScreenTutorialBannerPreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(IModelExportPreferences) })]
        private ScriptableObject _modelExportPreferences;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(ITutorialState) })]
        private ScriptableObject _tutorialConfiguration;
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(IRecentWidgetPreferences) })]
        private ScriptableObject _recentWidgetPreferences;
        /// <summary>
        /// Held as an installer asset and run by hand from InstallBindings, instead of through a
        /// per-type static installer.
        /// </summary>
        [SerializeField, Expandable(false, "Data/Installers", true, false, new Type[] { })]
        private HomeScreenGalleryPreferencesScriptableObjectInstaller _homeScreenGalleryPreferencesInstaller;
        /// <summary>
        /// FormerlySerializedAs keeps values that existing assets stored under the old field name
        /// when they are loaded.
        /// </summary>
        [SerializeField, Expandable(false, "Data/Preferences", true, false, new[] { typeof(ILEGOSetSearchPreferences) }), FormerlySerializedAs("_legoSetSearchPreferences")]
        private ScriptableObject _setSearchPreferences;

        public override void InstallBindings()
        {
            // Each direct cast throws here if the assigned asset does not implement the interface,
            // which stops the rest of the installation.
            ReferenceImagePreferencesInstaller.Install(Container, (IReferenceImagePreferences) _referenceImagePreferences);
            SculptureImportPreferencesInstaller.Install(Container, (ISculptureImportPreferences) _sculptureImportPreferences);
            BasePlatePreferencesInstaller.Install(Container, (IBasePlatePreferences) _basePlatePreferences);
            EarlyAccessPreferencesInstaller.Install(Container, (IEarlyAccessPreferences) _earlyAccessPreferences);
            HomeScreenTutorialPreferencesInstaller.Install(Container, (ITutorialBannerPreferences) _homeScreenTutorialBannerPreferences);
            ModelExportPreferencesInstaller.Install(Container, (IModelExportPreferences) _modelExportPreferences);
            RecentWidgetPreferencesInstaller.Install(Container, (IRecentWidgetPreferences) _recentWidgetPreferences);
            TutorialConfigurationInstaller.Install(Container, (ITutorialState) _tutorialConfiguration);
            LEGOSetSearchPreferencesInstaller.Install(Container, (ILEGOSetSearchPreferences) _setSearchPreferences);

            // Inject must come before InstallBindings so that the nested installer's injected
            // Container is set; calling InstallBindings first would leave it with no container to
            // bind into.
            Container.Inject(_homeScreenGalleryPreferencesInstaller);
            _homeScreenGalleryPreferencesInstaller.InstallBindings();
            
            // Register dismissed featured item preferences
            if (!Container.HasBinding<IDismissedFeaturedItemPreferences>())
            {
                // The single instance is bound to all its interfaces and also passed to the
                // manager through WithArguments, so consumers of the preferences and the manager
                // share one object. The HasBinding guard skips the whole block when the interface
                // is already registered, which avoids duplicate bindings if this installer runs
                // again on the same container.
                var dismissedFeaturedItemPreferences = new DismissedFeaturedItemPreferences();
                Container.BindInterfacesTo<DismissedFeaturedItemPreferences>()
                    .FromInstance(dismissedFeaturedItemPreferences)
                    .AsSingle();
                // The manager is bound to its interfaces with the preferences object as an extra
                // constructor argument, and NonLazy creates it at container start.
                Container.BindInterfacesTo<PreferenceManager<string[]>>()
                    .AsSingle()
                    .WithArguments(dismissedFeaturedItemPreferences)
                    .NonLazy();
            }
            
            // Same pattern as above for part replacement preferences, this time with a manager
            // over Dictionary<string, string>.
            if (!Container.HasBinding<ILEGOSetPartReplacementPreferences>())
            {
                var partReplacementPreferences = new LEGOSetPartReplacementPreferences();
                Container.BindInterfacesTo<LEGOSetPartReplacementPreferences>()
                    .FromInstance(partReplacementPreferences)
                    .AsSingle();
                Container.BindInterfacesTo<PreferenceManager<System.Collections.Generic.Dictionary<string, string>>>()
                    .AsSingle()
                    .WithArguments(partReplacementPreferences)
                    .NonLazy();
            }
        }
    }
}
