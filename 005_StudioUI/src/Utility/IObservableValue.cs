/*
 * Declares a settable value whose ValueChanged event gives listeners both the old and the new
 * value.
 */
namespace Studio.UI.Utility
{
    public interface IObservableValue<T>
    {
        T Value { get; set; }

        event ChangeEvent ValueChanged;

        public delegate void ChangeEvent(T oldValue, T newValue);
    }
}
