/*
 * Applies a string value to data passed by reference, returning a bool.
 */
namespace Script.Preference.Framework.Migration
{
    public interface IStringValueMigrator<TData>
    {
        bool Migrate(ref TData data, string stringValue);
    }
}
