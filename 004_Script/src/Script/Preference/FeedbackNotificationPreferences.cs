/*
 * Keeps per-notification feedback state in a ScriptableObject: which notification ids are
 * confirmed, how often each was dismissed, and how often its feature was used. Data converts the
 * three collections to and from FeedbackNotificationPreferencesData, copying in both directions so
 * callers never share the live collections, and DefaultData supplies the empty state. The get and
 * set methods read and write single entries, and Key is the type's full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.Preference
{
	public class FeedbackNotificationPreferences : ScriptableObject, IFeedbackNotificationPreferences
	{
		public FeedbackNotificationPreferencesData Data
		{
			get
			{
				return new FeedbackNotificationPreferencesData
				{
					ConfirmedFeedbackNotifications = _confirmedFeedbackNotifications.ToArray(),
					FeedbackNotificationDismissedCount = new Dictionary<string, int>(_feedbackNotificationDismissedCount),
					FeatureUsesForFeedbackNotification = new Dictionary<string, int>(_featureUsesForFeedbackNotification)
				};
			}
			set
			{
				// A null collection in the incoming data becomes an empty one, so later lookups
				// never meet null.
				_confirmedFeedbackNotifications = value.ConfirmedFeedbackNotifications != null
					? new HashSet<string>(value.ConfirmedFeedbackNotifications)
					: new HashSet<string>();
				_feedbackNotificationDismissedCount = value.FeedbackNotificationDismissedCount != null
					? new Dictionary<string, int>(value.FeedbackNotificationDismissedCount)
					: new Dictionary<string, int>();
				_featureUsesForFeedbackNotification = value.FeatureUsesForFeedbackNotification != null
					? new Dictionary<string, int>(value.FeatureUsesForFeedbackNotification)
					: new Dictionary<string, int>();
			}
		}

		public FeedbackNotificationPreferencesData DefaultData => new()
			{ ConfirmedFeedbackNotifications = Array.Empty<string>(), FeedbackNotificationDismissedCount = new Dictionary<string, int>(), FeatureUsesForFeedbackNotification = new Dictionary<string, int>() };
		
		/// <summary>
		/// The full type name, so every instance reports the same key.
		/// </summary>
		public string Key => typeof(FeedbackNotificationPreferences).FullName;

		#region "UI Backend"

		public bool IsFeedbackNotificationConfirmed(string notificationId)
		{
			// Only ids added with confirmed set to true return true; an id never seen returns
			// false.
			return _confirmedFeedbackNotifications.Contains(notificationId);
		}

		public void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed)
		{
			if (string.IsNullOrEmpty(notificationId))
			{
				throw new ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
			}

			// Adding an id that is already confirmed, or removing one that is not there, changes
			// nothing.
			if (confirmed)
			{
				_confirmedFeedbackNotifications.Add(notificationId);
				return;
			}

			_confirmedFeedbackNotifications.Remove(notificationId);
		}

		public int GetTimesFeedbackNotificationDismissed(string notificationId)
		{
			// Ids that were never set read as 0; a null id throws from the dictionary, since only
			// the setters check for null or empty.
			return _feedbackNotificationDismissedCount.GetValueOrDefault(notificationId, 0);
		}

		public void SetTimesFeedbackNotificationDismissed(string notificationId, int value)
		{
			if (string.IsNullOrEmpty(notificationId))
			{
				throw new ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
			}

			// Stores the value as given, replacing any earlier count.
			_feedbackNotificationDismissedCount[notificationId] = value;
		}

		public int GetFeatureUsesForFeedbackNotification(string notificationId)
		{
			return _featureUsesForFeedbackNotification.GetValueOrDefault(notificationId, 0);
		}

		public void SetFeatureUsesForFeedbackNotification(string notificationId, int value)
		{
			if (string.IsNullOrEmpty(notificationId))
			{
				throw new ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
			}

			_featureUsesForFeedbackNotification[notificationId] = value;
		}

		#endregion

		#region "Private fields"
		/// <summary>
		/// These start empty so the methods work before Data is ever assigned.
		/// </summary>
		private HashSet<string> _confirmedFeedbackNotifications = new ();
		private Dictionary<string, int> _feedbackNotificationDismissedCount = new ();
		private Dictionary<string, int> _featureUsesForFeedbackNotification = new ();
		#endregion
		
	}
}
