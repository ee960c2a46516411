/*
 * Slide show holding slide data and an observable current index, plus slide views with a current
 * flag and a click event.
 */
using System;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ISlideShowViewComponent<TData>
    {
        TData[] Slides { get; set; }
        IObservableValue<int> CurrentSlide { get; }

        void SetSlideData(int index, TData value);
    }

    public interface ISlideViewComponent
    {
        bool IsCurrent { get; set; }

        event Action Clicked;
    }
}
