/*
 * Popup shown after a successful set import. It binds its marked UI elements, fills a list of
 * instruction image slides through the given factory, hides that list while it is empty, toggles a
 * loading area and closes from its OK button.
 */
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;

#nullable enable
namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class LEGOSetImportSuccessView : PopupView, ILEGOSetImportSuccessView
    {
        [VisualElementReference] public VisualElement InstructionListContainer { get; private set; } = null!;
        [VisualElementReference] public Button OkayButton { get; private set; } = null!;
        [VisualElementReference] public VisualElement InstructionLoadingContainer { get; private set; } = null!;

        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent> InstructionLinkList { get; }
        
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> ILEGOSetImportSuccessView.InstructionLinkList => InstructionLinkList;

        public bool IsLoading
        {
           // Reads the inline style only, so a display value set by a style sheet is not seen; the
           // result is true just when the inline value is Flex.
           get =>  InstructionLoadingContainer.style.display.value is DisplayStyle.Flex;
           set => InstructionLoadingContainer.style.display = value ?  DisplayStyle.Flex : DisplayStyle.None;
        }
        public LEGOSetImportSuccessView(IViewRoot viewRoot, IShadowRoot shadowRoot, ImageSlideViewComponent.Factory imageSlideViewComponentFactory)
            : base(viewRoot, shadowRoot)
        {
            // Assigns the properties marked with VisualElementReference from the popup's tree;
            // every step below uses them, so this must run first.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(InstructionListContainer, imageSlideViewComponentFactory);
            InstructionLinkList.ListChanged += HandleInstructionLinkListChanged;
            OkayButton.clicked += OnClickClose;
            InstructionLinkList.ClearItems();
            IsLoading = false;
        }
        private void HandleInstructionLinkListChanged()
        {
            // Example: after the last slide is removed, Count is 0 and the container is hidden;
            // adding one slide shows it again.
            InstructionListContainer.style.display = InstructionLinkList.Count == 0 ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
