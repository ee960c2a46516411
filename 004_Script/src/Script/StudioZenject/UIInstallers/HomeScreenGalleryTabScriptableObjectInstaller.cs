/*
 * Binds the gallery tab's view component factory, built from a VisualElement, and the factory that
 * maps the gallery tab controller interface to HomeScreenGalleryTabController. IfNotBound leaves
 * an existing controller factory binding in place.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    public class HomeScreenGalleryTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public override void InstallBindings()
        {
            Container.BindFactory<VisualElement, HomeScreenGalleryTabViewComponent, HomeScreenGalleryTabViewComponent.Factory>();
            // The controller gets the home screen controller, its view and a Texture2D web cache
            // from the factory's Create arguments rather than from the container.
            Container.BindFactory<IHomeScreenController, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>, IHomeScreenGalleryTabController, IHomeScreenGalleryTabController.Factory>().To<HomeScreenGalleryTabController>().IfNotBound();
        }
    }
}
