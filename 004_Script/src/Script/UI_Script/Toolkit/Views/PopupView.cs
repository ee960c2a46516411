/*
 * Base class for modal popups. The constructor shows the shared shadow root with the popup tag,
 * and Close hides it again after the base view closes. It resolves the title label and the
 * optional close button by name, both at construction and after a reload. The close button is
 * routed to the overridable OnClickClose.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class PopupView : ViewBase
    {
        public const string CloseButtonName = "CloseButton";
        public const string TitleLabelName = "TitleLabel";

        private const string k_PopupDialogTag = "PopUpDialog";
        private readonly IShadowRoot _shadowRoot;
        
        public Button CloseButton { get; private set; }
        public Label TitleLabel { get; private set; }

        public PopupView(IViewRoot viewRoot, IShadowRoot shadowRoot)
            : base(viewRoot)
        {
            _shadowRoot = shadowRoot;
            
            _shadowRoot.Show(10000, k_PopupDialogTag, false);

            SetupUI();
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        private void SetupUI()
        {
            TitleLabel = VisualElement.Q<Label>(TitleLabelName);
            CloseButton = VisualElement.Q<Button>(CloseButtonName);

            // The close button is optional; a layout without one simply has no close click.
            if(CloseButton != null)
                CloseButton.clicked += OnClickClose;
        }

        public override void Close()
        {
            base.Close();
            
            // The shadow root is hidden after the base close, undoing the Show done in the
            // constructor.
            _shadowRoot.Hide();
        }

        public override bool BlockKeyEvents => true;

        /// <summary>
        /// Subclasses override this to report an outcome and then call base, which closes the
        /// popup.
        /// </summary>
        protected virtual void OnClickClose()
        {
            Close();
        }
    }
}
