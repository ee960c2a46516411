/*
 * Turns one string from a legacy preference into a typed value and stores it in the data through a
 * setter delegate. The abstract base runs the parse-then-set step. Each subclass only supplies
 * TryParse for its target type: int, float, bool, a string passed through unchanged, a Color via
 * the colour utility, or an enum struct.
 */
using System;

namespace Script.Preference.Framework.Migration
{
    /// <summary>
    /// Migrates a string property value to a value property using the given <see cref="_setter"/>.
    /// </summary>
    public abstract class StringToValueMigrator<TData, TValue> : IStringValueMigrator<TData>
    {
        private readonly SetValueDelegate<TData, TValue> _setter;

        /// <summary>
        /// Returns false when the string does not hold a valid value of TValue; value is then not
        /// used.
        /// </summary>
        protected abstract bool TryParse(string str, out TValue value);

        protected StringToValueMigrator(SetValueDelegate<TData, TValue> setter)
        {
            _setter = setter;
        }

        public bool Migrate(ref TData data, string stringValue)
        {
            // On a failed parse the setter never runs, so data comes back exactly as it went in.
            if (!TryParse(stringValue, out TValue value))
            {
                return false;
            }
            
            // data is passed by ref, so the setter can assign into a value-type TData and the
            // caller sees the change.
            _setter(ref data, value);
            return true;
        }
    }

    /// <inheritdoc />
    public class StringToIntMigrator<TData> : StringToValueMigrator<TData, int>
    {
        public StringToIntMigrator(SetValueDelegate<TData, int> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out int value)
        {
            // Uses the current culture's number format; surrounding whitespace is allowed, but
            // "1.0" fails.
            return int.TryParse(str, out value);
        }
    }
    
    /// <inheritdoc />
    public class StringToFloatMigrator<TData> : StringToValueMigrator<TData, float>
    {
        public StringToFloatMigrator(SetValueDelegate<TData, float> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out float value)
        {
            // Parsing follows the current culture, so the same string, such as "1.5", can read
            // differently on machines with different decimal separators.
            return float.TryParse(str, out value);
        }
    }
    
    /// <inheritdoc />
    public class StringToBoolMigrator<TData> : StringToValueMigrator<TData, bool>
    {
        public StringToBoolMigrator(SetValueDelegate<TData, bool> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out bool value)
        {
            // Accepts "true" or "false" in any letter case, with surrounding whitespace; "1" and
            // "yes" fail.
            return bool.TryParse(str, out value);
        }
    }
    
    // No-op migrator when the source type is string and the destination prop is a string
    public class StringNoopMigrator<TData> : StringToValueMigrator<TData,string>
    {

        public StringNoopMigrator(SetValueDelegate<TData, string> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out string value)
        {
            // Always succeeds, so the setter also receives empty or whitespace strings.
            value = str;
            return true;
        }
    }

    /// <inheritdoc />
    public class StringToColorMigrator<TData> : StringToValueMigrator<TData, UnityEngine.Color>
    {
        public StringToColorMigrator(SetValueDelegate<TData, UnityEngine.Color> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out UnityEngine.Color value)
        {
            // Success is whatever the colour utility reports for the string.
            return MyColorUtil.TryParseStringToColor(str, out value);
        }
    }

    /// <inheritdoc />
    public class StringToEnumMigrator<TData, TValue> : StringToValueMigrator<TData, TValue> where TValue : struct
    {
        public StringToEnumMigrator(SetValueDelegate<TData, TValue> setter) : base(setter)
        {
        }

        protected override bool TryParse(string str, out TValue value)
        {
            // Case-sensitive name match; numeric strings also parse, even for numbers that no enum
            // member defines.
            return Enum.TryParse(str, out value);
        }
    }
}
