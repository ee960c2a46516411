/*
 * Shows a view for each notification the feedback service raises and routes the user's answer back
 * to it. The constructor subscribes to NotificationReadyToShow, and Dispose unsubscribes and
 * cancels a shared token. Showing waits the notification's delay, then creates the view straight
 * away. A confirmation image, if any, is downloaded afterwards and assigned to the already-open
 * view. Cancelling the token ends pending delays, and view callbacks that arrive after disposal
 * throw rather than reach the service.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Supports;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using UnityEngine;

namespace Script.Services {
	public class FeedbackNotificationViewService : IDisposable {
		private readonly IViewStack _viewStack;
		private readonly IFeedbackNotificationView.Factory _feedbackNotificationViewFactory;
		private readonly IWebCache<Texture2D> _imageCache;
		private readonly IFeedbackNotificationService _feedbackNotificationService;
		private readonly CancellationTokenSource _cancellationTokenSource;

		public FeedbackNotificationViewService(
			IViewStack viewStack,
			IFeedbackNotificationView.Factory feedbackNotificationViewFactory,
			IWebCache<Texture2D> imageCache,
			IFeedbackNotificationService feedbackNotificationService) {
			_viewStack = viewStack;
			_feedbackNotificationViewFactory = feedbackNotificationViewFactory;
			_imageCache = imageCache;
			_feedbackNotificationService = feedbackNotificationService;
			_cancellationTokenSource = new CancellationTokenSource();
			
			// Subscribing in the constructor means notifications raised at any time after
			// construction are handled, until Dispose detaches it.
			_feedbackNotificationService.NotificationReadyToShow += HandleNotificationReadyToShow;
		}

		public void Dispose() {
			_feedbackNotificationService.NotificationReadyToShow -= HandleNotificationReadyToShow;
			// Cancels any delays still waiting so no view is created after disposal.
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource.Dispose();
		}

		private void HandleNotificationReadyToShow(FeedbackNotification notification) {
			ShowFeedbackNotificationAsync(notification, _cancellationTokenSource.Token).Forget();
		}

		private async UniTask ShowFeedbackNotificationAsync(FeedbackNotification notification, CancellationToken cancellationToken) {
			// ShowDelay is in seconds; zero or negative shows the view without waiting.
			if (notification.ShowDelay > 0) {
				await UniTask.Delay(TimeSpan.FromSeconds(notification.ShowDelay), false, PlayerLoopTiming.Update, cancellationToken);
			}
			
			bool hasConfirmationImage = !string.IsNullOrEmpty(notification.ConfirmationImageUrl);

			var initData = new IFeedbackNotificationView.InitializationData {
				Title = notification.Title,
				Prompt = notification.Prompt,
				ConfirmText = notification.ConfirmText,
				DismissText = notification.DismissText,
				ConfirmationTitle = notification.ConfirmationTitle,
				ConfirmationText = notification.ConfirmationText,
				HasConfirmationImage = hasConfirmationImage,
				ConfirmationImage = null,
			};
			
			IFeedbackNotificationView view = _feedbackNotificationViewFactory.Create(initData);
			view.Confirmed += (rating) => HandleFeedbackNotificationConfirmed(notification, rating);
			view.Dismissed += () => HandleFeedbackNotificationDismissed(notification);

			// The download happens after the view exists, so a slow image does not delay the
			// prompt.
			if (hasConfirmationImage) {
				Texture2D image = await _imageCache.GetOrDownload(notification.ConfirmationImageUrl);
				view.ConfirmationImage = image;
			}
		}

		private void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating) {
			// Throws once the service is disposed, so a view outliving it cannot update
			// preferences.
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
			_feedbackNotificationService.HandleFeedbackNotificationConfirmed(notification, rating);
		}

		private void HandleFeedbackNotificationDismissed(FeedbackNotification notification) {
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
			_feedbackNotificationService.HandleFeedbackNotificationDismissed(notification);
		}
	}
}
