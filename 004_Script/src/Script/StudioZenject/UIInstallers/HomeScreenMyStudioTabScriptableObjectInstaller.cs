/*
 * Registers what the home screen's My Studio and My Likes tabs need: the item layout asset,
 * factories for item views and for the shared tab view component, and controller factories for the
 * shared tab, the likes tab, the studio tab and each studio item. The home screen popup installer
 * injects this object with its own container and then calls InstallBindings, so every binding here
 * lands in that shared container.
 */
using Infohazard.Core;
using Script.Services;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using UserModel = Studio.NorveVik.Models.Gallery.UserModel;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenMyStudioTabScriptableObjectInstaller", menuName = "Installers/HomeScreenMyStudioTabScriptableObjectInstaller")]
    public class HomeScreenMyStudioTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Item layout given only to the generic view-component factory that builds My Studio
        /// items; other consumers of VisualTreeAsset in the container never receive it.
        /// </summary>
        [SerializeField]
        [Expandable]
        private VisualTreeAsset _myStudioItemComponent;

        public override void InstallBindings()
        {
            Container.Bind<VisualTreeAsset>().FromInstance(_myStudioItemComponent).WhenInjectedInto<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>>();
            Container.BindFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent, MyStudioItemViewComponent.Factory>().FromFactory<ViewComponentFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>>();
            
            Container.BindFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent, HomeScreenMyStudioAndMyLikesTabViewComponent.Factory>();
            // IfNotBound skips a controller factory whose contract is already registered, so an
            // earlier binding wins. The leading type arguments are the runtime values passed to
            // Create, in that order, before the controller contract and its factory type.
            Container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabController, IHomeScreenMyStudioAndMyLikesTabController.Factory>().To<HomeScreenMyStudioAndMyLikesTabController>().IfNotBound();
            Container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabController, IHomeScreenMyLikesTabController.Factory>().To<HomeScreenMyLikesTabController>().IfNotBound();
            Container.BindFactory<UserModel, IWebCache<Texture2D>, IMyStudioItemController, IMyStudioItemController.Factory>().To<MyStudioItemController>().IfNotBound();
            Container.BindFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabController, IHomeScreenMyStudioTabController.Factory>().To<HomeScreenMyStudioTabController>().IfNotBound();
        }
    }
}
