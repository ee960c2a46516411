using System;

namespace Script.Supports
{
    public static class ReadOnlySpanExtensions
    {
        /// <summary>
        /// True for an empty span or one holding only white space.
        /// </summary>
        public static bool IsEmptyOrNull(this ReadOnlySpan<char> span)
        {
            return span.IsEmpty || span.IsWhiteSpace();
        }
    }
}
