/*
 * Virtualized list described by an item count, a scroll position and bind and unbind callbacks
 * that receive a component and its index. It offers refresh, clear, and lookup of an item index
 * from a scroll position.
 */
using System;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public interface IVirtualListViewComponent<T>
    {
        int ItemCount { get; set; }
        event Action<int, int> ItemCountChanged;
        float ScrollPosition { get; set; }

        Action<T, int> BindAction { get; set; }
        Action<T, int> UnbindAction { get; set; }

        void Refresh();
        void Clear();
        int GetItemIndexForScrollPosition(float scrollPosition);
    }
}
