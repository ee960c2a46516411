/*
 * A ScriptableObject holding one runtime preference value of type T next to a serialized default.
 * Setting Value ignores equal values and lets ValueChanging listeners alter or veto the new value.
 * It then stores the value and raises ValueChanged with the old and new values.
 */
using UnityEngine;

namespace Script.Preference.Framework
{
    public class PreferenceBase<T> : ScriptableObject, IPreference<T>
    {
        [SerializeField]
        private T _defaultValue;

        private T _value;
        
        public event IPreference<T>.ChangingCallback ValueChanging;
        public event IPreference<T>.ChangedCallback ValueChanged;
        
        public virtual T DefaultValue => _defaultValue;
        public virtual T Value
        {
            get => _value;
            set
            {
                if (Equals(value, _value))
                {
                    return;
                }

                T oldValue = _value;
                
                // Notify value changing and cancel changing if exception is thrown
                try
                {
                    // value goes by ref, so a listener may replace it. A PreferenceValueException
                    // leaves _value unchanged and skips ValueChanged; other exceptions propagate.
                    ValueChanging?.Invoke(oldValue, ref value);
                }
                catch (PreferenceValueException)
                {
                    return;
                }
                
                _value = value;
                ValueChanged?.Invoke(oldValue, value);
            }
        }

        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Each enable resets the runtime value to default(T), not to _defaultValue, without
        /// raising events.
        /// </summary>
        protected virtual void OnEnable()
        {
            _value = default;
        }
    }
}
