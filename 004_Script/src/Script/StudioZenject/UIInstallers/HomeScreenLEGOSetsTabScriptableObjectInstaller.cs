/*
 * Binds the LEGO sets tab's view component factory, built from a VisualElement, and its controller
 * factory. The controller factory maps to HomeScreenLEGOSetsTabController and is skipped if
 * already bound.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    public class HomeScreenLEGOSetsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        public override void InstallBindings()
        {
            //----------LEGO-Set-Tab-Component--------
            Container.BindFactory<VisualElement, HomeScreenLEGOSetsTabViewComponent, HomeScreenLEGOSetsTabViewComponent.Factory>();
            // The LEGO sets tab controller receives the home screen controller, its view and a
            // Texture2D web cache as Create arguments.
            Container.BindFactory<IHomeScreenController, IHomeScreenLEGOSetsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetsTabController, IHomeScreenLEGOSetsTabController.Factory>().To<HomeScreenLEGOSetsTabController>().IfNotBound();
        }
    }
}
