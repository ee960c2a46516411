/*
 * Zenject installer that receives a critical-notification preference object as its install
 * argument. It binds that object's interfaces to the instance unless
 * ICriticalNotificationPreferences is already bound. It then binds a non-lazy singleton
 * PreferenceManager for CriticalNotificationPreferencesData, built with the same object.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class CriticalNotificationPreferencesInstaller : Installer<ICriticalNotificationPreferences, CriticalNotificationPreferencesInstaller>
    {
        private readonly ICriticalNotificationPreferences _preferenceObject;

        public CriticalNotificationPreferencesInstaller(ICriticalNotificationPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }

        public override void InstallBindings()
        {
            // The guard avoids a second binding for the interface when one already exists.
            if (!Container.HasBinding<ICriticalNotificationPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }

            // NonLazy creates the manager when the container starts, even if nothing injects it.
            Container
                .BindInterfacesTo<PreferenceManager<CriticalNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
