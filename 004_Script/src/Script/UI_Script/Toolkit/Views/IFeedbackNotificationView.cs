/*
 * Contract for the feedback rating view: its data, a settable confirmation image, events for a
 * confirmed rating and a dismissal, and a Zenject factory that passes InitializationData in at
 * creation.
 */
using Studio.UI;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using IView = Studio.UI.IView;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IFeedbackNotificationView : IView, IDataViewComponent<IFeedbackNotificationView.InitializationData>
    {
        #region Public interface

        public Texture2D ConfirmationImage { get; set; }

        /// <summary>
        /// Unlike the critical popup's data, this struct declares no custom equality.
        /// </summary>
        public struct InitializationData
        {
            public string Title { get; set; }
            public string Prompt { get; set; }
            public string ConfirmText { get; set; }
            public string DismissText { get; set; }
            public string ConfirmationTitle { get; set; }
            public string ConfirmationText { get; set; }
            public bool HasConfirmationImage { get; set; }
            public Texture2D ConfirmationImage { get; set; }
        }

        /// <summary>
        /// Carries the star rating that was selected when Confirm was clicked.
        /// </summary>
        public event Action<int> Confirmed;
        public event Action Dismissed;

        public class Factory : PlaceholderFactory<IFeedbackNotificationView.InitializationData, IFeedbackNotificationView> { }

        #endregion
    }
}
