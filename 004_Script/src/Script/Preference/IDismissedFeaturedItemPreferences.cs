/*
 * Checks and records dismissal of featured items by name; ItemDismissed carries a string.
 */
using System;

namespace Script.Preference
{
    public interface IDismissedFeaturedItemPreferences
    {
        bool IsDismissed(string itemName);
        void Dismiss(string itemName);
        event Action<string> ItemDismissed;
    }
}
