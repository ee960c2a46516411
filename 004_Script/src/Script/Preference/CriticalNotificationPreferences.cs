/*
 * Keeps the set of critical notification IDs the user has dismissed and answers whether a given ID
 * is dismissed. It trades that set with the preferences framework as a plain data struct through
 * Data, DefaultData and Key. Reading Data copies the set into a new array. Assigning Data replaces
 * the set wholesale, so changes made before a load are overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Preference.Framework;
using UnityEngine;

namespace Script.Preference
{
    public class CriticalNotificationPreferences : ScriptableObject, ICriticalNotificationPreferences, IPreferences<CriticalNotificationPreferencesData>
    {
        public CriticalNotificationPreferencesData Data
        {
            get =>
                new()
                {
                    DismissedCriticalNotifications = _dismissedCriticalNotifications.ToArray()
                };

            // A null array in the incoming data becomes an empty set, so the field is never null,
            // and duplicate IDs in the array collapse into one entry.
            set => _dismissedCriticalNotifications = value.DismissedCriticalNotifications != null
                ? new HashSet<string>(value.DismissedCriticalNotifications)
                : new HashSet<string>();
        }

        public CriticalNotificationPreferencesData DefaultData =>
            new()
            {
                DismissedCriticalNotifications = Array.Empty<string>()
            };

        public string Key => typeof(CriticalNotificationPreferences).FullName;

        private HashSet<string> _dismissedCriticalNotifications = new HashSet<string>();

        public bool IsCriticalNotificationDismissed(string notificationId)
        {
            return _dismissedCriticalNotifications.Contains(notificationId);
        }

        public void SetCriticalNotificationDismissed(string notificationId, bool dismissed)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                throw new ArgumentException("Notification ID cannot be null or empty.", nameof(notificationId));
            }
            
            // Adding an ID that is already dismissed, or removing one that is absent, leaves the
            // set unchanged.
            if (dismissed)
            {
                _dismissedCriticalNotifications.Add(notificationId);
            }
            else
            {
                _dismissedCriticalNotifications.Remove(notificationId);
            }
        }
    }

    public struct CriticalNotificationPreferencesData
    {
        public string[] DismissedCriticalNotifications { get; set; }
    }
}
