/*
 * Shows a star-rating feedback card placed in the free area between the side and bottom panels.
 * The card slides and fades in when created and plays an exit animation once the user confirms or
 * dismisses. The constructor looks up the elements, builds the StarRating component, and keeps
 * Confirm disabled until a rating above zero is chosen. It also subscribes to panel size changes
 * so the card's rectangle follows the layout. Confirm and Dismiss are guarded by
 * _hasBeenSubmitted, so together they raise at most one event. Each then plays a tween that ends
 * in Close; confirm first flips the card to reveal the confirmation content. When the view root is
 * destroyed, the layout handlers are removed and the token given to the exit tweens is cancelled.
 */
using Studio.UI;
using Studio.UI.Animation;
using Studio.UI.Utility;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using IView = Studio.UI.IView;

namespace Script.UI_Script.Toolkit.Views
{
    public class FeedbackNotificationView : ViewBase, IFeedbackNotificationView
    {
        #region Variable declarations

        [Studio.UI.Utility.VisualElementReference]
        public VisualElement Container { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Label TitleLabel { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Label PromptLabel { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public VisualElement StarContainer { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Button DismissButton { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public VisualElement ConfirmationContainer { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Label ConfirmationTitleLabel { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public Label ConfirmationTextLabel { get; private set; }
        [Studio.UI.Utility.VisualElementReference]
        public VisualElement ConfirmationImageElement { get; private set; }

        public IFeedbackNotificationView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        public StarRatingViewComponent StarRating{get;}

        /// <summary>
        /// Reads and writes the texture through the confirmation element's background style, so the
        /// element itself holds the image.
        /// </summary>
        public Texture2D ConfirmationImage
        {
            get => ConfirmationImageElement.style.backgroundImage.value.texture;
            set => ConfirmationImageElement.style.backgroundImage = value;
        }

        private LayoutInfo _layoutInfo;
        private ITweenRunner _tweenRunner;

        private IFeedbackNotificationView.InitializationData _data;

        /// <summary>
        /// One source for the whole life of the view, cancelled only in HandleViewRootDestroyed;
        /// only the exit tweens use its token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        
        /// <summary>
        /// Set by the first Confirm or Dismiss click. Later clicks on either button return early,
        /// so only one of Confirmed or Dismissed is ever raised.
        /// </summary>
        private bool _hasBeenSubmitted;

        public event Action<int> Confirmed;
        public event Action Dismissed;

        #endregion

        #region Constants

        //Animation
        public const float HalfRotationTime = 0.2f;
        /// <summary>
        /// Durations for the animation tweens. HalfRotationTime covers each half of the submit
        /// flip, and StartYOffset is the y offset the card slides in from.
        /// </summary>
        public const float DelayAfterSubmit = 2f;
        public const float AppearTime = 0.5f;
        public const float StartYOffset = 500f;

        #endregion

        #region Public methods

        /// <summary>
        /// Entry point for Zenject: takes the LayoutInfo from Preferences and delegates to the
        /// constructor below.
        /// </summary>
        [Inject]
        public FeedbackNotificationView(IViewRoot viewRoot, Preferences preferences, ITweenRunner tweenRunner, IFeedbackNotificationView.InitializationData data)
            : this(viewRoot, preferences.LayoutInfo, tweenRunner, data) { }

        public FeedbackNotificationView(IViewRoot viewRoot, LayoutInfo preferences, ITweenRunner tweenRunner, IFeedbackNotificationView.InitializationData data) : base(viewRoot)
        {
            this.GetVisualElementReferences(VisualElement);

            _layoutInfo = preferences;
            _tweenRunner = tweenRunner;

            StarRating = new StarRatingViewComponent(StarContainer, tweenRunner);
            StarRating.RatingValue.ValueChanged += HandleRatingValueChanged;

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            DismissButton.clicked += HandleDismissButtonClicked;

            // Both panel-size events re-run UpdateScreenRect so the card stays inside the free
            // area; they are unsubscribed in HandleViewRootDestroyed.
            _layoutInfo.onChangedRightPanelSize += UpdateScreenRect;
            _layoutInfo.onChangedBuildingPalettePanelSize += UpdateScreenRect;

            _hasBeenSubmitted = false;
            _data = data;

            // Disabled until HandleRatingValueChanged sees a rating above zero.
            ConfirmButton.SetEnabled(false);

            // Hidden until the midpoint of the submit flip in AnimateSubmit.
            ConfirmationContainer.style.display = DisplayStyle.None;

            UpdateUI();

            UpdateScreenRect();

            // The appear tween is not tied to the cancellation token, unlike the exit tweens.
            AnimateAppear().Play(_tweenRunner);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Unsubscribing here stops the shared LayoutInfo from calling into a destroyed view;
        /// cancelling the token acts on any exit tween that is still running.
        /// </summary>
        protected override void HandleViewRootDestroyed()
        {
            base.HandleViewRootDestroyed();
            _layoutInfo.onChangedRightPanelSize -= UpdateScreenRect;
            _layoutInfo.onChangedBuildingPalettePanelSize -= UpdateScreenRect;
            _cancellationTokenSource.Cancel();
        }

        #endregion

        #region Helper methods

        private void UpdateScreenRect()
        {
            // Pins the view between the panels, for example LeftWidth 200, RightWidth 300 and
            // BottomHeight 100 leave it inset by those amounts on the left, right and bottom, with
            // the top at 0.
            VisualElement.style.position = Position.Absolute;
            VisualElement.style.left = _layoutInfo.LeftWidth;
            VisualElement.style.right = _layoutInfo.RightWidth;
            VisualElement.style.top = 0;
            VisualElement.style.bottom = _layoutInfo.BottomHeight;
        }

        private void UpdateUI()
        {
            TitleLabel.text = _data.Title;
            PromptLabel.text = _data.Prompt;
            ConfirmButton.text = _data.ConfirmText;
            DismissButton.text = _data.DismissText;
            ConfirmationTitleLabel.text = _data.ConfirmationTitle;
            ConfirmationTextLabel.text = _data.ConfirmationText;
            ConfirmationImageElement.style.display = _data.HasConfirmationImage ? DisplayStyle.Flex : DisplayStyle.None;
            ConfirmationImage = _data.ConfirmationImage;
        }

        /// <summary>
        /// Runs the translation and the fade together over AppearTime, so the container moves from
        /// y = StartYOffset to 0 while its opacity goes from 0 to 1. The exit animations reverse
        /// this same tween.
        /// </summary>
        private TweenBuilder AnimateAppear()
        {
            var translation = Studio.UI.Animation.UIToolkitTweens.AnimateTranslation(Container, new Vector2(0, StartYOffset), Vector2.zero, AppearTime);
            var fade = Studio.UI.Animation.UIToolkitTweens.AnimateOpacity(Container, 0, 1, AppearTime);
            return translation.AddConcurrent(ref fade);
        }

        /// <summary>
        /// The full sequence: squash the x scale to 0 over HalfRotationTime, show the confirmation
        /// while the card is edge-on, scale back to 1, wait DelayAfterSubmit, play the reversed
        /// appear tween, then Close. With the constants above that adds up to 0.2 + 0.2 + 2 + 0.5 =
        /// 2.9.
        /// </summary>
        private TweenBuilder AnimateSubmit()
        {
            var tween = Studio.UI.Animation.UIToolkitTweens.AnimateScale(Container, null, new Vector2(0, 1), HalfRotationTime);
            tween = tween.AddCallback(() => { ConfirmationContainer.style.display = DisplayStyle.Flex; });
            var secondPart = Studio.UI.Animation.UIToolkitTweens.AnimateScale(Container, null, Vector2.one, HalfRotationTime);
            tween = tween.AddSequential(ref secondPart);
            tween = tween.AddDelay(DelayAfterSubmit);
            var disappear = AnimateAppear();
            disappear = disappear.Reverse();
            tween = tween.AddSequential(ref disappear);
            return tween.AddCallback(Close);
        }

        /// <summary>
        /// Plays the reversed appear tween (slide down and fade out), then closes.
        /// </summary>
        private TweenBuilder AnimateDismiss()
        {
            var tween = AnimateAppear();
            tween = tween.Reverse();
            return tween.AddCallback(Close);
        }

        #endregion

        #region Event handlers

        private void HandleRatingValueChanged(int _, int value)
        {
            // A rating of 0 keeps Confirm disabled; any rating above zero, for example 3, enables
            // it.
            ConfirmButton.SetEnabled(value > 0);
        }

        private void HandleConfirmButtonClicked()
        {
            if(_hasBeenSubmitted)
            {
                return;
            }
            _hasBeenSubmitted = true;
            // The event fires before the animation starts and carries the rating current at the
            // moment of the click.
            Confirmed?.Invoke(StarRating.RatingValue.Value);
            AnimateSubmit().Play(_tweenRunner).UseCancellationToken(_cancellationTokenSource.Token, TweenCancellationAction.Complete);
        }

        private void HandleDismissButtonClicked()
        {
            if (_hasBeenSubmitted)
            {
                return;
            }
            _hasBeenSubmitted = true;
            Dismissed?.Invoke();
            AnimateDismiss().Play(_tweenRunner).UseCancellationToken(_cancellationTokenSource.Token, TweenCancellationAction.Complete);
        }

        #endregion
    }
}
