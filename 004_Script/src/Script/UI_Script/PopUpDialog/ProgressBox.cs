/*
 * Declares the overlay panel choices and a progress box that exposes state, counts and text,
 * updated through setProgressInfo with or without text.
 */
using UnityEngine;

namespace Script.UI_Script.PopUpDialog
{
    public enum PanelForOverlayT { PanelForOverlay, PanelForOverlayDepth1 };

    public interface IProgressBox
    {
        ProgressBoxStateT State { get; }
        /// <summary>
        /// The counts are exposed as long, while setProgressInfo takes int.
        /// </summary>
        long TotalCount { get; }
        long CurrentCount { get; }
        string Text { get; }

        void setProgressInfo(int inputProgressNum, int inputTotalNum, string textInfo);
        void setProgressInfo(int inputProgressNum, int inputTotalNum);
    }
}
