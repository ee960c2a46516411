/*
 * Binds the floating-tooltip preference object unless one is already bound, then creates its
 * preference manager at container startup. Unlike the other preference installers, no migrator is
 * built, so the manager is given only the preference object.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    /// <summary>
    /// FloatingTooltipForGrabbingPartPreferences을 Zenject에 바인딩하는 Installer
    /// </summary>
    public class FloatingTooltipForGrabbingPartPreferencesInstaller : Installer<IFloatingTooltipForGrabbingPartPreferences, FloatingTooltipForGrabbingPartPreferencesInstaller>
    {
        private readonly IFloatingTooltipForGrabbingPartPreferences _preferenceObject;
        private readonly IPreferenceReader _preferenceReader;

        public FloatingTooltipForGrabbingPartPreferencesInstaller(IFloatingTooltipForGrabbingPartPreferences preferenceObject,
                                                                  IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader;
        }
        
        public override void InstallBindings()
        {
            // A binding that already exists is left in place.
            if (!Container.HasBinding<IFloatingTooltipForGrabbingPartPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }
            
            // Only the preference object is passed as an explicit argument; the stored reader is
            // not handed on.
            Container.BindInterfacesTo<PreferenceManager<FloatingTooltipForGrabbingPartPreferencesData>>()
                     .AsSingle()
                     .WithArguments(_preferenceObject)
                     .NonLazy();
        }
    }
}
