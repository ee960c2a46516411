/*
 * Registers the home-screen preference object passed to Install and starts a
 * HomeScreenPreferenceManager for it.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class HomeScreenPreferencesInstaller : Installer<IHomeScreenPreferences, HomeScreenPreferencesInstaller>
    {
        private readonly IHomeScreenPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        public HomeScreenPreferencesInstaller(IHomeScreenPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Skips registering the object when IHomeScreenPreferences is already bound, so a
            // repeat install adds no duplicate; binding by runtime type exposes every interface
            // the concrete object implements.
            if(!Container.HasBinding<IHomeScreenPreferences>())
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            
            // NonLazy creates the manager at container startup and hands it the same object passed
            // in.
            Container.BindInterfacesTo<HomeScreenPreferenceManager>()
                .AsSingle().WithArguments(_preferenceObject).NonLazy();
        }
    }
}
