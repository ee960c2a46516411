/*
 * Drives a slide show from an array of slide data: a list holds one item per slide, and a separate
 * display shows the data of the current slide. CurrentSlide is the single source of truth, where
 * -1 means no slide. Its ValueChanged handler moves the IsCurrent flag between list items and
 * refreshes the display. The previous and next buttons step through the slides and wrap around at
 * the ends, and clicking a list item jumps straight to it. When fewer than two slides are present,
 * the previous and next buttons do nothing, and the button parent gets a CSS class.
 */
#nullable enable
using System;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine.UIElements;
namespace Script.UI_Script.Toolkit.Views
{
    public class SlideShowViewComponent<TData, TComponent> : ISlideShowViewComponent<TData> where TComponent : class, IToolkitViewComponent, IDataViewComponent<TData>, ISlideViewComponent
    {
        private const string k_NoScrollClassName = "slide-show__no-scroll";
        
        private TData[] _slides = null!;

        public IDataViewComponent<TData> CurrentSlideDisplay { get; }
        
        public VisualElement ButtonParent { get; }
        public Button PreviousButton { get; }
        public Button NextButton { get; }
        
        public ScrollView SlideScrollView { get; }
        public IListViewComponent<TData, TComponent> SlideList { get; }

        
        
        /// <summary>
        /// The slides in the show. Note that this will recreate the slide list and set CurrentSlide to 0.
        /// </summary>
        public TData[] Slides
        {
            get => _slides;
            set
            {
                // The comparison is by reference, so only assigning a different array or null gets
                // past it; changing entries of the same array in place has no effect here, and
                // SetSlideData handles single entries.
                if (_slides == value)
                    return;
                    
                _slides = value;
                
                CreateSlideButtons();
                
                // Re-applies the current index to the new slides; an index past the new length is
                // reset to 0 first, since CreateSlideButtons only resets it to -1 for null or empty
                // arrays.
                if (_slides != null && CurrentSlide.Value >= _slides.Length)
                    CurrentSlide.Value = 0;
                // Called directly with the same old and new index, so the display and the
                // IsCurrent flag pick up the new array's data even when the index number has not
                // changed.
                HandleCurrentSlideValueChanged(CurrentSlide.Value, CurrentSlide.Value);

                UpdateCanScroll();
            }
        }

        public IObservableValue<int> CurrentSlide { get; }

        public SlideShowViewComponent(IDataViewComponent<TData> currentSlideDisplay, 
            VisualElement buttonParent, Button previousButton, Button nextButton, 
            ScrollView slideScrollView, IListViewComponent<TData, TComponent> slideSlideList)
        {
            CurrentSlideDisplay = currentSlideDisplay;
            ButtonParent = buttonParent;
            PreviousButton = previousButton;
            NextButton = nextButton;
            SlideScrollView = slideScrollView;
            SlideList = slideSlideList;

            // Starts at -1 so that no item is current and the display stays empty until slides are
            // assigned.
            CurrentSlide = new ObservableValue<int>(-1);
            CurrentSlide.ValueChanged += HandleCurrentSlideValueChanged;
            PreviousButton.clicked += HandleClickPreviousButton;
            NextButton.clicked += HandleClickNextButton;

            SlideList.ClearItems();
            UpdateCanScroll();

            currentSlideDisplay.Data = default;
        }
        
        private void UpdateCanScroll()
        {
            // For a null array the lifted comparison `null < 2` is false, so the no-scroll class
            // is removed; for an empty or one-item array it is added.
            ButtonParent.SetContainsClass(k_NoScrollClassName, _slides?.Length < 2);
        }

        public void SetSlideData(int index, TData data)
        {
            // Requires Slides to be set and index to lie within both the array and the list,
            // because both are written without a check.
            _slides[index] = data;
            SlideList[index].Data = data;
            if (index == CurrentSlide.Value)
                HandleCurrentSlideValueChanged(index, index);
        }

        private void HandleClickPreviousButton()
        {
            if (_slides is not { Length: >= 2 })
                return;
            
            // Adding Length before subtracting keeps the result non-negative: with 3 slides, 0
            // becomes (0 + 3 - 1) % 3 = 2, and -1 becomes 1.
            CurrentSlide.Value = (CurrentSlide.Value + _slides.Length - 1) % _slides.Length;
            SlideScrollView.ScrollTo(SlideList[CurrentSlide.Value].RootElement);
        }
        
        private void HandleClickNextButton()
        {
            if (_slides is not { Length: >= 2 })
                return;
            
            // With 3 slides, 2 wraps to (2 + 1) % 3 = 0, and the initial -1 steps to 0.
            CurrentSlide.Value = (CurrentSlide.Value + 1) % _slides.Length;
            SlideScrollView.ScrollTo(SlideList[CurrentSlide.Value].RootElement);
        }

        private void HandleCurrentSlideValueChanged(int oldValue, int newValue)
        {
            // The old index may be -1, or may refer to an item that no longer exists after the
            // list was rebuilt, so it is only cleared when it is in range.
            if (oldValue >= 0 && oldValue < SlideList.Count)
                SlideList[oldValue].IsCurrent = false;
            if (newValue == -1)
            {
                CurrentSlideDisplay.Data = default;
                return;
            }
            if (_slides == null || newValue >= _slides.Length)
                throw new ArgumentOutOfRangeException($"Current slide value {newValue} is out of range of slide count.");

            // The previous slide was cleared above; now the new slide is marked current.
            SlideList[newValue].IsCurrent = true;
            CurrentSlideDisplay.Data = _slides[newValue];
        }

        private void CreateSlideButtons()
        {
            if (_slides == null || _slides.Length == 0)
            {
                SlideList.ClearItems();
                CurrentSlide.Value = -1;
                return;
            }

            // Items are only recreated when the count differs; otherwise the existing items are
            // reused and get their data and IsCurrent flag rewritten.
            if (SlideList.Count != _slides.Length)
            {
                SlideList.ClearItems();
                for (var i = 0; i < _slides.Length; i++)
                {
                    // A per-iteration copy of i is captured, so each click handler selects its own
                    // slide rather than the final loop value.
                    int index = i;
                    SlideList.CreateItem(_slides[i]);
                    SlideList[i].IsCurrent = CurrentSlide.Value == i;
                    SlideList[i].Clicked += () => HandleRadioButtonClicked(index);
                }
            }
            else
            {
                for (var i = 0; i < Slides.Length; i++)
                {
                    SlideList[i].IsCurrent = CurrentSlide.Value == i;
                    SlideList[i].Data = _slides[i];
                }
            }
        }

        private void HandleRadioButtonClicked(int index)
        {
            CurrentSlide.Value = index;
        }
    }
}
