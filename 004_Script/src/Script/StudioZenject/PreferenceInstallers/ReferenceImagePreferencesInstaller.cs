/*
 * Registers the reference image preference object and starts a PreferenceManager for its data,
 * with no migration from older settings.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class ReferenceImagePreferencesInstaller : Installer<IReferenceImagePreferences, ReferenceImagePreferencesInstaller>
    {
        private readonly IReferenceImagePreferences _preferenceObject;
        
        public ReferenceImagePreferencesInstaller(IReferenceImagePreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }
        
        public override void InstallBindings()
        {
            // The ?. skips FromInstance when the helper returns null, leaving an existing binding
            // alone; the interfaces bound are those of ReferenceImagePreferences, not of the
            // passed object's runtime type.
            ZenjectUtility.BindInterfacesToIfNotBound<IReferenceImagePreferences, ReferenceImagePreferences>(Container)
                ?.FromInstance(_preferenceObject).AsSingle();
            
                // Runs whether or not the object was bound above.
                Container.BindInterfacesTo<PreferenceManager<ReferenceImagePreferencesData>>()
                .AsSingle().WithArguments(_preferenceObject).NonLazy();
        }
    }
}
