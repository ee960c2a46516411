/*
 * Registers the supplied dialog preferences instance as itself and its interfaces when not already
 * bound, then adds a non-lazy preference manager for their data.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class YesNoDialogDontShowAgainPreferencesInstaller : Installer<YesNoDialogDontShowAgainPreferences,
        YesNoDialogDontShowAgainPreferencesInstaller>
    {
        private YesNoDialogDontShowAgainPreferences _preferences;

        public YesNoDialogDontShowAgainPreferencesInstaller(YesNoDialogDontShowAgainPreferences preferences)
        {
            _preferences = preferences;
        }

        public override void InstallBindings()
        {
            // The ?. operator skips FromInstance and AsSingle whenever the helper returns null,
            // which leaves an existing binding untouched.
            ZenjectUtility.BindInterfacesAndSelfToIfNotBound<YesNoDialogDontShowAgainPreferences,
                    YesNoDialogDontShowAgainPreferences>(Container)
                ?.FromInstance(_preferences)
                .AsSingle();
            // There is no WithArguments here, so all of the manager's constructor arguments are
            // resolved from the container.
            Container.BindInterfacesTo<PreferenceManager<YesNoDialogDontShowAgainPreferencesData>>()
                ?.AsSingle()
                .NonLazy();
        }
    }
}
