/*
 * Value holder with a ValueChanged event passing old and new values, and a separate
 * SetValueWithoutNotify setter.
 */
namespace Script.UI_Script.Toolkit.Views
{
    public interface IObservableValue<T>
    {
        T Value { get; set; }

        event ChangeEvent ValueChanged;

        void SetValueWithoutNotify(T value);

        public delegate void ChangeEvent(T oldValue, T newValue);
    }
}
