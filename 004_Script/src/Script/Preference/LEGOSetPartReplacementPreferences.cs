/*
 * Stores a string-to-string map of part replacements and raises ValueChanging and ValueChanged
 * around each write made through SetValue.
 */
using Script.Preference.Framework;
using System.Collections.Generic;

namespace Script.Preference
{
    public class LEGOSetPartReplacementPreferences : ILEGOSetPartReplacementPreferences, IPreferences<Dictionary<string, string>>
    {
        /// <summary>
        /// Data can be null, for example before anything is assigned, so both methods below guard
        /// against it.
        /// </summary>
        public Dictionary<string, string> Data { get; set; }

        public Dictionary<string, string> DefaultData => new Dictionary<string, string>();

        public string Key => typeof(LEGOSetPartReplacementPreferences).FullName!;

        public event ILEGOSetPartReplacementPreferences.ChangeCallback? ValueChanging;
        public event ILEGOSetPartReplacementPreferences.ChangeCallback? ValueChanged;

        public bool TryGetValue(string key, out string value)
        {
            if (Data != null)
            {
                // A missing key gives false, and value is left at the dictionary's default.
                return Data.TryGetValue(key, out value!);
            }

            value = null;
            return false;
        }

        public void SetValue(string key, string value)
        {
            if (Data == null)
                Data = new Dictionary<string, string>();
            
            // A missing key leaves oldValue null, so setting a new key to null counts as no change
            // and is skipped.
            Data.TryGetValue(key, out var oldValue);
            
            if (oldValue == value) // No change will be made
                return;
            
            // ValueChanging fires before the write and ValueChanged after it, both with the same
            // key, old value and new value.
            ValueChanging?.Invoke(key, oldValue, value);

            Data[key] = value;
            
            ValueChanged?.Invoke(key, oldValue, value);
        }
    }
}
