/*
 * Writes a value into data passed by reference, so struct changes reach the caller.
 */
namespace Script.Preference.Framework.Migration
{
    public delegate void SetValueDelegate<TData, in TValue>(ref TData data, TValue value);
}
