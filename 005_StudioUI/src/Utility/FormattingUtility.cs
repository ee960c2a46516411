/*
 * Turns timestamps into short readable strings: relative ones such as "3 days ago", or a local
 * absolute date once the time is more than four weeks past.
 */
using System;

namespace Studio.UI.Utility
{
    public static class FormattingUtility
    {
        public static string FormatDateAsTimeSince(DateTime dateTime)
        {
            // DateTime subtraction ignores Kind, so the result only measures elapsed time
            // correctly when dateTime holds a UTC value.
            TimeSpan diff = DateTime.UtcNow - dateTime;

            int days = diff.Days;
            // Integer division rounds down: 35 days gives 5 weeks and an absolute date, 20 days
            // gives "2 weeks ago", and 10 days gives 1 week, which fails weeks > 1 and falls
            // through to "10 days ago".
            int weeks = days / 7;
            if (weeks > 4)
                return "on " + FormatDate(dateTime);
            if (weeks > 1)
                return $"{weeks} weeks ago";
            if (days > 0)
                return $"{diff.Days} days ago";
            if (diff.Hours > 0)
                return $"{diff.Hours} hours ago";
            return $"{diff.Minutes} minutes ago";
        }

        public static string FormatDate(DateTime dateTime)
        {
            // Only UTC values are shifted to local time, and Local or Unspecified values are
            // printed unchanged, using the current culture's abbreviated month and a 12-hour clock
            // with AM/PM.
            if (dateTime.Kind == DateTimeKind.Utc)
                dateTime = dateTime.ToLocalTime();

            return dateTime.ToString("MMM d, yyyy, h:mm tt");
        }
    }
}
