/*
 * Builds the set details tab of the home screen on top of a UI Toolkit element tree and fills it
 * from the InitializationData it is given. The constructor first binds the attributed element
 * properties and then wraps them in the child components: the image slideshow, the thumbnail
 * scroll buttons, the instruction link list and a virtualized part list. Setting Data is the only
 * path that rewrites the labels, the missing-parts notice and the enabled state of the import
 * buttons, and it does so on every assignment. Clicks on the two import buttons are re-raised as
 * plain events for whoever subscribes.
 */
using System;
using System.Text;
using Script;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenLEGOSetDetailsTabViewComponent : IHomeScreenLEGOSetDetailsTabViewComponent
    {
        /// <summary>
        /// Kept as fields so that UpdateView can swap the tooltip text when import is disabled,
        /// without adding new manipulators.
        /// </summary>
        private TooltipManipulator _importAsPartsButtonTooltipManipulator;
        private TooltipManipulator _importAsPaletteButtonTooltipManipulator;

        /// <summary>
        /// Zenject factory that builds this view from the root VisualElement passed to Create.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent>
        {
        }

        /// <summary>
        /// These properties are filled by VisualElementUtility.GetVisualElementReferences in the
        /// constructor, and every later use in this class reads them.
        /// </summary>
        [VisualElementReference] public Label ModelNameLabel { get; private set; }
        [VisualElementReference] public Label ItemNumberLabel { get; private set; }
        [VisualElementReference] public Button ImportAsPartsButton { get; private set; }
        [VisualElementReference] public Button ImportAsPaletteButton { get; private set; }
        [VisualElementReference] public ScrollView LEGOSetDetailsTabScrollView { get; private set; }
        [VisualElementReference] public VisualElement MainModelImage { get; private set; }
        [VisualElementReference] public Button MainModelImageScrollRightButton { get; private set; }
        [VisualElementReference] public Button MainModelImageScrollLeftButton { get; private set; }
        [VisualElementReference] public ScrollView ImageScrollView { get; private set; }
        [VisualElementReference] public VisualElement ModelImageList { get; private set; }
        [VisualElementReference] public Button ModelImageListScrollRightButton { get; private set; }
        [VisualElementReference] public VisualElement ModelImageListScrollRightHideElement { get; private set; }
        [VisualElementReference] public Button ModelImageListScrollLeftButton { get; private set; }
        [VisualElementReference] public VisualElement ModelImageListScrollLeftHideElement { get; private set; }
        [VisualElementReference] public Label YearReleasedLabel { get; private set; }
        [VisualElementReference] public Label WeightLabel { get; private set; }
        [VisualElementReference] public Label ItemDimensionsLabel { get; private set; }
        [VisualElementReference] public Label PartCountLabel { get; private set; }
        [VisualElementReference] public VisualElement InstructionList { get; private set; }
        [VisualElementReference] public VisualElement PartsListRows { get; private set; }
        [VisualElementReference] public VisualElement MissingPartsNotice { get; private set; }
        [VisualElementReference] public Label MissingPartsNoticeLabel { get; private set; }

        public IDataViewComponent<ImageSlideData> MainModelImageView { get; }
        public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }
        public ScrollButtonsViewComponent ScrollButtons { get; }
        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent> InstructionLinkList { get; }
        /// <summary>
        /// The explicit interface members expose the concrete child components under the interface
        /// types, so callers of the interface cannot reach the concrete API.
        /// </summary>
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> IHomeScreenLEGOSetDetailsTabViewComponent.InstructionLinkList => InstructionLinkList;
        public WrappingVirtualListViewComponent<ILEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent> PartList { get; }
        IVirtualListViewComponent<ILEGOSetPartListItemViewComponent> IHomeScreenLEGOSetDetailsTabViewComponent.PartList => PartList;

        /// <summary>
        /// The doubled braces leave a literal {0} for a later string.Format call. These static
        /// fields may read the consts declared below because consts are compile-time values. The
        /// count templates print argument {1}; argument 0, the set number, goes to the {0} in the
        /// link constants.
        /// </summary>
        public static readonly string ItemNumberTemplate = $"Item No: {VisualElementUtility.FormatLabelLinkOpeningTag(k_SetCatalogPageLink)}{{0}}</u></color></link>";
        public static readonly string YearReleasedTemplate = $"{VisualElementUtility.FormatLabelLinkOpeningTag(k_YearReleasedSearchLink)}{{0}}</u></color></link>";
        public static readonly string SetCountTemplate = $"{VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkSets)}{{1}}</u></color></link> Sets";
        public static readonly string PartCountTemplate = $"{VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkParts)}{{1}}</u></color></link> Parts";
        public static readonly string MinifigureCountTemplate = $"{VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkMinifigures)}{{1}}</u></color></link> Minifigures";

        private const string k_SetCatalogPageLink = "https://www.privinex.com/v2/catalog/catalogitem.page?S={0}";
        private const string k_YearReleasedSearchLink = "https://www.privinex.com/catalogList.asp?itemYear={0}&catType=S";
        private const string k_ContentsSearchLinkSets = "https://www.privinex.com/catalogItemInv.asp?S={0}&viewItemType=S";
        private const string k_ContentsSearchLinkParts = "https://www.privinex.com/catalogItemInv.asp?S={0}&viewItemType=P";
        private const string k_ContentsSearchLinkMinifigures = "https://www.privinex.com/catalogItemInv.asp?S={0}&viewItemType=M";
        /// <summary>
        /// Example: a weight of 1250 formats as "1250g", and dimensions 38, 26 and 7 format as "38
        /// x 26 x 7 cm".
        /// </summary>
        public const string WeightTemplate = "{0}g";
        public const string ItemDimensionsTemplate = "{0} x {1} x {2} cm";
        public const string MissingPartsNoticeTemplate = "{0} parts are not available in Studio. You can replace them when importing this set.";
        /// <summary>
        /// Height of one row in the part list, used with a single column in the constructor.
        /// </summary>
        private const float k_PartListItemHeight = 92f;
        private const string k_ImportAsPartsButtonTooltip = "Import this set as loose parts";
        private const string k_ImportAsPaletteButtonTooltip = "Import this set as a palette";
        private const string k_ImportDisabledTooltip = "This set cannot be imported because it contains no parts, or has not yet been inventoried.";

        private IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData _data;
        private LEGOSetPartListItemViewComponent.Factory _partListItemFactory;

        /// <summary>
        /// Every assignment redraws the whole tab through UpdateView, even when the same value is
        /// assigned again.
        /// </summary>
        public IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }

        public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }
        ISlideShowViewComponent<ImageSlideData> IHomeScreenLEGOSetDetailsTabViewComponent.ModelImageSlideShow => ModelImageSlideShow;

        public event Action ImportAsPartsButtonClicked;

        public event Action ImportAsPaletteButtonClicked;

        /// <summary>
        /// Child components depend on the bound element properties, so the reference lookup must
        /// stay the first step.
        /// </summary>
        public HomeScreenLEGOSetDetailsTabViewComponent(
            VisualElement rootElement,
            ImageSlideViewComponent.Factory imageSlideFactory,
            LEGOSetPartListItemViewComponent.Factory partListItemFactory,
            IScrollSettings scrollSettings,
            ITooltipService tooltipService)
        {
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(InstructionList, imageSlideFactory);

            _partListItemFactory = partListItemFactory;

            // The part list lays out one item per row at k_PartListItemHeight. It is given the
            // tab's outer ScrollView, so it tracks scrolling of the whole tab rather than a scroll
            // area of its own.
            IListViewItemSizing listViewItemSizing = new FixedColumnCountItemSizing(1, k_PartListItemHeight);
            PartList = new WrappingVirtualListViewComponent<ILEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent>(
                LEGOSetDetailsTabScrollView,
                PartsListRows,
                listViewItemSizing,
                Vector2.zero,
                CreatePartsListItem);

            // The slideshow drives the main image and its arrow buttons from SlideList.
            // ScrollButtons separately scrolls the same ImageScrollView and thumbnail strip with
            // its own buttons and hide elements.
            MainModelImageView = new MainImageViewComponent(MainModelImage);
            SlideList = new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(ModelImageList, imageSlideFactory);
            ModelImageSlideShow = new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(
                MainModelImageView, MainModelImage,
                MainModelImageScrollLeftButton, MainModelImageScrollRightButton,
                ImageScrollView, SlideList);
            ScrollButtons = new ScrollButtonsViewComponent(
                ImageScrollView, ModelImageList,
                ModelImageListScrollLeftButton, ModelImageListScrollRightButton,
                ModelImageListScrollLeftHideElement, ModelImageListScrollRightHideElement,
                0.1f, ScrollButtonsViewComponent.ScrollType.Horizontal);

            ImportAsPartsButton.clicked += HandleClickImportAsPartsButton;
            ImportAsPaletteButton.clicked += HandleClickImportAsPaletteButton;

            // The wheel step comes from the injected scroll settings, so this tab scrolls at the
            // configured speed.
            LEGOSetDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            VisualElementUtility.DisallowChildScrolling(LEGOSetDetailsTabScrollView);

            // Only the three labels that receive link templates in UpdateView get link clicking
            // and the link cursor. The weight and dimension labels hold plain text.
            ItemNumberLabel.AddManipulator(new LinkClickManipulator());
            ItemNumberLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            YearReleasedLabel.AddManipulator(new LinkClickManipulator());
            YearReleasedLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            PartCountLabel.AddManipulator(new LinkClickManipulator());
            PartCountLabel.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));

            _importAsPartsButtonTooltipManipulator = new TooltipManipulator(tooltipService, k_ImportAsPartsButtonTooltip);
            _importAsPaletteButtonTooltipManipulator = new TooltipManipulator(tooltipService, k_ImportAsPaletteButtonTooltip);
            ImportAsPartsButton.AddManipulator(_importAsPartsButtonTooltipManipulator);
            ImportAsPaletteButton.AddManipulator(_importAsPaletteButtonTooltipManipulator);
        }

        /// <summary>
        /// The null-conditional invoke means a click with no subscribers does nothing.
        /// </summary>
        private void HandleClickImportAsPartsButton()
        {
            ImportAsPartsButtonClicked?.Invoke();
        }

        private void HandleClickImportAsPaletteButton()
        {
            ImportAsPaletteButtonClicked?.Invoke();
        }

        /// <summary>
        /// Passed to the virtual list as its item constructor. Each item is created with a default
        /// argument and is expected to get its content later through the list.
        /// </summary>
        private LEGOSetPartListItemViewComponent CreatePartsListItem()
        {
            return _partListItemFactory.Create(default);
        }

        /// <summary>
        /// The method reads Data and _data interchangeably, since both refer to the same field.
        /// </summary>
        private void UpdateView()
        {
            ModelNameLabel.text = Data.Name;
            ItemNumberLabel.text = string.Format(ItemNumberTemplate, Data.SetNumber);
            YearReleasedLabel.text = string.Format(YearReleasedTemplate, Data.YearReleased);
            WeightLabel.text = string.Format(WeightTemplate, Data.WeightInGrams);
            ItemDimensionsLabel.text = string.Format(ItemDimensionsTemplate, Data.DimensionsInCm.x, Data.DimensionsInCm.y, Data.DimensionsInCm.z);

            // The notice label is rewritten only while the notice is shown. When the count drops
            // to zero, the old text stays in place but is hidden.
            bool missingPartNoticeVisible = _data.LotCountNotInStudio > 0;
            MissingPartsNotice.style.display = missingPartNoticeVisible ? DisplayStyle.Flex : DisplayStyle.None;
            if (missingPartNoticeVisible)
            {
                MissingPartsNoticeLabel.text = string.Format(MissingPartsNoticeTemplate, _data.LotCountNotInStudio);
            }

            // Each nonzero count adds one linked line, and zero counts are left out. Example:
            // SetCount 0, PartCount 120 and MinifigureCount 3 give two lines, "120 Parts" and "3
            // Minifigures", with the set number in each link.
            StringBuilder builder = new StringBuilder();
            if (_data.SetCount > 0)
            {
                builder.AppendLine(string.Format(SetCountTemplate, _data.SetNumber, _data.SetCount));
            }

            if (_data.PartCount > 0)
            {
                builder.AppendLine(string.Format(PartCountTemplate, _data.SetNumber, _data.PartCount));
            }

            if (_data.MinifigureCount > 0)
            {
                builder.AppendLine(string.Format(MinifigureCountTemplate, _data.SetNumber, _data.MinifigureCount));
            }
            // Trim drops the newline left by the final AppendLine. When all three counts are zero,
            // the label becomes empty.
            PartCountLabel.text = builder.ToString().Trim();

            // Both buttons follow one flag. Their tooltips change along with them, so a disabled
            // button explains why it cannot be used instead of showing its normal action text.
            ImportAsPaletteButton.SetEnabled(_data.EnableImport);
            ImportAsPartsButton.SetEnabled(_data.EnableImport);
            _importAsPartsButtonTooltipManipulator.TooltipText = _data.EnableImport ? k_ImportAsPartsButtonTooltip : k_ImportDisabledTooltip;
            _importAsPaletteButtonTooltipManipulator.TooltipText = _data.EnableImport ? k_ImportAsPaletteButtonTooltip : k_ImportDisabledTooltip;
        }
    }
}
