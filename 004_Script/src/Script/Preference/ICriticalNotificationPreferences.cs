/*
 * Preference contract recording, per notification id, whether a critical notification was
 * dismissed.
 */
using Script.Preference.Framework;

namespace Script.Preference
{
    public interface ICriticalNotificationPreferences : IPreferences<CriticalNotificationPreferencesData>
    {
        public bool IsCriticalNotificationDismissed(string notificationId);
        public void SetCriticalNotificationDismissed(string notificationId, bool dismissed);
    }
}
