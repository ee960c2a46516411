/*
 * Shows one part list row: thumbnail, quantity, part number as a link, name, and one of two icons
 * chosen by ExistsInStudio. Every assignment to Data redraws the row through UpdateView, which
 * also fits the thumbnail into a 2.4:1 box.
 */
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class LEGOSetPartListItemViewComponent : ILEGOSetPartListItemViewComponent, IToolkitViewComponent
    {
        public class Factory : PlaceholderFactory<ILEGOSetPartListItemViewComponent.InitializationData, LEGOSetPartListItemViewComponent>
        {
        }
        
        /// <summary>
        /// Width-to-height ratio of the image box that thumbnails are fitted into.
        /// </summary>
        public const float PartImageAspectRatio = 2.4f;
        
        private ILEGOSetPartListItemViewComponent.InitializationData _data;
        
        public VisualElement RootElement { get; }

        [VisualElementReference]
        public VisualElement IconInStudio { get; private set; }
        
        [VisualElementReference]
        public VisualElement IconNotInStudio { get; private set; }
        
        [VisualElementReference]
        public VisualElement PartImage { get; private set; }
        
        [VisualElementReference]
        public Label QuantityLabel { get; private set; }
        
        [VisualElementReference]
        public Label ItemNumberLabel { get; private set; }
        
        [VisualElementReference]
        public Label ItemNameLabel { get; private set; }
        
        public ILEGOSetPartListItemViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }
        
        public LEGOSetPartListItemViewComponent(VisualElement rootElement, ILEGOSetPartListItemViewComponent.InitializationData data)
        {
            RootElement = rootElement;
            
            // Must precede the Data assignment, because UpdateView uses the element properties and
            // nothing else here assigns them.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            Data = data;

            // Attached once here, so later Data changes keep these manipulators.
            ItemNumberLabel.AddManipulator(new LinkClickManipulator());
            ItemNumberLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link));
        }

        private void UpdateView()
        {
            // Marks the row as loading while no thumbnail is present.
            RootElement.SetContainsClass("item--loading", Data.Thumbnail == null);
            PartImage.style.backgroundImage = new StyleBackground(Data.Thumbnail);
            // Wraps the part number between the opening markup built from CatalogURL and fixed
            // closing link, color and underline tags.
            ItemNumberLabel.text = _data.CatalogURL.FormatLabelLinkOpeningTag() + _data.PartNumber + "</u></color></link>";
            ItemNameLabel.text = Data.PartName;
            QuantityLabel.text = Data.Quantity.ToString();

            IconInStudio.style.display = Data.ExistsInStudio ? DisplayStyle.Flex : DisplayStyle.None;
            IconNotInStudio.style.display = Data.ExistsInStudio ? DisplayStyle.None : DisplayStyle.Flex;

            if (Data.Thumbnail != null)
            {
                float aspect = Data.Thumbnail.width / (float)Data.Thumbnail.height;
                // Drops flex growth so the percentage width and height below decide the image
                // size.
                PartImage.style.flexGrow = 0;
                
                // Example: a 480x100 thumbnail has aspect 4.8, wider than 2.4, so width is 100%
                // and height is 100 * 2.4 / 4.8 = 50%.
                if (aspect > PartImageAspectRatio)
                {
                    PartImage.style.width = Length.Percent(100);
                    PartImage.style.height = Length.Percent(100 * PartImageAspectRatio / aspect);
                }
                else
                {
                    // Example: a 120x100 thumbnail has aspect 1.2, so width is 100 * 1.2 / 2.4 =
                    // 50% and height is 100%.
                    PartImage.style.width = Length.Percent(100 * aspect / PartImageAspectRatio);
                    PartImage.style.height = Length.Percent(100);
                }
            }
        }
    }
}
