/*
 * String value migrator that leaves the data unchanged and reports success, handed out as one
 * lazily created instance per closed TData.
 */
namespace Script.Preference.Framework.Migration
{
    public class IgnoreMigrator<TData> : IStringValueMigrator<TData>
    {
        private static IgnoreMigrator<TData> _instance = null;

        public bool Migrate(ref TData data, string stringValue)
        {
            return true;
        }

        public static IgnoreMigrator<TData> Instance =>
            _instance ?? (_instance = new IgnoreMigrator<TData>());
        
    }
}
