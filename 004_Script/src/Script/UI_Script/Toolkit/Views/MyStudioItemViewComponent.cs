/*
 * Extends the shared thumbnail item with a published badge and a date line. UpdateUI first lets
 * the base draw the name and thumbnail. It then shows the badge only when Data.IsPublished and
 * picks the published or uploaded wording for the formatted ModifiedDate. The two extra elements
 * are bound by the VisualElementReference attribute in the constructor, and instances are made
 * through the nested Zenject factory.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class MyStudioItemViewComponent : ModelItemViewComponent<IMyStudioItemViewComponent.InitializationData>, IMyStudioItemViewComponent
    {
        public const string ModifiedDateLabelFormatPublished = "Published: {0}";
        public const string ModifiedDateLabelFormatNotPublished = "Uploaded: {0}";

        /// <summary>
        /// Assigned by VisualElementUtility.GetVisualElementReferences from the root, not by a name
        /// constant.
        /// </summary>
        [VisualElementReference]
        public Label ModifiedDateLabel { get; private set; }

        [VisualElementReference]
        public VisualElement PublishedBadgeElement { get; private set; }
        
        public class Factory : PlaceholderFactory<IMyStudioItemViewComponent.InitializationData, MyStudioItemViewComponent>
        {
        }
        
        public MyStudioItemViewComponent(VisualElement rootElement, IMyStudioItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();

            PublishedBadgeElement.style.display =
                new StyleEnum<DisplayStyle>(Data.IsPublished ? DisplayStyle.Flex : DisplayStyle.None);

            var dateString = FormattingUtility.FormatDate(Data.ModifiedDate);
            // For example, an unpublished item shows "Uploaded: " followed by the formatted date.
            ModifiedDateLabel.text = Data.IsPublished
                ? string.Format(ModifiedDateLabelFormatPublished, dateString)
                : string.Format(ModifiedDateLabelFormatNotPublished, dateString);
        }
    }
}
