/*
 * Raises NotificationReadyToShow with a feedback notification, and accepts the outcome: confirmed
 * with a rating, or dismissed.
 */
using System;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Zenject;

namespace Script.Services
{
	public interface IFeedbackNotificationService
	{
		public event Action<FeedbackNotification> NotificationReadyToShow;
		public void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating);
		public void HandleFeedbackNotificationDismissed(FeedbackNotification notification);
	}
}
