/*
 * Zenject installer that receives a feedback-notification preference object as its install
 * argument. It binds that object's interfaces to the instance unless
 * IFeedbackNotificationPreferences is already bound. It then binds a non-lazy singleton
 * PreferenceManager for FeedbackNotificationPreferencesData, built with the same object.
 */
using Script.Preference;
using Script.Preference.Framework;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class FeedbackNotificationPreferencesInstaller : Installer<IFeedbackNotificationPreferences, FeedbackNotificationPreferencesInstaller>
    {
        private readonly IFeedbackNotificationPreferences _preferenceObject;

        public FeedbackNotificationPreferencesInstaller(IFeedbackNotificationPreferences preferenceObject)
        {
            _preferenceObject = preferenceObject;
        }

        public override void InstallBindings()
        {
            // The guard avoids a second binding for the interface when one already exists.
            if (!Container.HasBinding<IFeedbackNotificationPreferences>())
            {
                Container.BindInterfacesTo(_preferenceObject.GetType()).FromInstance(_preferenceObject).AsSingle();
            }

            // NonLazy creates the manager when the container starts, even if nothing injects it.
            Container
                .BindInterfacesTo<PreferenceManager<FeedbackNotificationPreferencesData>>()
                .AsSingle()
                .WithArguments(_preferenceObject)
                .NonLazy();
        }
    }
}
