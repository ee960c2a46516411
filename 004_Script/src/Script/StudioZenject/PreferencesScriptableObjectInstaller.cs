/*
 * Registers the preference system in this order: a shared PlayerPrefs-backed reader and writer, a
 * JSON serializer, six preference groups through their own sub-installers, a config object and
 * finally Preferences. Most preference assets are stored as plain ScriptableObject fields and cast
 * to their interface when passed on, so an asset that lacks the interface throws
 * InvalidCastException during install. IfNotBound checks only see bindings made earlier, so the
 * order here decides which binding is kept.
 */
using Infohazard.Core;
using Script.Preference;
using Script.Preference.Framework;
using Script.StudioZenject.PreferenceInstallers;
using Zenject;
using UnityEngine;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "PreferencesScriptableObjectInstaller", menuName = "Installers/PreferencesScriptableObjectInstaller")]
    public class PreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        private YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;
        
        [SerializeField, Expandable(false, "Data/Preferences", true, false, typeof(IUnityAnalyticsPreferences))]
        private ScriptableObject _unityAnalyticsPreferences;
        
        [SerializeField, Expandable(false, "Data/Preferences", true, false, typeof(IFloatingTooltipForGrabbingPartPreferences))]
        private ScriptableObject _floatingTooltipForGrabbingPartPreferences;
        
        [SerializeField, Expandable(false, "Data/Preferences", true, false, typeof(IHomeScreenPreferences))]
        private ScriptableObject _homeScreenPreferences;

        [SerializeField, Expandable(false, "Data/Preferences", true, false, typeof(IAppearancePreferences))]
        private ScriptableObject _appearancePreferences;

        [SerializeField, Expandable(false, "Data/Preferences", true, false, typeof(ICriticalNotificationPreferences))]
        private ScriptableObject _criticalNotificationPreferences;

        public override void InstallBindings()
        {
            //Setup bindings to allow creation of Preference Reader/Writer
            bool hasPreferenceReader = Container.HasBinding<IPreferenceReader>(); 
            bool hasPreferenceWriter = Container.HasBinding<IPreferenceWriter>(); 
            
            // One PlayerPrefsPreferenceReaderWriter serves both interfaces. If just one was bound
            // beforehand, the new instance fills only the other.
            if (!hasPreferenceReader || !hasPreferenceWriter)
            {
                PlayerPrefsPreferenceReaderWriter built = Container.Instantiate<PlayerPrefsPreferenceReaderWriter>();
            
                Container.Bind<IPreferenceReader>().FromInstance(built).AsSingle().IfNotBound();
                Container.Bind<IPreferenceWriter>().FromInstance(built).AsSingle().IfNotBound();
            }
            
            // An existing serializer binding is kept; otherwise the serializer is created eagerly.
            Container.BindInterfacesToIfNotBound<IPreferenceSerializer, JsonPreferenceSerializer>()?.AsSingle().NonLazy();

            YesNoDialogDontShowAgainPreferencesInstaller.Install(Container, _yesNoDialogDontShowAgainPreferences);
            
            // The cast happens here, at install time; a null field passes null on to the
            // sub-installer.
            UnityAnalyticsPreferencesInstaller.Install(Container, (IUnityAnalyticsPreferences)_unityAnalyticsPreferences);
            
            FloatingTooltipForGrabbingPartPreferencesInstaller.Install(Container, (IFloatingTooltipForGrabbingPartPreferences)_floatingTooltipForGrabbingPartPreferences);

            HomeScreenPreferencesInstaller.Install(Container, (IHomeScreenPreferences)_homeScreenPreferences);

            Container.Bind<PriviNexConfig>().AsSingle().NonLazy();

            AppearancePreferencesInstaller.Install(Container, (IAppearancePreferences)_appearancePreferences);
            CriticalNotificationPreferencesInstaller.Install(Container, (ICriticalNotificationPreferences)_criticalNotificationPreferences);
            
            //We should bind the derived class Preferences, not IPreferences for older code
            //   to work correctly. Everthing injecting IPreferences should now be
            //   injecting Preferences.
            Container.BindInterfacesAndSelfTo<Preferences>().AsSingle().NonLazy().IfNotBound();
        }
    }
}
