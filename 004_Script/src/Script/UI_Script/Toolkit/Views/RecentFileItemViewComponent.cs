/*
 * Recent-file item built on the shared thumbnail item. It adds a sample marker and a part-count
 * label, and it turns off the loading class, so an item without a thumbnail only gets the
 * no-thumbnail class.
 */
using Script.Services;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class RecentFileItemViewComponent : ModelItemViewComponent<IRecentFileItemViewComponent.InitializationData>, IRecentFileItemViewComponent
    {
        private const string k_SampleLabelName = "SampleLabel";
        private const string k_PartCountLabelName = "PartCountLabel";
        
        public Label SampleLabel { get; }
        public Label PartCountLabel { get;  }

        protected override bool UseLoadingClass => false;

        public class Factory : PlaceholderFactory<IRecentFileItemViewComponent.InitializationData, RecentFileItemViewComponent>
        {
        }
        
        public RecentFileItemViewComponent(VisualElement rootElement, IRecentFileItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            // Looked up in the constructor, so they exist before UpdateUI runs through injection.
            SampleLabel = rootElement.Q<Label>(k_SampleLabelName);
            PartCountLabel = rootElement.Q<Label>(k_PartCountLabelName);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();

            SampleLabel.style.display = new StyleEnum<DisplayStyle>(Data.IsSample ? DisplayStyle.Flex : DisplayStyle.None);
            // For example, a PartCount of 12 shows "12 PARTS".
            PartCountLabel.text = $"{Data.PartCount} PARTS";
        }
    }
}
