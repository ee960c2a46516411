/*
 * ScriptableObject installer, created from the asset menu, that registers the critical
 * notification popup for Zenject. It binds a view factory that builds the popup view from the
 * serialized UI document. It also binds a controller factory that combines the controller's
 * InitializationData with such a view to produce a CriticalNotificationController. Both bindings
 * are skipped when already present, so installing this asset next to others that bind the same
 * factories does not duplicate them.
 */
using Infohazard.Core;
using Script.UI_Script.Toolkit.Controllers;
using Script.UI_Script.Toolkit.Views;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject.UIInstallers
{
    [CreateAssetMenu(fileName = "InitializationModeToolkitPopupInstaller", menuName = "Installers/InitializationModeToolkitPopupInstaller")]
    public class InitializationModeToolkitPopupInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// UI document assigned in the inspector and handed to the view factory.
        /// </summary>
        [SerializeField, Expandable] private VisualTreeAsset _criticalNotificationPopupUI;

        public override void InstallBindings()
        {
            Container.BindViewFactoryIfNotBound<ICriticalNotificationPopupView, CriticalNotificationPopupView, ICriticalNotificationPopupView.Factory>(
                _criticalNotificationPopupUI, 0.0f);

            Container.BindControllerFactoryIfNotBound<
                ICriticalNotificationController.InitializationData,
                ICriticalNotificationPopupView,
                ICriticalNotificationController,
                CriticalNotificationController,
                ICriticalNotificationPopupView.Factory,
                ICriticalNotificationController.Factory>();
        }
    }
}
