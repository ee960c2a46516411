/*
 * Turns timestamps into display text: either a relative age measured against the current UTC time,
 * or an absolute local date.
 */
using System;

namespace Script.UI_Script.Toolkit.Utility
{
    public static class FormattingUtility
    {
        public static string FormatDateAsTimeSince(this DateTime dateTime)
        {
            var timeElapsed = DateTime.UtcNow - dateTime;
            var daysElapsed = timeElapsed.Days;
            // Whole weeks, rounded down: 13 days gives 1 week and falls through to "13 days ago",
            // 14 days gives "2 weeks ago", and 35 days or more gives 5 and prints the date.
            var weeksElapsed = daysElapsed / 7;
            if (weeksElapsed > 4)
                return "on " + FormatDate(dateTime);
            if (weeksElapsed > 1)
                return $"{weeksElapsed} weeks ago";
            if (daysElapsed > 0)
                return $"{timeElapsed.Days} days ago";
            return timeElapsed.Hours > 0 ? $"{timeElapsed.Hours} hours ago" : $"{timeElapsed.Minutes} minutes ago";
        }

        public static string FormatDate(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Utc)
                dateTime = dateTime.ToLocalTime();

            // Example: "Apr 8, 2024, 8:20 PM"
            return dateTime.ToString("MMM d, yyyy, h:mm tt");
        }
    }
}
