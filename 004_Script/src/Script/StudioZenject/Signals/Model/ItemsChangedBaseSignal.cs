/*
 * Base for signals that carry a read-only collection of changed items of one type.
 */
using System.Collections.Generic;

namespace Script.StudioZenject.Signals.Model
{
    public class ItemsChangedBaseSignal<T>
    {
        public IReadOnlyCollection<T> Items { get; }

        /// <summary>
        /// The collection reference is stored exactly as given, with no copy and no null check.
        /// </summary>
        public ItemsChangedBaseSignal(IReadOnlyCollection<T> items)
        {
            Items = items;
        }
    }
}
