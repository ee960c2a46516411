using UnityEngine.UIElements;

namespace Studio.UI
{
    public class CustomViewEvent : EventBase<CustomViewEvent>
    {
        public object Data { get; private set; } // Data object payload of the event

        /// <summary>
        ///     Pools event objects
        /// </summary>
        /// <returns>New event object from pool</returns>
        public static CustomViewEvent GetPooled(object data)
        {
            // The pooled instance may carry a payload from an earlier use, so Data is always
            // overwritten here, even with null.
            CustomViewEvent e = GetPooled();
            e.Data = data;
            return e;
        }
    }
}
