/*
 * Assembles every binding for the home screen popup. It first adds view-component factories for
 * gallery items and image slides, plus the model details tab and its controller. It then runs each
 * tab installer assigned in the inspector, then binds the home screen view and controller
 * factories, and finally a tracking service. The nested installers are ScriptableObjects held in
 * fields, so each is injected with this container before its InstallBindings runs, and all of them
 * register into the same container.
 */
using Infohazard.Core;
using Script.ActivityTracking.Services;
using Script.Services;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.StudioZenject.UIInstallers
{
    public class HomeScreenPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Root layout for the home screen, passed to the view factory near the end of
        /// InstallBindings.
        /// </summary>
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _homeScreenUI;
        
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _galleryItemComponent;
        
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _imageSlideComponent;
        
        [SerializeField]
        [Expandable]
        private TutorialBannerControllerScriptableObjectInstaller _tutorialBannerControllerScriptableObjectInstaller;
        
        [SerializeField]
        [Expandable]
        private HomeScreenHomeTabScriptableObjectInstaller _homeTabScriptableObjectInstaller;
        
        [SerializeField]
        [Expandable]
        private HomeScreenLEGOSetDetailsTabScriptableObjectInstaller legoSetDetailsTabScriptableObjectInstaller;
        
        [SerializeField]
        [Expandable]
        private HomeScreenMyStudioTabScriptableObjectInstaller _myStudioTabScriptableObjectInstaller;

        [SerializeField]
        [Expandable]
        private HomeScreenGalleryTabScriptableObjectInstaller _galleryTabScriptableObjectInstaller;

        [SerializeField]
        [Expandable]
        private HomeScreenLEGOSetsTabScriptableObjectInstaller _setsTabScriptableObjectInstaller;

        public override void InstallBindings()
        {
            // WhenInjectedInto ties each layout asset to one generic factory type, so several
            // VisualTreeAsset bindings can sit in the container without clashing.
            Container.Bind<VisualTreeAsset>().FromInstance(_galleryItemComponent).WhenInjectedInto<ViewComponentFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>>();
            Container.BindFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent, GalleryItemViewComponent.Factory>().FromFactory<ViewComponentFactory<IGalleryItemViewComponent.InitializationData, GalleryItemViewComponent>>();
            
            Container.Bind<VisualTreeAsset>().FromInstance(_imageSlideComponent).WhenInjectedInto<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            Container.BindFactory<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent.Factory>().FromFactory<ViewComponentFactory<ImageSlideData, ImageSlideViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenModelDetailsTabViewComponent, HomeScreenModelDetailsTabViewComponent.Factory>();
            // Gallery item controllers get a user model, a like status updater and the texture
            // cache as runtime arguments, in that order.
            Container.BindFactory<UserModel, IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemController, IGalleryItemController.Factory>().To<GalleryItemController>().IfNotBound();
            Container.BindFactory<IHomeScreenController, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabController, IHomeScreenModelDetailsTabController.Factory>().To<HomeScreenModelDetailsTabController>().IfNotBound();
            
            // Inject fills the nested installer's container reference; calling InstallBindings
            // without it would leave that installer nothing to bind into. The order of the pairs
            // matters where contracts overlap, because IfNotBound bindings keep whichever
            // registration came first.
            Container.Inject(_tutorialBannerControllerScriptableObjectInstaller);
            _tutorialBannerControllerScriptableObjectInstaller.InstallBindings();
            Container.Inject(_homeTabScriptableObjectInstaller);
            _homeTabScriptableObjectInstaller.InstallBindings();
            Container.Inject(legoSetDetailsTabScriptableObjectInstaller);
            legoSetDetailsTabScriptableObjectInstaller.InstallBindings();
            Container.Inject(_myStudioTabScriptableObjectInstaller);
            _myStudioTabScriptableObjectInstaller.InstallBindings();
            Container.Inject(_galleryTabScriptableObjectInstaller);
            _galleryTabScriptableObjectInstaller.InstallBindings();
            Container.Inject(_setsTabScriptableObjectInstaller);
            _setsTabScriptableObjectInstaller.InstallBindings();

            // The view and controller for the home screen are bound after all tab installers,
            // through IfNotBound helpers, so any existing bindings for these contracts stay as
            // they are.
            ZenjectUtility.BindViewFactoryIfNotBound<IHomeScreenView, HomeScreenView, IHomeScreenView.Factory>(Container, _homeScreenUI);
            ZenjectUtility.BindControllerFactoryIfNotBound<IHomeScreenView, IHomeScreenController, HomeScreenController, IHomeScreenView.Factory, IHomeScreenController.Factory>(Container);
            
            // Binds every interface the tracking service implements to one shared instance;
            // NonLazy builds it when the container starts rather than on first request.
            Container.BindInterfacesTo<HomeScreenTrackingService>().AsSingle().NonLazy();
        }
    }
}
