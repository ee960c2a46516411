namespace Script.Preference.Framework
{
    public interface IPreference<T>
    {
        public delegate void ChangedCallback(T oldValue, T newValue);
        /// <summary>
        /// newValue is passed by ref, so a ValueChanging handler can replace the value before it is
        /// stored.
        /// </summary>
        public delegate void ChangingCallback(T oldValue, ref T newValue);

        /// <summary>
        /// Triggered when the preference value changes
        /// </summary>
        event ChangingCallback ValueChanging;

        /// <summary>
        /// Triggered after the preference value has been saved
        /// </summary>
        event ChangedCallback ValueChanged;

        T DefaultValue { get; }

        T Value { get; set; }
        void SetValueWithoutNotify(T value);
        
    }
}
