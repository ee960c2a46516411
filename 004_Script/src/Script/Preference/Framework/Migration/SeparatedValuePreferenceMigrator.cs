/*
 * Reads a legacy preference kept as one delimited string under an old key and gives each piece, by
 * position, to the matching value migrator, which writes it into the data.
 */
using System;
using System.Collections.Generic;

namespace Script.Preference.Framework.Migration
{
    /// <summary>
    /// Migrates a preference from the old format, where values are a string separated by a given <see cref="_separator"/>.
    /// </summary>
    public class SeparatedValuePreferenceMigrator<TData> : IPreferenceMigrator<TData>
    {
        private readonly string _separator;
        private readonly string _oldKey;
        
        private readonly IPreferenceReader _reader;
        private readonly IReadOnlyList<IStringValueMigrator<TData>> _valueMigrators;

        public SeparatedValuePreferenceMigrator(
            string separator,
            string oldKey,
            IReadOnlyList<IStringValueMigrator<TData>> valueMigrators,
            IPreferenceReader reader)
        {
            _oldKey = oldKey;
            _separator = separator;
            _reader = reader;
            _valueMigrators = valueMigrators;
        }

        public bool TryMigrate(in TData data, out TData migratedData)
        {
            string oldValue = _reader.Read(_oldKey);
            // Set before the early return, so the false path still hands back the incoming data.
            migratedData = data;

            // Nothing stored under the old key means nothing to migrate; false tells the caller to
            // keep its own data.
            if (string.IsNullOrWhiteSpace(oldValue))
            {
                return false;
            }

            string[] splitValues = oldValue.Split(_separator);
            // Pieces and migrators pair by index and the loop stops at the shorter list. For
            // example, "1;true;x" split on ";" with two migrators feeds "1" to the first, "true"
            // to the second, and never reads "x". Each migrator's return value is ignored, so the
            // method returns true once any non-blank value was found.
            for (int i = 0; i < splitValues.Length && i < _valueMigrators.Count; i++)
            {
                _valueMigrators[i].Migrate(ref migratedData, splitValues[i]);
            }

            return true;
        }
    }
}
