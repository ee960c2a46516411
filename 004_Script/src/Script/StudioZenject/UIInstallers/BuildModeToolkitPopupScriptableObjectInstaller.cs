/*
 * Binds the UI Toolkit view factories for the login, okay, loading overlay and LXFML export popups
 * from serialized VisualTreeAsset templates. It then runs two nested installers, the home screen
 * installer and the part replacement installer, inside the same container. Each view factory goes
 * through BindViewFactoryIfNotBound, so a factory type already bound is left as it is and its
 * template here is not used.
 */
using Infohazard.Core;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "BuildModeToolkitPopupScriptableObjectInstaller", menuName = "Installers/BuildModeToolkitPopupScriptableObjectInstaller")]
    public class BuildModeToolkitPopupScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable] private VisualTreeAsset _exportLXFMLPopup;
        [SerializeField, Expandable] private VisualTreeAsset _loginDialogUI;
        [SerializeField, Expandable] private VisualTreeAsset _okayDialogUI;
        [SerializeField, Expandable] private VisualTreeAsset _loadingOverlayUI;
        /// <summary>
        /// This installer is a separate asset and not in the context's installer list, so it only
        /// runs through the manual Inject and InstallBindings calls below.
        /// </summary>
        [SerializeField, Expandable] private HomeScreenPopupScriptableObjectInstaller _homeScreenInstaller;
        
        [Tooltip("Pop up for replacing missing parts from a LEGO Set Inport")]
        [SerializeField, Expandable] private PartReplacementPopupInstaller _partReplacementInstaller;


        // Binding in the Zenject DI Container for Backend Toolkit Services
        // These services are used for StudioToolkit (UIToolkit)
        public override void InstallBindings()
        {
            // Backend Class for interaction to the StudioToolkit Dialog / Popup Files

            //----------User-Login-Out--------
            Container.BindViewFactoryIfNotBound<ILoginDialog.LoginInfo, ILoginDialog, LoginDialog, ILoginDialog.Factory>(_loginDialogUI);
            Container.BindViewFactoryIfNotBound<IOkayDialog.InitializationData, IOkayDialog, OkayDialog, IOkayDialog.Factory>(_okayDialogUI);
            // The string parameter is what the loading overlay factory's Create takes, for example
            // a message shown while loading.
            Container.BindViewFactoryIfNotBound<string, ILoadingOverlayView, LoadingOverlayView, ILoadingOverlayView.Factory>(_loadingOverlayUI);

            // An installer gets its Container through injection. A nested installer run by hand
            // therefore has to be injected first, or its InstallBindings would have no container.
            Container.Inject(_homeScreenInstaller);
            _homeScreenInstaller.InstallBindings();
            //---------Export-LXFML-or-Model-Download--------
            Container.BindViewFactoryIfNotBound<ExportLxfmlPopupView, ExportLxfmlPopupView, ExportLxfmlPopupView.Factory>(_exportLXFMLPopup);
            // Same inject-then-install order as the home screen installer, for the same reason.
            Container.Inject(_partReplacementInstaller);
            _partReplacementInstaller.InstallBindings();
        }
    }
}
