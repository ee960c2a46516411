/*
 * Binds the home tab's item and controller factories: recent files, featured items, LEGO sets and
 * the tab itself. Recent and featured item views are built by the generic ViewComponentFactory.
 * Each gets its own VisualTreeAsset template through a WhenInjectedInto condition on that
 * factory's closed type, so the two templates never collide. The controller factories use
 * IfNotBound, so existing bindings in this or an enclosing installer take precedence. The view
 * component factories do not use it.
 */
using Infohazard.Core;
using Script.Services;
using Script.Services.FeaturedItems;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenHomeTabScriptableObjectInstaller", menuName = "Installers/HomeScreenHomeTabScriptableObjectInstaller")]
    public class HomeScreenHomeTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// The template for one recent file entry. It is given only to the ViewComponentFactory
        /// that builds RecentFileItemViewComponent.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _recentItemComponent;
        [SerializeField, Expandable] private VisualTreeAsset _featuredItemComponent;

        public override void InstallBindings()
        {
            //----------Recent-File-Items--
            Container
                .Bind<VisualTreeAsset>()
                .FromInstance(_recentItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();

            // FromFactory sends RecentFileItemViewComponent.Factory.Create to
            // ViewComponentFactory. That factory receives the recent item template through the
            // conditional binding above.
            Container
                .BindFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent, RecentFileItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>>();

            //----------Featured-File-Items--
            Container
                .Bind<VisualTreeAsset>()
                .FromInstance(_featuredItemComponent)
                .WhenInjectedInto<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();

            // This works the same way as the recent items: the featured template reaches only this
            // ViewComponentFactory closed type.
            Container
                .BindFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent, FeaturedItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<IFeaturedItemViewComponent.InitializationData, FeaturedItemViewComponent>>();
            //----------Home-Tab-Component--------
            Container.BindFactory<VisualElement, HomeScreenHomeTabViewComponent, HomeScreenHomeTabViewComponent.Factory>();
            // The LEGO set item controller takes its set data and image cache as Create arguments.
            // IfNotBound lets another installer register the same factory without a duplicate
            // binding.
            Container
                .BindFactory<LEGOSetInfo, IWebCache<Texture2D>, ILEGOSetItemController, ILEGOSetItemController.Factory>()
                .To<LEGOSetItemController>()
                .IfNotBound();

            // The recent item controller receives an IFileOpener as a Create argument, so whoever
            // creates the controller decides how files are opened.
            Container.BindFactory<IRecentFileItemViewComponent, IRecentFileItemController.InitializationData, IFileOpener, IRecentFileItemController, IRecentFileItemController.Factory>().To<RecentFileItemController>().IfNotBound();
            Container.BindFactory<FeaturedItem, IWebCache<Texture2D>, IFeaturedItemController, IFeaturedItemController.Factory>().To<FeaturedItemController>().IfNotBound();

            // The tab controller factory takes the home screen controller, the tab view and the
            // web cache as Create arguments.
            Container.BindFactory<IHomeScreenController, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabController, IHomeScreenHomeTabController.Factory>().To<HomeScreenHomeTabController>().IfNotBound();
        }
    }
}
