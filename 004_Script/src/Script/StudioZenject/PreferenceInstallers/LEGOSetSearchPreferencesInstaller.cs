/*
 * Registers the set search preference object passed to Install and starts a PreferenceManager for
 * its data type, with no migrator.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class LEGOSetSearchPreferencesInstaller : Installer<ILEGOSetSearchPreferences, LEGOSetSearchPreferencesInstaller>
    {
        private readonly ILEGOSetSearchPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        public LEGOSetSearchPreferencesInstaller(ILEGOSetSearchPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Skips binding when the interface is already supplied, so repeated installs add no
            // second binding; otherwise every interface of the object's runtime type resolves to
            // it.
            if(!Container.HasBinding<ILEGOSetSearchPreferences>())
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            
            // NonLazy makes the manager exist from container startup, working on the same
            // preference object.
            Container.BindInterfacesTo<PreferenceManager<LEGOSetSearchPreferencesData>>()
                .AsSingle().WithArguments(_preferenceObject).NonLazy();
        }
    }
}
