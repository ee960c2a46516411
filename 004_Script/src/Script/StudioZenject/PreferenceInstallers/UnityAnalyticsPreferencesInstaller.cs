/*
 * Binds the analytics preferences object under all interfaces of its runtime type unless
 * IUnityAnalyticsPreferences is already bound. It then registers a single preference manager for
 * the analytics data.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class UnityAnalyticsPreferencesInstaller : Installer<IUnityAnalyticsPreferences,
        UnityAnalyticsPreferencesInstaller>
    {
        private readonly IUnityAnalyticsPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public UnityAnalyticsPreferencesInstaller(IUnityAnalyticsPreferences preferenceObject,
            IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            if (!Container.HasBinding<IUnityAnalyticsPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // The manager receives the preferences object directly. Because of NonLazy, it is
            // built when the container starts rather than when first requested.
            Container.BindInterfacesTo<PreferenceManager<UnityAnalyticsPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
