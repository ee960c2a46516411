/*
 * ScriptableObject installer that wires up the popup UI built on UI Toolkit from assets set in the
 * inspector. It binds a factory that spawns the view root prefab. It binds view and controller
 * factories for the analytics consent popup, tooltip and dropdown container through helpers that
 * skip types already bound. It also binds dropdown menu factories and exposes the scroll settings
 * asset under its interfaces.
 */
using Infohazard.Core;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "ToolkitPopupScriptableObjectInstaller", menuName = "Installers/ToolkitPopupScriptableObjectInstaller")]
    public class ToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Prefab whose ViewRoot component the view root factory returns.
        /// </summary>
        [SerializeField]
        [Expandable]
        private Script.UI_Script.Toolkit.ViewRoot _viewRootPrefab;

        [SerializeField]
        [Expandable]
        private VisualTreeAsset _unityAnalyticsConsentViewAsset;

        [SerializeField]
        [Expandable]
        private VisualTreeAsset _dropdownUI;

        [SerializeField]
        [Expandable]
        private VisualTreeAsset _tooltipUI;

        /// <summary>
        /// Held as a plain ScriptableObject; its runtime type decides which interfaces get bound
        /// below.
        /// </summary>
        [SerializeField]
        [Expandable(false, "Data", true, false, new[] { typeof(UI_Script.Toolkit.IScrollSettings) })]
        private ScriptableObject _scrollSettings;

        public override void InstallBindings()
        {
            // Each Create call instantiates a new copy of the prefab and returns its ViewRoot
            // component.
            Container.BindFactory<UI_Script.Toolkit.IViewRoot, UI_Script.Toolkit.IViewRoot.Factory>().FromComponentInNewPrefab(_viewRootPrefab).AsSingle();

            // The numeric last argument is passed through to the helper unchanged, as with the
            // tooltip and dropdown bindings.
            ZenjectUtility.BindViewFactoryIfNotBound<UI_Script.Toolkit.Views.IUnityAnalyticsConsentView, UI_Script.Toolkit.Views.UnityAnalyticsConsentView, UI_Script.Toolkit.Views.IUnityAnalyticsConsentView.Factory>(Container, _unityAnalyticsConsentViewAsset, 0f);
            // The controller factory is keyed to the consent view's factory, so it is bound after
            // the view factory.
            ZenjectUtility.BindControllerFactoryIfNotBound<
                UI_Script.Toolkit.Views.IUnityAnalyticsConsentView,
                UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController,
                UI_Script.Toolkit.Controllers.UnityAnalyticsConsentController,
                UI_Script.Toolkit.Views.IUnityAnalyticsConsentView.Factory,
                UI_Script.Toolkit.Controllers.IUnityAnalyticsConsentController.Factory>(Container);

            ZenjectUtility.BindViewFactoryIfNotBound<UI_Script.Toolkit.Views.TooltipPanel, UI_Script.Toolkit.Views.TooltipPanel, UI_Script.Toolkit.Views.TooltipPanel.Factory>(Container, _tooltipUI, 100);
            ZenjectUtility.BindViewFactoryIfNotBound<
                UI_Script.Toolkit.Views.Dropdown.CustomDropdownContainer,
                UI_Script.Toolkit.Views.Dropdown.CustomDropdownContainer,
                UI_Script.Toolkit.Views.Dropdown.CustomDropdownContainer.Factory>(Container, _dropdownUI, 50);

            // These two menu factories are bound without a presence check, unlike the helper-based
            // bindings above.
            Container.BindFactory<UI_Script.Toolkit.Views.Dropdown.ICustomDropdownMenu, UI_Script.Toolkit.Views.Dropdown.ICustomDropdownMenu.Factory>().To<UI_Script.Toolkit.Views.Dropdown.CustomDropdownMenu>().AsSingle();
            Container.BindFactory<UI_Script.Toolkit.Views.Dropdown.ISearchableDropdownMenu, UI_Script.Toolkit.Views.Dropdown.ISearchableDropdownMenu.Factory>().To<UI_Script.Toolkit.Views.Dropdown.SearchableDropdownMenu>().AsSingle();

            // Binds the asset under every interface its concrete class implements, unless scroll
            // settings are already bound.
            if (!Container.HasBinding<UI_Script.Toolkit.IScrollSettings>())
            {
                Container.BindInterfacesTo(_scrollSettings.GetType()).FromInstance(_scrollSettings).AsSingle();
            }
        }
    }
}
