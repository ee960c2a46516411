/*
 * Drives the critical notification popup. The factory supplies a notification and a view. The
 * constructor subscribes to the view's events, fills the view data from the notification,
 * substituting placeholder text for any empty field, renders the content as HTML and starts
 * loading the image in the background. Confirm closes the view and dismisses the notification
 * through the service when the dismiss toggle is on. Update raises UpdateRequested and then
 * closes. Closing the view cancels the token, so a late image download is not written into it.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using System;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public interface ICriticalNotificationController
    {
        public struct InitializationData
        {
            public CriticalNotification Notification { get; set; }
            public bool HasMoreNotifications { get; set; }
        }

        public class Factory : PlaceholderFactory<InitializationData, ICriticalNotificationController> { }

        ICriticalNotificationPopupView View { get; }

        event Action UpdateRequested;
    }

    public class CriticalNotificationController : ICriticalNotificationController
    {
        /// <summary>
        /// Fallbacks used whenever the matching notification field is null or empty, e.g. a null
        /// LinkTitle shows "Learn more".
        /// </summary>
        public const string PlaceholderContent = "<p>No content has been configured for this notification.</p>";
        public const string PlaceholderLearnMoreText = "Learn more";
        public const string PlaceholderDismissText = "Don't show again";
        public const string PlaceholderConfirmText = "Confirm";
        public const string PlaceholderUpdateText = "Update";

        public event Action UpdateRequested;

        public ICriticalNotificationPopupView View { get; }

        private readonly CriticalNotification _notification;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ICriticalNotificationService _notificationService;
        private readonly IURLOpener _urlOpener;

        /// <summary>
        /// Owned by this controller and cancelled only when the view closes; it guards the image
        /// update.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public CriticalNotificationController(
            ICriticalNotificationController.InitializationData data,
            ICriticalNotificationPopupView view,
            IWebCache<Texture2D> textureCache,
            ICriticalNotificationService notificationService,
            IURLOpener urlOpener)
        {
            _notification = data.Notification;
            View = view;
            _textureCache = textureCache;
            _notificationService = notificationService;
            _urlOpener = urlOpener;

            _cancellationTokenSource = new CancellationTokenSource();

            // Subscribe to view events
            View.Closed += HandleViewClosed;
            View.LearnMoreLinkClicked += HandleLearnMoreLinkClicked;
            View.ConfirmButtonClicked += HandleConfirmButtonClicked;
            View.UpdateButtonClicked += HandleUpdateButtonClicked;

            // Initialize the view state
            View.Data = new ICriticalNotificationPopupView.InitializationData
            {
                Title = _notification.Title,
                Image = null, // Image is loaded separately and will be set afterward
                HasImage = !string.IsNullOrEmpty(_notification.ImageUrl),
                LearnMoreText = string.IsNullOrEmpty(_notification.LinkTitle) ? PlaceholderLearnMoreText : _notification.LinkTitle,
                ShowDismissToggle = _notification.EnableDismiss,
                DismissText = string.IsNullOrEmpty(_notification.DismissText) ? PlaceholderDismissText : _notification.DismissText,
                ConfirmText = string.IsNullOrEmpty(_notification.ConfirmText) ? PlaceholderConfirmText : _notification.ConfirmText,
                ShowUpdateButton = _notification.EnableUpdate,
                UpdateText = string.IsNullOrEmpty(_notification.UpdateText) ? PlaceholderUpdateText : _notification.UpdateText,
                HasMoreNotifications = data.HasMoreNotifications,
            };

            // Clearing first keeps previously added HTML from accumulating ahead of this
            // notification's content.
            View.ContentView.Clear();
            if (!string.IsNullOrEmpty(_notification.Content))
            {
                View.ContentView.AddHTML(_notification.Content);
            }
            else
            {
                View.ContentView.AddHTML(PlaceholderContent);
            }

            // Fire-and-forget: the load is not awaited, so the constructor returns before the
            // image arrives, and cancellation surfaces inside the forgotten task.
            UpdateImage(_cancellationTokenSource.Token).Forget();
        }

        private void HandleViewClosed()
        {
            // Cancel all pending operations
            _cancellationTokenSource.Cancel();
        }

        private void HandleLearnMoreLinkClicked()
        {
            // The LinkUrl is passed unchanged.
            _urlOpener.OpenURL(_notification.LinkUrl);
        }

        private void HandleConfirmButtonClicked()
        {
            // The dismiss toggle is read after Close; dismissal happens only when its value is
            // true, otherwise the popup just closes.
            View.Close();

            if (View.DismissValue.Value)
            {
                // Dismiss the notification
                _notificationService.DismissCriticalNotification(_notification);
            }
        }

        private void HandleUpdateButtonClicked()
        {
            // Subscribers run before the view is closed.
            UpdateRequested?.Invoke();
            View.Close();
        }

        private async UniTask UpdateImage(CancellationToken token)
        {
            // Matches HasImage: an empty ImageUrl means no load, and the image stays null.
            if (string.IsNullOrEmpty(_notification.ImageUrl))
            {
                return;
            }

            // Update the image later when it has been downloaded
            var result = await _textureCache.GetOrDownload(_notification.ImageUrl);
            // The download itself is not cancelled; the check only stops the result from reaching
            // a view that has closed meanwhile.
            token.ThrowIfCancellationRequested();

            // Read, change Image, then assign back, so the view gets a full Data value with its
            // other fields kept.
            var data = View.Data;
            data.Image = result;
            View.Data = data;
        }
    }
}
