/*
 * Registers the model export preference object passed to Install and starts a PreferenceManager
 * for its data type, without any migration step.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class ModelExportPreferencesInstaller : Installer<IModelExportPreferences, ModelExportPreferencesInstaller>
    {
        private readonly IModelExportPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;
        
        public ModelExportPreferencesInstaller(IModelExportPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // Leaves an existing IModelExportPreferences binding in place; otherwise binds all
            // interfaces of the object's concrete runtime type to this one instance.
            if(!Container.HasBinding<IModelExportPreferences>())
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            
            // The manager is built eagerly at startup through NonLazy and is given the same
            // object.
            Container.BindInterfacesTo<PreferenceManager<ModelExportPreferencesData>>()
                .AsSingle().WithArguments(_preferenceObject).NonLazy();
        }
    }
}
