/*
 * Contract for the critical notification popup: the data it renders, its web content component,
 * the observable dismiss state and its three click events, plus a Zenject factory that creates
 * instances without arguments.
 */
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Utility;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using IView = Studio.UI.IView;

namespace Script.UI_Script.Toolkit.Views
{
    public interface ICriticalNotificationPopupView : IView, IDataViewComponent<ICriticalNotificationPopupView.InitializationData>
    {
        #region Public interface

        public Studio.UI.Components.IWebContentViewComponent ContentView { get; }
        public IObservableValue<bool> DismissValue { get; }

        /// <summary>
        /// Value type with member-wise equality, so two data values with the same fields compare
        /// equal.
        /// </summary>
        public struct InitializationData: IEquatable<InitializationData>
        {
            public string Title { get; set; }
            public Texture2D Image { get; set; }
            /// <summary>
            /// Kept separate from Image so the view can tell that an image is expected while the
            /// texture is still null; the view uses this to show a spinner.
            /// </summary>
            public bool HasImage { get; set; }
            public string LearnMoreText { get; set; }
            public bool ShowDismissToggle { get; set; }
            public string DismissText { get; set; }
            public string ConfirmText { get; set; }
            public bool ShowUpdateButton { get; set; }
            public string UpdateText { get; set; }
            public bool HasMoreNotifications { get; set; }
            public bool Equals(InitializationData other)
            {
                // Image is compared with the static object.Equals, so two null images count as
                // equal.
                return Title == other.Title && Equals(Image, other.Image) && HasImage == other.HasImage && LearnMoreText == other.LearnMoreText
                       && ShowDismissToggle == other.ShowDismissToggle && DismissText == other.DismissText
                       && ConfirmText == other.ConfirmText && ShowUpdateButton == other.ShowUpdateButton
                       && UpdateText == other.UpdateText && HasMoreNotifications == other.HasMoreNotifications;
            }

            public override bool Equals(object obj) => obj is InitializationData other && Equals(other);

            /// <summary>
            /// Adds the same ten members that Equals compares, which keeps the hashes of equal
            /// values equal.
            /// </summary>
            public override int GetHashCode()
            {
                HashCode hashCode = new HashCode();
                hashCode.Add(Title);
                hashCode.Add(Image);
                hashCode.Add(HasImage);
                hashCode.Add(LearnMoreText);
                hashCode.Add(ShowDismissToggle);
                hashCode.Add(DismissText);
                hashCode.Add(ConfirmText);
                hashCode.Add(ShowUpdateButton);
                hashCode.Add(UpdateText);
                hashCode.Add(HasMoreNotifications);
                return hashCode.ToHashCode();
            }
        }

        public event Action ConfirmButtonClicked;
        public event Action UpdateButtonClicked;
        public event Action LearnMoreLinkClicked;

        /// <summary>
        /// The factory takes no parameters, so Data is assigned after creation.
        /// </summary>
        public class Factory : PlaceholderFactory<ICriticalNotificationPopupView> { }

        #endregion
    }
}
