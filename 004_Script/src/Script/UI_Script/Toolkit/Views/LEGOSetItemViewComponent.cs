/*
 * A set item view that adds a part-count label to the shared model item view. The label is
 * refilled from PartCount each time UpdateUI runs.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class LEGOSetItemViewComponent : ModelItemViewComponent<ILEGOSetItemViewComponent.InitializationData>, ILEGOSetItemViewComponent
    {
        [VisualElementReference]
        public Label PartCountLabel { get; private set; }

        public LEGOSetItemViewComponent(VisualElement rootElement, ILEGOSetItemViewComponent.InitializationData data, ITooltipService tooltipService) : base(rootElement, data, tooltipService)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
        }

        protected override void UpdateUI()
        {
            base.UpdateUI();
            // For example, PartCount 120 gives "120 PARTS" and -1 gives "LOADING...", while 0
            // still prints "0 PARTS".
            PartCountLabel.text = Data.PartCount >= 0 ? $"{Data.PartCount} PARTS" : "LOADING...";
        }
        
        public class Factory : PlaceholderFactory<ILEGOSetItemViewComponent.InitializationData, LEGOSetItemViewComponent>
        {
            
        }
    }
}
