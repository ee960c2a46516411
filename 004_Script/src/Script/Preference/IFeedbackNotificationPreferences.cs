/*
 * Preference contract keeping three values per feedback notification id: whether it was confirmed,
 * how many times it was dismissed, and a count of feature uses. Each value has its own getter and
 * setter.
 */
using Script.Preference.Framework;
using Script.Supports;
using UnityEngine;
using Zenject;

namespace Script.Preference
{
    public interface IFeedbackNotificationPreferences : IPreferences<FeedbackNotificationPreferencesData>
    {
        public bool IsFeedbackNotificationConfirmed(string notificationId);
        public void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed);

        public int GetTimesFeedbackNotificationDismissed(string notificationId);
        public void SetTimesFeedbackNotificationDismissed(string notificationId, int value);

        public int GetFeatureUsesForFeedbackNotification(string notificationId);
        public void SetFeatureUsesForFeedbackNotification(string notificationId, int value);
    }
}
