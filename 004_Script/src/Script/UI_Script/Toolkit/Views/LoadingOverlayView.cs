/*
 * A loading overlay popup whose label shows the text given at creation and can be changed later
 * through LabelText.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class LoadingOverlayView : PopupView, ILoadingOverlayView
    {
        [VisualElementReference]
        public Label TaskLabel { get; private set; }

        public string LabelText
        {
            get => TaskLabel.text;
            set => TaskLabel.text = value;
        }

        public LoadingOverlayView(IViewRoot viewRoot, IShadowRoot shadowRoot, string text) : base(viewRoot, shadowRoot)
        {
            // TaskLabel is resolved from the base popup's VisualElement first, because setting
            // LabelText writes to it.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            LabelText = text;
        }
    }
}
