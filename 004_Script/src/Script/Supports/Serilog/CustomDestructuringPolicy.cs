using Serilog.Core;
using Serilog.Events;

namespace Script.Supports.Serilog
{
    /// <summary>
    /// Serilog's destructuring policy that provides defining custom destructured result format for type T.
    /// </summary>
    /// <typeparam name="T">Custom destructuring logic is only applied to object of type T.</typeparam>
    public abstract class CustomDestructuringPolicy<T> : IDestructuringPolicy
    {
        /// <summary>
        /// Called only when the value is a T; the result is always reported as a success.
        /// </summary>
        protected abstract void Destructure(T input, out LogEventPropertyValue result);

        public bool TryDestructure(
            object value,
            ILogEventPropertyValueFactory propertyValueFactory,
            out LogEventPropertyValue result)
        {
            // Destructure only if value is of type T.
            if (value is T input)
            {
                Destructure(input, out var destructured);
                result = destructured;
                return true;
            }
            
            result = null;
            return false;
        }
    }
}
