/*
 * Turns values into strings and back; Deserialize also receives the current value, possibly null.
 */
using JetBrains.Annotations;

namespace Script.Preference.Framework
{
    public interface IPreferenceSerializer
    {
        string Serialize<T>([NoEnumeration] in T value);
        T Deserialize<T>(string value, [CanBeNull] [NoEnumeration] in T currentValue);
    }
}
