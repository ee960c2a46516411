/*
 * TryMigrate returns a bool and outputs migrated data from the input.
 */
namespace Script.Preference.Framework.Migration
{
    public interface IPreferenceMigrator<T>
    {
        bool TryMigrate(in T data, out T migratedData);
    }
}
