/*
 * Star rating widget over a UI Toolkit element. It collects child elements named Star1, Star2 and
 * so on until one is missing, and shows a rating by toggling a filled class on the first N stars.
 * Pointer movement previews the rating from the pointer's x position. A click commits it to
 * RatingValue and plays a scale pulse. Leaving restores the committed value. Changes to
 * RatingValue from code also refresh the stars through its ValueChanged event.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Animation;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class StarRatingViewComponent : IToolkitViewComponent
    {
        public const string StarElementNameFormat = "Star{0}";
        public const string StarFilledClassName = "star-rating__star--filled";
        public const float ScaleAnimationDuration = 0.125f;
        public const float ScaleAnimationTarget = 1.25f;

        private CancellationTokenSource _animateScaleTaskCancellation;
        private readonly ITweenRunner _tweenRunner;

        public VisualElement RootElement { get; }
        public List<VisualElement> StarElements { get; }
        /// <summary>
        /// Starts at 0, so no star is filled until a click or a code change.
        /// </summary>
        public IObservableValue<int> RatingValue { get; } = new ObservableValue<int>(0);

        public StarRatingViewComponent(VisualElement rootElement, ITweenRunner tweenRunner)
        {
            RootElement = rootElement;
            _tweenRunner = tweenRunner;

            // Collect the star elements
            StarElements = new List<VisualElement>();
            // Collection stops at the first missing name: with Star1, Star2 and Star4 only two
            // stars are used, and without Star1 there are none.
            for (int i = 0; ; i++)
            {
                string name = string.Format(StarElementNameFormat, i + 1);
                VisualElement starElement = rootElement.Q<VisualElement>(name);
                if (starElement == null)
                {
                    break;
                }

                StarElements.Add(starElement);
            }

            // Shows the initial unfilled state to match the starting RatingValue of 0.
            UpdateStarValues(0);

            // Listen for value changes and user input
            RatingValue.ValueChanged += HandleRatingValueChanged;
            RootElement.RegisterCallback<PointerMoveEvent>(HandlePointerMove);
            RootElement.RegisterCallback<ClickEvent>(HandleClick);
            RootElement.RegisterCallback<PointerLeaveEvent>(HandlePointerLeave);
        }

        private void HandleRatingValueChanged(int oldValue, int value)
        {
            UpdateStarValues(value);
        }

        private void HandlePointerMove(PointerMoveEvent evt)
        {
            int newValue = GetStarValueFromXPosition(evt.position.x);
            UpdateStarValues(newValue);
        }

        private void HandleClick(ClickEvent evt)
        {
            int newValue = GetStarValueFromXPosition(evt.position.x);
            // Setting the value refreshes the stars through HandleRatingValueChanged; the
            // animation then runs on the committed count.
            RatingValue.Value = newValue;
            AnimateScale(newValue);
        }

        private void HandlePointerLeave(PointerLeaveEvent evt)
        {
            UpdateStarValues(RatingValue.Value);
        }

        /// <summary>
        /// Compares x with each star's left edge, worldBound.x, and returns the number of stars
        /// whose edge lies left of x, never less than 1. Left edges 0, 20, 40, 60 and x = 45 give
        /// 3; x = -5 gives 1; with no stars it returns 1.
        /// </summary>
        private int GetStarValueFromXPosition(float x)
        {
            int index = 1;
            for (int i = 0; i < StarElements.Count; i++)
            {
                float center = StarElements[i].worldBound.x;
                if (x <= center)
                {
                    break;
                }

                index = i + 1;
            }

            return index;
        }

        private void UpdateStarValues(int value)
        {
            for (int i = 0; i < StarElements.Count; i++)
            {
                // Fills index i when i < value, so value 3 fills Star1 to Star3 and value 0 clears
                // them all.
                StarElements[i].EnableInClassList(StarFilledClassName, i < value);
            }
        }

        private void AnimateScale(int starCount)
        {
            // Cancel existing animation if there is one
            _animateScaleTaskCancellation?.Cancel();
            // Any earlier pulse is stopped and its token source released before a new one starts.
            _animateScaleTaskCancellation?.Dispose();

            _animateScaleTaskCancellation = new CancellationTokenSource();

            TweenBuilder tweenBuilder = TweenBuilder.Empty;

            // Build animations in order from left to right
            for (int i = 0; i < starCount; i++)
            {
                // Each star up to the clicked one scales from 1.0 to 1.25 over 0.125 seconds, with
                // PingPong(2) applied to that tween.
                TweenBuilder concurrentTween = UIToolkitTweens.AnimateScale(StarElements[i],
                    1.0f, ScaleAnimationTarget, ScaleAnimationDuration);

                concurrentTween = concurrentTween.PingPong(2);
                tweenBuilder = tweenBuilder.AddConcurrent(ref concurrentTween);
            }

            // The tween is started without awaiting and tied to the new token, so a later click
            // can cancel it.
            tweenBuilder.Play(_tweenRunner).UseCancellationToken(_animateScaleTaskCancellation.Token);
        }
    }
}
