/*
 * Keeps the set of item names the user has dismissed and exposes it as a string array, so the
 * preference framework can load and save it. It raises ItemDismissed for each name that becomes
 * dismissed, whether through Dismiss or by assigning Data.
 */
using System;
using Script.Preference.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Script.Preference
{
    public class DismissedFeaturedItemPreferences : IDismissedFeaturedItemPreferences, IPreferences<string[]>
    {
        private HashSet<string> _dismissedItems = new HashSet<string>();

        public string[] Data
        {
            get
            {
                return _dismissedItems.ToArray();
            }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                // Assigning an empty array while the set is already empty changes nothing, so the
                // setter returns before building a new set.
                if (value.Length == 0 && _dismissedItems.Count == 0) return;

                // The old set is kept only so the loop can tell which names are new; duplicate
                // names in value collapse into one entry.
                var existingItems = _dismissedItems;
                _dismissedItems = new HashSet<string>(value);

                // Dispatch ItemDismissed for the ones that are new
                foreach (string item in _dismissedItems)
                {
                    // Example: old set {a}, assigned [a, b], raises ItemDismissed only for b;
                    // names missing from the new array are dropped with no event.
                    if (!existingItems.Contains(item))
                    {
                        ItemDismissed?.Invoke(item);
                    }
                }
            }
        }

        public string[] DefaultData => Array.Empty<string>();

        public string Key => typeof(DismissedFeaturedItemPreferences).FullName!;

        public event Action<string>? ItemDismissed;

        public bool IsDismissed(string itemName)
        {
            return _dismissedItems.Contains(itemName);
        }

        public void Dismiss(string itemName)
        {
            _dismissedItems.Add(itemName);
            // The event fires even when the name was already in the set, because the result of Add
            // is not checked.
            ItemDismissed?.Invoke(itemName);
        }
    }
}
