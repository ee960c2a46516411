/*
 * Turns server-defined feedback prompts into per-feature-tag lists and raises
 * NotificationReadyToShow when a tagged feature has been used often enough. Initialize starts an
 * async load that fetches the notifications, drops confirmed, exhausted or unknown-tag entries,
 * and groups the rest by tag. It also subscribes to FeatureTagActivatedSignal. Each signal waits
 * for that load before counting a use. Confirm and dismiss callbacks write counters to preferences
 * and may remove a notification from its list. Those counters also drive the load-time filter, so
 * the outcome carries over to later sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services.Info;
using Script.StudioZenject.Signals;
using Script.Supports;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using UnityEngine;
using Zenject;

namespace Script.Services {
	public class FeedbackNotificationService : IFeedbackNotificationService, IInitializable, IDisposable {
		public event Action<FeedbackNotification> NotificationReadyToShow;

		private readonly IAppVersionService _appVersionService;
		private readonly ISystemInfoService _systemInfoService;
		private readonly IContentAPI _contentAPI;
		private readonly IFeedbackNotificationPreferences _notificationPreferences;
		private readonly IStudioAnalyticsService _studioAnalyticsService;
		private readonly SignalBus _signalBus;

		/// <summary>
		/// Completed when loading finishes, or cancelled if it throws; signal handlers await it so
		/// early signals are held back instead of seeing an empty dictionary.
		/// </summary>
		private readonly UniTaskCompletionSource _initializationCompletionSource = new();
		private readonly Dictionary<StudioFeatureTag, List<FeedbackNotification>> _notificationsByFeatureTag = new();

		/// <summary>
		/// Limits the event to at most one raise per session, across all tags.
		/// </summary>
		private bool _hasShownNotificationThisSession = false;

		public FeedbackNotificationService(
			IAppVersionService appVersionService,
			ISystemInfoService systemInfoService,
			IContentAPI contentAPI,
			IFeedbackNotificationPreferences notificationPreferences,
			IStudioAnalyticsService studioAnalyticsService,
			SignalBus signalBus) {
			_appVersionService = appVersionService;
			_systemInfoService = systemInfoService;
			_contentAPI = contentAPI;
			_notificationPreferences = notificationPreferences;
			_studioAnalyticsService = studioAnalyticsService;
			_signalBus = signalBus;
		}

		/// <summary>
		/// The load is not awaited, so signals can arrive before it ends; they queue on the
		/// completion source.
		/// </summary>
		public void Initialize() {
			InitializeAsync().Forget();

			_signalBus.Subscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);
			_hasShownNotificationThisSession = false;
		}

		public void Dispose() {
			_signalBus.TryUnsubscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);
		}

		private void HandleFeatureTagActivatedSignal(FeatureTagActivatedSignal signal) {
			HandleFeatureTagActivatedSignalAsync(signal).Forget();
		}

		private async UniTask HandleFeatureTagActivatedSignalAsync(FeatureTagActivatedSignal signal) {
			// The time is taken before awaiting initialization, so cooldowns are measured from
			// when the feature was used, not from when loading finished.
			DateTime timeOfSignal = DateTime.UtcNow;
			
			// If loading failed, the task is cancelled and this handler ends here.
			await _initializationCompletionSource.Task;
			
			if (!_notificationsByFeatureTag.TryGetValue(signal.FeatureTag, out var notifications) || notifications.Count == 0) {
				return;
			}

			// Every notification on the tag is counted, even after one has been shown, so the
			// others build up uses toward a later session.
			for (int i = 0; i < notifications.Count; i++) {
				var notification = notifications[i];
				var activationCooldown = notification.ActivationCooldown;

				// A signal inside the cooldown since the last counted use is ignored; for example,
				// with a one-hour cooldown, a second use 20 minutes later adds nothing.
				if (timeOfSignal - notification.LastActivation < activationCooldown) {
					continue;
				}

				string notificationId = notification.Id;

				int uses = _notificationPreferences.GetFeatureUsesForFeedbackNotification(notificationId);
				uses++;
				_notificationPreferences.SetFeatureUsesForFeedbackNotification(notificationId, uses);
			
				notification.LastActivation = timeOfSignal;

				// With MinUses 3, the third counted use raises the stored count to 3. That use
				// shows the notification if nothing has been shown yet this session.
				if (uses >= notification.MinUses) {
					// Only show one notification this session, the rest are a candidate for the next session
					if (!_hasShownNotificationThisSession) {
						_hasShownNotificationThisSession = true;
						NotificationReadyToShow?.Invoke(notification);						
					}
				}
			}
		}

		/// <summary>
		/// Marking the notification as confirmed keeps FilterNotification from loading it again;
		/// the use count is cleared too.
		/// </summary>
		public void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating) {
			_notificationPreferences.SetFeedbackNotificationConfirmed(notification.Id, true);
			_notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);

			SubmitRating(notification, rating);
			RemoveNotification(notification);
		}

		/// <summary>
		/// Each dismissal resets the use count, so the notification must again reach MinUses before
		/// it reappears.
		/// </summary>
		public void HandleFeedbackNotificationDismissed(FeedbackNotification notification) {
			int timesDismissed = _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id);
			timesDismissed++;
			_notificationPreferences.SetTimesFeedbackNotificationDismissed(notification.Id, timesDismissed);
			_notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);
			
			// A negative MaxAppearances means no limit. With MaxAppearances 2, the second
			// dismissal removes the notification for this session, and the stored count filters it
			// out on later loads.
			if (notification.MaxAppearances >= 0 && timesDismissed >= notification.MaxAppearances) {
				RemoveNotification(notification);
			}
		}

		private void RemoveNotification(FeedbackNotification notification) {
			if (_notificationsByFeatureTag.TryGetValue(notification.FeatureTag, out var notifications)) {
				notifications.Remove(notification);
			}
		}

		private void SubmitRating(FeedbackNotification notification, int rating) {
			_studioAnalyticsService.ReportAnalyticsEvent(new FeedbackNotificationSubmittedAnalyticsEvent(
				notification.Id,
				notification.FeatureTag.ToString(),
				rating));
		}

		/// <summary>
		/// Any exception, including the unsupported-OS throw during loading, is logged and cancels
		/// the completion source rather than escaping the forgotten task.
		/// </summary>
		private async UniTask InitializeAsync() {
			try {
				List<FeedbackNotification> notifications = (await LoadFeedbackNotificationsAsync())
					.Where(FilterNotification)
					.Select(FeedbackNotification.Map)
					.ToList();

				// Clears any previous contents so the grouping reflects only this load.
				_notificationsByFeatureTag.Clear();

				foreach (var notification in notifications) {
					if (!_notificationsByFeatureTag.TryGetValue(notification.FeatureTag, out var list)) {
						list = new List<FeedbackNotification>();
						_notificationsByFeatureTag.Add(notification.FeatureTag, list);
					}
					
					list.Add(notification);
				}

				_initializationCompletionSource.TrySetResult();
			} catch (Exception ex) {
				Debug.LogException(ex);
				_initializationCompletionSource.TrySetCanceled();
			}
		}

		/// <summary>
		/// Sends the app type, version, OS and OS version so the server can pick matching
		/// notifications; the language is fixed to "en".
		/// </summary>
		private async UniTask<List<FeedbackNotificationDTO>> LoadFeedbackNotificationsAsync() {
			var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Production;
			var appVersion = _appVersionService.AppVersion.ToString();
			var osType = _systemInfoService.OSType switch {
				OSType.MacOS => OSTypeDTO.MacOS,
				OSType.Win32 => OSTypeDTO.Win32,
				OSType.Win64 => OSTypeDTO.Win64,
				_ => throw new NotSupportedException("Unsupported OS"),
			};
			string osVersion = _systemInfoService.OSVersion;
			APIResponse<FeedbackNotificationsResponseDTO> feedbackNotificationResponse = await _contentAPI.GetFeedbackNotificationsAsync(
				appType,
				appVersion,
				osType,
				osVersion,
				"en");

			// A non-OK response is logged and treated as an empty list, so initialization still
			// completes and signals simply find nothing.
			if (feedbackNotificationResponse.StatusCode != System.Net.HttpStatusCode.OK) {
				Debug.LogError($"Failed to load feedback notifications: {feedbackNotificationResponse.StatusCode} ({feedbackNotificationResponse.ErrorText})");
				return new List<FeedbackNotificationDTO>();
			}
			
			return feedbackNotificationResponse.Data?.FeedbackNotifications ?? new List<FeedbackNotificationDTO>();
		}
		
		/// <summary>
		/// Applies the same confirmed and dismissal-limit rules that the confirm and dismiss
		/// handlers enforce, and drops tags that do not parse as a StudioFeatureTag, since grouping
		/// needs the enum value.
		/// </summary>
		private bool FilterNotification(FeedbackNotificationDTO notification) {
			if (_notificationPreferences.IsFeedbackNotificationConfirmed(notification.Id)) {
				return false;
			}

			if (notification.MaxAppearances >= 0
				&& _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id) >= notification.MaxAppearances) {
				return false;
			}

			if (!Enum.TryParse(notification.FeatureTag, out StudioFeatureTag _)) {
				return false;
			}

			return true;
		}
	}
}
