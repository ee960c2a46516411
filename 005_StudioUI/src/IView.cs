using System;

namespace Studio.UI
{
    public interface IView
    {
        event Action Closed;

        /// <returns>true if the event was stopped</returns>
        bool HandleCustomEvent<T>(T evt);
    }
}
