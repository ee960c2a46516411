/*
 * ScriptableObject installer that supplies the tutorial banner controller's setup data and its
 * factory. The video clip chosen in the inspector is wrapped in initialization data.
 */
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.Video;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "TutorialBannerControllerScriptableObjectInstaller", menuName = "Installers/TutorialBannerControllerScriptableObjectInstaller")]
    public class TutorialBannerControllerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        [Tooltip("Video displayed on banner")]
        private VideoClip _videoClip;

        public override void InstallBindings()
        {
            var initializationData = new ITutorialBannerController.InitializationData()
            {
                VideoClip = _videoClip,
            };

            // The data can be injected only into TutorialBannerController, so other types cannot
            // resolve it.
            Container.Bind<ITutorialBannerController.InitializationData>().FromInstance(initializationData).WhenInjectedInto<TutorialBannerController>();
            // The factory takes a banner view component and creates a controller; it is skipped if
            // a factory is already bound.
            Container.BindFactory<ITutorialBannerViewComponent, ITutorialBannerController, ITutorialBannerController.Factory>().To<TutorialBannerController>().IfNotBound();
        }
    }
}
