/*
 * List of view components that is itself a read-only indexable collection; it creates items from
 * data, finds or removes them by component or by data, and raises ListChanged.
 */
using System;
using System.Collections.Generic;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IListViewComponent<TData, TComponent> : IReadOnlyList<TComponent>
    {
        event Action ListChanged;

        /// <summary>
        /// data defaults to default(TData), so CreateItem can be called without data.
        /// </summary>
        TComponent CreateItem(TData data = default);
        bool TryGetItem(TData data, out TComponent item);
        bool RemoveItem(TComponent item);
        bool RemoveItem(TData data, out TComponent removedItem);
        void RemoveRange(int index, int count);
        void ClearItems();
    }
}
