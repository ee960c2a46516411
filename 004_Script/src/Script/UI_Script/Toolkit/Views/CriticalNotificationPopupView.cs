/*
 * Popup that renders a critical notification from an InitializationData value: a title, an
 * optional image with a loading spinner, a learn-more link, an optional dismiss toggle, a confirm
 * button, an optional update button, and a shadow shown when more notifications follow. The
 * constructor looks up the named child elements and wraps the content container in a web content
 * component. It also forwards the button clicks to the public events and keeps the dismiss toggle
 * and DismissValue mirrored in both directions. Every assignment to Data re-renders the whole
 * popup through UpdateUI. The image height is recomputed again on each geometry change, so it
 * follows the texture's aspect ratio at the laid-out width.
 */
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Utility;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using IView = Studio.UI.IView;

namespace Script.UI_Script.Toolkit.Views
{
    public class CriticalNotificationPopupView : PopupView, ICriticalNotificationPopupView, IDataViewComponent<ICriticalNotificationPopupView.InitializationData>
    {
        #region Variable declarations

        [VisualElementReference]
        public VisualElement MediaImage { get; private set; }
        [VisualElementReference]
        public LoadingSpinner LoadingSpinner { get; private set; }
        [VisualElementReference]
        public VisualElement ContentContainer { get; private set; }
        [VisualElementReference]
        public Button LearnMoreLink { get; private set; }
        [VisualElementReference]
        public Toggle DismissToggle { get; private set; }
        [VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [VisualElementReference]
        public Button UpdateButton { get; private set; }
        [VisualElementReference]
        public VisualElement ShadowElement { get; private set; }
        [VisualElementReference]
        public ScrollView ScrollView { get; private set; }

        public ICriticalNotificationPopupView.InitializationData Data
        {
            get => _data;
            // Every assignment re-renders the popup, even when the new value equals the old one.
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        private ICriticalNotificationPopupView.InitializationData _data;

        /// <summary>
        /// Created once in the constructor over ContentContainer, using the formatter passed in.
        /// </summary>
        public Studio.UI.Components.IWebContentViewComponent ContentView { get; }
        /// <summary>
        /// Starts as false and is kept equal to the toggle's value by the two handlers below.
        /// </summary>
        public IObservableValue<bool> DismissValue { get; }

        public event Action ConfirmButtonClicked;
        public event Action UpdateButtonClicked;
        public event Action LearnMoreLinkClicked;

        #endregion

        #region Public methods

        public CriticalNotificationPopupView(IViewRoot viewRoot, IShadowRoot shadowRoot, IScrollSettings scrollSettings, IHTMLToVisualElementFormatter formatter) : base(viewRoot, shadowRoot)
        {
            // Must run before anything below, because the following lines dereference the
            // [VisualElementReference] properties.
            this.GetVisualElementReferences(VisualElement);
            ContentView = new Studio.UI.Components.WebContentViewComponent(ContentContainer, formatter);
            DismissValue = new ObservableValue<bool>(false);

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            UpdateButton.clicked += HandleUpdateButtonClicked;
            LearnMoreLink.clicked += HandleLearnMoreLinkClicked;
            // The two subscriptions form a two-way link: toggle changes write DismissValue, and
            // DismissValue changes write the toggle.
            DismissToggle.RegisterValueChangedCallback(HandleDismissToggleChanged);
            DismissValue.ValueChanged += HandleDismissValueChanged;

            // The height can only be derived once layout.width is known, so the image size is
            // recomputed after each layout pass.
            MediaImage.RegisterCallback<GeometryChangedEvent>(HandleMediaImageGeometryChanged);

            ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            // Renders the default Data once. With default values, the dismiss toggle, update
            // button, image, spinner and shadow are all hidden and the texts are null until Data
            // is assigned.
            UpdateUI();
        }

        #endregion

        #region Private methods

        private void UpdateUI()
        {
            TitleLabel.text = Data.Title;

            LearnMoreLink.text = Data.LearnMoreText;

            DismissToggle.style.display = Data.ShowDismissToggle ? DisplayStyle.Flex : DisplayStyle.None;
            DismissToggle.text = Data.DismissText;

            ConfirmButton.text = Data.ConfirmText;
            // The two classes are mutually exclusive: confirm is primary when there is no update
            // button and secondary when there is one.
            ConfirmButton.EnableInClassList("button--primary", !Data.ShowUpdateButton);
            ConfirmButton.EnableInClassList("button--secondary", Data.ShowUpdateButton);

            UpdateButton.style.display = Data.ShowUpdateButton ? DisplayStyle.Flex : DisplayStyle.None;
            UpdateButton.text = Data.UpdateText;

            MediaImage.style.backgroundImage = Data.Image;
            // Texture2D converts to bool through UnityEngine.Object, so the image is shown only
            // when a texture is assigned.
            MediaImage.style.display = Data.Image ? DisplayStyle.Flex : DisplayStyle.None;

            // The spinner shows while an image is expected but not yet assigned. For example,
            // HasImage = true with Image = null shows the spinner; once Image is set, the spinner
            // hides and the image shows.
            LoadingSpinner.style.display = Data.HasImage && !Data.Image ? DisplayStyle.Flex : DisplayStyle.None;

            ShadowElement.style.display = Data.HasMoreNotifications ? DisplayStyle.Flex : DisplayStyle.None;

            UpdateImageSize();
        }

        private void UpdateImageSize()
        {
            // Without a texture the height is left as it was last set.
            if (Data.Image == null)
            {
                return;
            }
            // Keeps the texture's aspect ratio at the current width, for example width 400 with an
            // 800x600 texture gives a height of 400 * 600 / 800 = 300.
            MediaImage.style.height = MediaImage.layout.width * Data.Image.height / Data.Image.width;
        }

        #endregion

        #region Event handlers

        private void HandleConfirmButtonClicked()
        {
            ConfirmButtonClicked?.Invoke();
        }

        private void HandleUpdateButtonClicked()
        {
            UpdateButtonClicked?.Invoke();
        }

        private void HandleLearnMoreLinkClicked()
        {
            LearnMoreLinkClicked?.Invoke();
        }

        private void HandleDismissToggleChanged(ChangeEvent<bool> evt)
        {
            DismissValue.Value = evt.newValue;
        }

        /// <summary>
        /// The previous value is not needed; only the new value is copied to the toggle.
        /// </summary>
        private void HandleDismissValueChanged(bool _, bool newValue)
        {
            DismissToggle.value = newValue;
        }

        private void HandleMediaImageGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateImageSize();
        }

        #endregion
    }
}
