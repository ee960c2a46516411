/*
 * Binds one gallery model's details to a tab of UI Toolkit elements: name, creator, counts,
 * publish state, image slideshow, description and a gallery link. The constructor resolves the
 * element references first, then builds the child components on top of them and wires the like and
 * import buttons to outward events. Assigning Data re-renders every label through UpdateView.
 * IsMyCreation and Data both feed UpdateDownloadButtonEnabled, which decides whether import is
 * allowed and which tooltip explains it.
 */
using System;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenModelDetailsTabViewComponent : IHomeScreenModelDetailsTabViewComponent
    {
        /// <summary>
        /// Zenject placeholder factory: callers pass only the root element, and the container
        /// resolves the constructor's other dependencies.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenModelDetailsTabViewComponent>
        {
        }

        public const string TextTemplatePublishedDatePublished = "Published {0}";
        public const string TextTemplatePublishedDateNotPublished = "Uploaded {0}";
        /// <summary>
        /// N0 gives group separators and no decimals in the current culture, so 12345 becomes
        /// "12,345 lots" under an en-US culture.
        /// </summary>
        public const string TextTemplateLotCount = "{0:N0} lots";
        public const string TextTemplatePartCount = "{0:N0} parts";
        public const string TextTemplateColorCount = "{0:N0} colors";
        public const string TextTemplateViewCount = "{0:N0} views";
        public const string TextTemplateDownloadCount = "{0:N0} downloads";
        public const string TextTemplateLikeCount = "{0:N0} likes";
        public const string TextNotDownloadable = "not downloadable";
        public const string SlideButtonClass = "image-slide-button";
        public const string ImportTooltipTextDownloadable = "Open this design in Studio";
        public const string ImportTooltipTextViewOnly = "This design is set to display only, and cannot be downloaded";

        public const string GalleryExternalLinkText = "View more details or report in browser";

        private const string k_GalleryModelURLTemplate = "https://gallery.example/v3/studio/design.page?idModel={0}";

        /// <summary>
        /// The pieces are joined once, at type load. UpdateView later runs string.Format on the
        /// result to insert the model ID, and the appended tags close the link, color and underline
        /// opened before the link text.
        /// </summary>
        public static readonly string GalleryModelRichTextURL =
            VisualElementUtility.FormatLabelLinkOpeningTag(k_GalleryModelURLTemplate)
            + GalleryExternalLinkText
            + "</u></color></link>";

        /// <summary>
        /// Created with no text in the constructor; UpdateDownloadButtonEnabled sets its text each
        /// time import availability is recomputed.
        /// </summary>
        private TooltipManipulator _importButtonTooltip;

        private IHomeScreenModelDetailsTabViewComponent.InitializationData _data;
        private bool _isMyCreation;


        // Visual Element References
        [VisualElementReference]
        public ScrollView ModelDetailsTabScrollView { get; private set; }

        [VisualElementReference]
        public Label ModelNameLabel { get; private set; }

        [VisualElementReference]
        public VisualElement CreatorAvatarImage { get; private set; }

        [VisualElementReference]
        public Label CreatorNameLabel { get; private set; }

        [VisualElementReference]
        public Label PublishDateLabel { get; private set; }

        [VisualElementReference]
        public Button ImportButton { get; private set; }

        [VisualElementReference]
        public Button LikeButton { get; private set; }

        [VisualElementReference]
        public Label LikeButtonLabel { get; private set; }

        [VisualElementReference]
        public VisualElement MainModelImage { get; private set; }

        [VisualElementReference]
        public Button MainModelImageScrollRightButton { get; private set; }

        [VisualElementReference]
        public Button MainModelImageScrollLeftButton { get; private set; }

        [VisualElementReference]
        public ScrollView ImageScrollView { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageList { get; private set; }

        [VisualElementReference]
        public Button ModelImageListScrollRightButton { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageListScrollRightHideElement { get; private set; }

        [VisualElementReference]
        public Button ModelImageListScrollLeftButton { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageListScrollLeftHideElement { get; private set; }

        [VisualElementReference]
        public VisualElement DescriptionParent { get; private set; }

        [VisualElementReference]
        public Label LotCountLabel { get; private set; }

        [VisualElementReference]
        public Label PartCountLabel { get; private set; }

        [VisualElementReference]
        public Label ColorCountLabel { get; private set; }

        [VisualElementReference]
        public VisualElement CustomPartMessage { get; private set; }

        [VisualElementReference]
        public Label ViewCountLabel { get; private set; }

        [VisualElementReference]
        public Label DownloadCountLabel { get; private set; }

        [VisualElementReference]
        public Label LikeCountLabel { get; private set; }
        
        [VisualElementReference]
        public Label GalleryExternalLink { get; private set; }


        // Components
        public IDataViewComponent<ImageSlideData> MainModelImageView { get; }

        public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }

        public ScrollButtonsViewComponent ScrollButtons { get; }

        public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }

        ISlideShowViewComponent<ImageSlideData> IHomeScreenModelDetailsTabViewComponent.ModelImageSlideShow =>
            ModelImageSlideShow;

        public WebContentViewComponent ModelDescription { get; }

        IWebContentViewComponent IHomeScreenModelDetailsTabViewComponent.ModelDescription => ModelDescription;


        // Properties

        public bool IsMyCreation
        {
            // Local ownership flag; together with IsDownloadable it unlocks the import button.
            get => _isMyCreation;
            set
            {
                // Skips the import-button refresh when the value is unchanged.
                if (_isMyCreation == value)
                {
                    return;
                }

                _isMyCreation = value;
                UpdateDownloadButtonEnabled();
            }
        }

        /// <summary>
        /// Assigning Data always re-renders the whole tab, even if the same data is assigned again.
        /// </summary>
        public IHomeScreenModelDetailsTabViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }

        // Events
        public event Action LikeButtonPressed;
        public event Action ImportButtonPressed;


        /// <summary>
        /// Construction order matters. The reference lookup must run first, because every component
        /// below is built from the element properties it fills, and the slideshow needs
        /// MainModelImageView and SlideList to exist already.
        /// </summary>
        public HomeScreenModelDetailsTabViewComponent(VisualElement rootElement,
            ImageSlideViewComponent.Factory imageSlideFactory,
            Services.ITooltipService tooltipService,
            IScrollSettings scrollSettings)
        {
            // Get Visual Element References
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            // Initialize Components
            MainModelImageView = new MainImageViewComponent(MainModelImage);
            SlideList = new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(
                ModelImageList, imageSlideFactory);

            ModelImageSlideShow = new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(
                MainModelImageView, MainModelImage,
                MainModelImageScrollLeftButton, MainModelImageScrollRightButton,
                ImageScrollView, SlideList);

            // Adds left and right scroll buttons for the horizontal thumbnail strip, along with
            // their hide elements.
            ScrollButtons = new ScrollButtonsViewComponent(ImageScrollView, ModelImageList,
                ModelImageListScrollLeftButton, ModelImageListScrollRightButton,
                ModelImageListScrollLeftHideElement, ModelImageListScrollRightHideElement,
                0.1f, ScrollButtonsViewComponent.ScrollType.Horizontal);

            ModelDescription = new WebContentViewComponent(DescriptionParent);

            // Wire-up Events
            LikeButton.clicked += HandleClickLikeButton;
            ImportButton.clicked += HandleClickImportButton;

            // Mouse-wheel step for the whole tab comes from the injected scroll settings.
            ModelDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            VisualElementUtility.DisallowChildScrolling(ModelDetailsTabScrollView);

            // Kept in a field, unlike the count tooltips, so its text can change with import
            // availability.
            _importButtonTooltip =
                new TooltipManipulator(tooltipService, null, KeyboardShortcutItemT.None);
            ImportButton.AddManipulator(_importButtonTooltip);

            // Tooltips attach to each count label's parent container rather than to the label
            // itself.
            PartCountLabel.parent.AddManipulator(new TooltipManipulator(tooltipService, null));
            LotCountLabel.parent.AddManipulator(new TooltipManipulator(tooltipService, null));
            ColorCountLabel.parent.AddManipulator(new TooltipManipulator(tooltipService, null));
            
            GalleryExternalLink.AddManipulator(new CursorManipulator(MouseCursorManager.MouseState.Link, true));
            GalleryExternalLink.AddManipulator(new LinkClickManipulator());
            // The link stays hidden until the first UpdateView shows it and fills in the model ID.
            GalleryExternalLink.style.display = DisplayStyle.None;
        }

        // VISUAL ELEMENT CALLBACKS
        void HandleClickLikeButton()
        {
            LikeButtonPressed?.Invoke();
        }

        void HandleClickImportButton()
        {
            ImportButtonPressed?.Invoke();
        }

        // UPDATE VIEW LOGIC
        void UpdateView()
        {
            ModelNameLabel.text = _data.ModelName;
            CreatorAvatarImage.style.backgroundImage = new StyleBackground(_data.Creator.Avatar);
            CreatorNameLabel.text = _data.Creator.Username;
            // LikeCount feeds both the like button's label and the stats row below.
            LikeButtonLabel.text = string.Format(TextTemplateLikeCount, _data.LikeCount);
            // Toggles the liked style class so the button shows whether the current user has
            // already liked the model.
            LikeButton.SetContainsClass("like-button--liked", _data.IsLikedByMe);
            LotCountLabel.text = string.Format(TextTemplateLotCount, _data.LotCount);
            PartCountLabel.text = string.Format(TextTemplatePartCount, _data.PartCount);
            ColorCountLabel.text = string.Format(TextTemplateColorCount, _data.ColorCount);
            CustomPartMessage.style.display = new StyleEnum<DisplayStyle>(_data.ContainsCustomParts
                ? DisplayStyle.Flex
                : DisplayStyle.None);
            ViewCountLabel.text = string.Format(TextTemplateViewCount, _data.ViewCount);
            // When the model can't be downloaded, a fixed phrase replaces the download count.
            DownloadCountLabel.text = _data.IsDownloadable
                ? string.Format(TextTemplateDownloadCount, _data.DownloadCount)
                : TextNotDownloadable;
            LikeCountLabel.text = string.Format(TextTemplateLikeCount, _data.LikeCount);

            // Both branches show the time since ModifiedDate; only the verb differs. A published
            // model reads "Published …" and an unpublished one "Uploaded …".
            var dateSinceModification = _data.ModifiedDate.FormatDateAsTimeSince();
            PublishDateLabel.text = _data.IsPublished ? string.Format(TextTemplatePublishedDatePublished, dateSinceModification) :
                string.Format(TextTemplatePublishedDateNotPublished, dateSinceModification);

            UpdateDownloadButtonEnabled();

            GalleryExternalLink.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.Flex);
            GalleryExternalLink.text = string.Format(GalleryModelRichTextURL, _data.ModelID.ToString());

        }

        /// <summary>
        /// Import is allowed when the model is downloadable or belongs to the user. For example,
        /// IsDownloadable false with IsMyCreation true enables the button and shows the "Open this
        /// design" tooltip; both false disables it and shows the view-only explanation.
        /// </summary>
        void UpdateDownloadButtonEnabled()
        {
            var buttonEnabled = _data.IsDownloadable || _isMyCreation;
            ImportButton.SetEnabled(buttonEnabled);
            _importButtonTooltip.TooltipText =
                buttonEnabled ? ImportTooltipTextDownloadable : ImportTooltipTextViewOnly;
        }
    }
}
