/*
 * Plain carrier for FeedbackNotificationPreferences.Data; any member may be null, which the Data
 * setter treats as empty.
 */
using System.Collections.Generic;

namespace Script.Preference
{
	public struct FeedbackNotificationPreferencesData
	{
		public string[] ConfirmedFeedbackNotifications { get; set; }
		public Dictionary<string, int> FeedbackNotificationDismissedCount { get; set; }
		public Dictionary<string, int> FeatureUsesForFeedbackNotification { get; set; }
	}
}
