/*
 * Binds the factories for the LEGO set details tab. Set items and part list items are built by
 * ViewComponentFactory from their own VisualTreeAsset templates, each bound with a
 * WhenInjectedInto condition on the matching closed factory type. The tab view is built from a
 * VisualElement, and the tab controller factory is bound only if it is not already bound.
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

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenLEGOSetDetailsTabScriptableObjectInstaller", menuName = "Installers/HomeScreenLEGOSetDetailsTabScriptableObjectInstaller")]
    public class HomeScreenLEGOSetDetailsTabScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// The template for one LEGO set entry. It is used only by the ViewComponentFactory for
        /// LEGOSetItemViewComponent.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetItemComponent;
        /// <summary>
        /// The template for one row of a set's part list. It is used only by the
        /// ViewComponentFactory for LEGOSetPartListItemViewComponent.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _LEGOSetPartListItemComponent;

        public override void InstallBindings()
        {
            //----------LEGO-Set-Items--
            Container
                .Bind<VisualTreeAsset>()
                .FromInstance(_LEGOSetItemComponent)
                .WhenInjectedInto<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();

            // Create on LEGOSetItemViewComponent.Factory is handled by ViewComponentFactory, which
            // gets the set item template bound just above.
            Container
                .BindFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent, LEGOSetItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>>();

            //----------LEGO-Set-Part-List-Items--
            Container
                .Bind<VisualTreeAsset>()
                .FromInstance(_LEGOSetPartListItemComponent)
                .WhenInjectedInto<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();

            // The part list factory follows the same pattern. Its distinct closed factory type is
            // what makes the part list template go here and not to the set item factory.
            Container
                .BindFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent.Factory>()
                .FromFactory<ViewComponentFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>>();
            
            //----------LEGO-Set-Details-Tab-Component--------
            Container.BindFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent, HomeScreenLEGOSetDetailsTabViewComponent.Factory>();

            // IfNotBound leaves an existing details tab controller factory in place. The
            // controller gets the home screen controller, its view and the image cache through
            // Create.
            Container.BindFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController, IHomeScreenLEGOSetDetailsTabController.Factory>().To<HomeScreenLEGOSetDetailsTabController>().IfNotBound();
        }
    }
}
