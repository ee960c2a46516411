/*
 * Popup that lets the user pick the LXFML export version with a radio group, starting from the
 * saved preference. Confirm maps the selected index back to a version, saves it to the
 * preferences, raises Confirmed with the settings and closes; cancel only closes. Every close,
 * confirm included, raises Cancelled first, so after a confirm listeners see Confirmed followed by
 * Cancelled.
 */
using System;
using Script.Preference;
using Script.Services;
using Script.UI_Script.Exporter;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views {
    public class ExportLxfmlPopupView : PopupView {
        private const string k_ExportButtonName = "ExportButton";
        private const string k_CancelButtonName = "CancelButton";
        private const string k_HeaderInfoButtonName = "HeaderInfoButton";
        private const string k_RadioButtonGroupName = "VersionRadioButtonGroup";
        /// <summary>
        /// RadioButtonGroup.value is the index of the selected choice; these are the two indices
        /// the code maps to versions.
        /// </summary>
        public const int RadioButtonV50 = 0;
        public const int RadioButtonV70 = 1;
        public event Action<LXFMLExportSettings> Confirmed;
        public event Action Cancelled;

        public readonly UnityEngine.UIElements.Button ExportButton;
        public readonly UnityEngine.UIElements.Button CancelButton;
        public readonly UnityEngine.UIElements.Button HeaderInfoButton;
        public readonly UnityEngine.UIElements.RadioButtonGroup RadioButtonGroup;
        private readonly IModelExportPreferences _modelExportPreferences;

        public ExportLxfmlPopupView(
            IViewRoot viewRoot,
            IShadowRoot shadowRoot,
            ITooltipService tooltipService,
            IModelExportPreferences modelExportPreferences) : base(viewRoot, shadowRoot) {
            // Elements are looked up by name in the root element; a name that is not found leaves
            // the field null, and the subscription below then throws.
            ExportButton = VisualElement.Q<UnityEngine.UIElements.Button>(k_ExportButtonName);
            CancelButton = VisualElement.Q<UnityEngine.UIElements.Button>(k_CancelButtonName);
            HeaderInfoButton = VisualElement.Q<UnityEngine.UIElements.Button>(k_HeaderInfoButtonName);
            RadioButtonGroup = VisualElement.Q<UnityEngine.UIElements.RadioButtonGroup>(k_RadioButtonGroupName);
            ExportButton.clicked += OnClickConfirm;
            CancelButton.clicked += OnClickCancel;

            // No tooltip text is given, so ShowTooltip falls back to the button's own tooltip
            // string, and allowClick shows it at once on click.
            HeaderInfoButton.AddManipulator(new TooltipManipulator(
                tooltipService,
                allowClick: true));
            _modelExportPreferences = modelExportPreferences;
            // A stored version other than 5.0 or 7.0 throws here, so the popup cannot be built.
            RadioButtonGroup.value = _modelExportPreferences.LXFMLExportVersion.Value switch {
                LXFMLVersion.Version5_0 => RadioButtonV50,
                LXFMLVersion.Version7_0 => RadioButtonV70,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private void OnClickConfirm() {
            var choseIndex = RadioButtonGroup.value;

            // Any index other than the two constants, such as -1 for no selection, throws.
            var lxfmlVersion = choseIndex switch {
                RadioButtonV50 => LXFMLVersion.Version5_0,
                RadioButtonV70 => LXFMLVersion.Version7_0,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            var lxfmlExportSettings = new LXFMLExportSettings {
                Version = lxfmlVersion
            };
            // The chosen version is saved before Confirmed runs, so handlers that read the
            // preference already see it.
            _modelExportPreferences.LXFMLExportVersion.Value = lxfmlVersion;

            Confirmed?.Invoke(lxfmlExportSettings);
            Close();
        }

        private void OnClickCancel() {
            Close();
        }

        /// <summary>
        /// Raising Cancelled here covers the cancel button, confirm, back navigation and any other
        /// close path.
        /// </summary>
        public override void Close() {
            Cancelled?.Invoke();
            base.Close();
        }

        public new class Factory : Zenject.PlaceholderFactory<ExportLxfmlPopupView> { }
    }
}
