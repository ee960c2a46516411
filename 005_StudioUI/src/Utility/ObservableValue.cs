/*
 * Holds a value and raises ValueChanged with the old and new values when an assignment changes it.
 * The constructor and SetValueWithoutNotify set the value without raising the event.
 */
using System.Collections.Generic;

namespace Studio.UI.Utility
{
    public class ObservableValue<T> : IObservableValue<T>
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                // Assigning a value that the default comparer finds equal does nothing, so
                // handlers never fire for an unchanged value.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                T oldValue = _value;
                _value = value;
                ValueChanged?.Invoke(oldValue, value);
            }
        }

        public event IObservableValue<T>.ChangeEvent ValueChanged;

        public ObservableValue() { }

        public ObservableValue(T value)
        {
            _value = value;
        }

        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }
    }
}
