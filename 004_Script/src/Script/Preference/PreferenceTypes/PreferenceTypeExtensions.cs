/*
 * Toggle flips a bool preference by assigning its Value, so the setter's change notifications run.
 */
using Newtonsoft.Json;
using Script.Preference.Framework;

namespace Script.Preference.PreferenceTypes
{
    public static class PreferenceTypeExtensions
    {
        public static void Toggle(this IPreference<bool> preference)
        {
            preference.Value = !preference.Value;
        }
    }
}
