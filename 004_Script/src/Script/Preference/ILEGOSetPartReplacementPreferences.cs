namespace Script.Preference
{
    public interface ILEGOSetPartReplacementPreferences
    {
        /// <summary>
        /// Unlike IPreference, values are strings keyed by string, and newValue is passed by value,
        /// so ValueChanging cannot replace it.
        /// </summary>
        public delegate void ChangeCallback(string key, string oldValue, string newValue);

        /// <summary>
        /// Triggered when the preference value changes
        /// </summary>
        event ChangeCallback ValueChanging;

        /// <summary>
        /// Triggered after the preference value has been saved
        /// </summary>
        event ChangeCallback ValueChanged;

        public bool TryGetValue(string key, out string value);
        public void SetValue(string key, string value);
    }
}
