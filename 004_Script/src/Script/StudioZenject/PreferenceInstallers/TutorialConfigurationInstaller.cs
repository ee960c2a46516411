/*
 * Binds the tutorial state unless something already provides ITutorialState. It then binds a
 * non-lazy preference manager for the tutorial configuration data and passes it that state as an
 * argument.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class TutorialConfigurationInstaller : Installer<ITutorialState, TutorialConfigurationInstaller>
    {
        private readonly ITutorialState _tutorialState;
        private readonly IPreferenceReader _preferenceReader;

        public TutorialConfigurationInstaller(ITutorialState tutorialState, IPreferenceReader preferenceReader)
        {
            _tutorialState = tutorialState;
            _preferenceReader = preferenceReader;
        }

        public override void InstallBindings()
        {
            // An existing binding takes precedence; in that case the passed-in state is only
            // handed to the manager.
            if (!Container.HasBinding<ITutorialState>())
            {
                Container.BindInterfacesTo(_tutorialState.GetType())
                    .FromInstance(_tutorialState)
                    .AsSingle();
            }

            Container.BindInterfacesTo<PreferenceManager<TutorialConfigurationData>>()
                .AsSingle()
                .WithArguments(_tutorialState)
                .NonLazy();
        }
    }
}
