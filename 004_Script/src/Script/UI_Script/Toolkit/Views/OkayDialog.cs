/*
 * Shows a message popup with a title and content taken from its initialization data. It reports
 * the outcome as a bool: true when the okay button is pressed, false when the popup is dismissed
 * through the close path.
 */
using System;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class OkayDialog : PopupView, IOkayDialog
    {
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_OkayButtonName = "OkayButton";

        private IOkayDialog.InitializationData _data;
        
        public Label ContentLabel { get; private set; }
        public Button OkayButton { get; private set; }

        public event System.Action<bool> Submitted;
        
        public OkayDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, IOkayDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }

        private void SetupUI()
        {
            ContentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            OkayButton = VisualElement.Q<Button>(k_OkayButtonName);

            TitleLabel.text = _data.Title;
            ContentLabel.text = _data.Content;
            
            OkayButton.clicked += OnClickOkay;
        }

        /// <summary>
        /// After a reload, the base re-resolves TitleLabel, and then this refills both labels and
        /// reattaches the okay click.
        /// </summary>
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        /// <summary>
        /// Submitted(true) is raised before closing. Close is called directly, so OnClickClose does
        /// not also raise false.
        /// </summary>
        private void OnClickOkay()
        {
            Submitted?.Invoke(true);
            Close();
        }

        /// <summary>
        /// The close button and any other caller of OnClickClose report false before the base
        /// closes the popup.
        /// </summary>
        protected override void OnClickClose()
        {
            Submitted?.Invoke(false);
            base.OnClickClose();
        }
    }
}
