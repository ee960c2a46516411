/*
 * Holds one value and raises ValueChanged with the old and the new value only when the setter
 * receives a different value; SetValueWithoutNotify replaces it silently.
 */
using System.Collections.Generic;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A simple container holding a value that can be observed
    /// </summary>
    public class ObservableValue<T> : IObservableValue<T>
    {
        private T _value;

        /// <inheritdoc />
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Uses the default comparer, so assigning an equal value, such as an equal string,
                // raises nothing.
                if(EqualityComparer<T>.Default.Equals(_value, value)) return;
                var oldValue = _value;
                _value = value;
                // The field is updated before the event, so handlers that read Value see the new
                // value.
                ValueChanged?.Invoke(oldValue, value);
            }
        }

        /// <inheritdoc />
        public event IObservableValue<T>.ChangeEvent ValueChanged;

        public ObservableValue()
        {
        }

        public ObservableValue(T value)
        {
            _value = value;
        }

        /// <inheritdoc />
        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }
    }
}
