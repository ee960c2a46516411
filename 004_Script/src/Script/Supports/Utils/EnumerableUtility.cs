/*
 * Returns the first element of a sequence without throwing: a null or empty sequence gives false
 * with result set to default, and otherwise only one element is enumerated.
 */
using System.Collections.Generic;

namespace Script.Supports.Utils
{
    public static class EnumerableUtility
    {
        public static bool TryGetFirst<T>(this IEnumerable<T> enumerable, out T result)
        {
            result = default;
            if (enumerable == null) return false;
            foreach (var item in enumerable)
            {
                result = item;
                return true;
            }
            return false;
        }
    }
}
