/*
 * Virtualized grid over a ScrollView. Items wrap into rows of ColumnCount, and only rows that
 * overlap the viewport exist; each is a pooled, absolutely positioned element at top = row index ×
 * (item height + vertical spacing). Geometry and scroll changes call UpdateView, which releases
 * rows that left the viewport and adds rows above or below the contiguous visible range that
 * starts at _minVisibleIndex. ItemCount only stores the value, so Refresh must follow count or
 * size changes; it resets rows and recomputes columns, item size and content height. BindAction
 * and UnbindAction must be set before any row binds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UIElements;

#nullable enable
namespace Script.UI_Script.Toolkit.Views;

public class WrappingVirtualListViewComponent<TAbstract, TConcrete> : IVirtualListViewComponent<TAbstract>
    where TConcrete : class, IToolkitViewComponent, TAbstract
{
    /// <summary>
    /// Rows currently shown, ordered by row index; entry i holds row _minVisibleIndex + i.
    /// </summary>
    private readonly List<Row> _visibleRows = new();

    private int _itemCount;
    private readonly ObjectPool<Row> _rowPool;
    private readonly IListViewItemSizing _itemSizing;
    private readonly Func<TConcrete> _createAction;

    private Action<float>? _prefetchScrollEventHandler;
    private int _minVisibleIndex;
    private int _totalRowCount;

    public WrappingVirtualListViewComponent(ScrollView scrollView, VisualElement contentContainer,
        IListViewItemSizing itemSizing, Vector2 spacing, Func<TConcrete> createAction, float extraTrailingSize = 0)
    {
        _createAction = createAction;
        _itemSizing = itemSizing;
        Spacing = spacing;
        ScrollView = scrollView;
        ContentContainer = contentContainer;
        ExtraTrailingSize = extraTrailingSize;
        ScrollView.RegisterCallback<GeometryChangedEvent>(HandleScrollViewGeometryChanged);
        ScrollView.verticalScroller.valueChanged += HandleVerticalScrollerValueChanged;
        // The get callback resizes a row and attaches it, and the release callback unbinds it and
        // detaches it, so a row is in the container only between Get and Release.
        _rowPool = new ObjectPool<Row>(
            CreateRow, GetRow, ReleaseRow
        );
    }

    private void ReleaseRow(Row row)
    {
        row.Unbind();
        ContentContainer.Remove(row);
    }

    private void GetRow(Row row)
    {
        row.UpdateItemSize();
        ContentContainer.Add(row);
    }

    private Row CreateRow()
    {
        // Rows stretch across the container and are placed vertically by the top style set in
        // CreateRowForIndex.
        return new Row(this)
        {
            style =
            {
                position = Position.Absolute,
                left = 0,
                right = 0,
                bottom = StyleKeyword.Auto
            }
        };
    }

    private void HandleScrollViewGeometryChanged(GeometryChangedEvent evt)
    {
        _itemSizing.GetItemSizingInfo(ContentContainer.worldBound.width, Spacing, out var columnCount, out var itemSize);
        // With the same column count and item size, only the visible range needs updating;
        // otherwise the whole layout is rebuilt.
        if (columnCount == ColumnCount && itemSize == ItemSize)
        {
            UpdateView();
            return;
        }

        Refresh();
    }

    private void HandleVerticalScrollerValueChanged(float obj)
    {
        UpdateView();
    }

    public void Clear()
    {
        // Raises ItemCountChanged unless the count was already 0, then empties the rows and
        // shrinks the content to the trailing space.
        ItemCount = 0;
        _totalRowCount = 0;
        DestroyRows();
        ContentContainer.style.height = ExtraTrailingSize;
    }

    private void DestroyRows()
    {
        foreach (var row in _visibleRows)
        {
            _rowPool.Release(row);
        }

        _visibleRows.Clear();
        // An empty list with a first index of 0 makes the last shown index -1, so the next
        // additions start from row 0.
        _minVisibleIndex = 0;
    }

    public void Refresh()
    {
        DestroyRows();
        _itemSizing.GetItemSizingInfo(ContentContainer.worldBound.width, Spacing, out var columnCount,
            out var itemSize);
        ColumnCount = columnCount;
        ItemSize = itemSize;
        // Example: 10 items in 4 columns give 3 rows; with an item height of 100 and vertical
        // spacing of 10, the content is 330 plus ExtraTrailingSize tall.
        _totalRowCount = Mathf.CeilToInt((float)ItemCount / ColumnCount);
        var height = _totalRowCount * ItemSizeWithSpacing.y;
        ContentContainer.style.height = height + ExtraTrailingSize;
        UpdateView();
    }

    private void UpdateView()
    {
        // Update num. of views to create or destroy.
        var viewLocalBound = ScrollView.contentViewport.worldBound;
        var containerLocalBounds = ContentContainer.worldBound;
        // Viewport edges are measured from the container top, which moves up as the view scrolls.
        var viewMinY = viewLocalBound.yMin - containerLocalBounds.yMin;
        var viewMaxY = viewLocalBound.yMax - containerLocalBounds.yMin;
        // Despite its name, this is the first row index in view. Example: edges at 250 and 560
        // with a row height of 110 give rows 2 to 5, a count of 4.
        var optimalViewCounts = Mathf.FloorToInt(viewMinY / ItemSizeWithSpacing.y);
        var viewMaxIndex = Mathf.FloorToInt(viewMaxY / ItemSizeWithSpacing.y);
        var viewCount = viewMaxIndex - optimalViewCounts + 1;
        ReleaseVisibleRowsOutsideOfView(optimalViewCounts, viewMaxIndex);
        AddRowsInViewBeforeMinVisibleRow(optimalViewCounts, viewCount);
        AddRowsInViewAfterMaxVisibleRow(viewMaxIndex, viewCount);
    }

    private void ReleaseVisibleRowsOutsideOfView(int viewMinIndex, int viewMaxIndex)
    {
        // The view now starts below the first shown row, so leading rows are released; when the
        // jump skips past every shown row, the list size caps the count.
        if (viewMinIndex > _minVisibleIndex)
        {
            var removeCount = Mathf.Min(viewMinIndex - _minVisibleIndex, _visibleRows.Count);
            for (var i = 0; i < removeCount; i++)
            {
                _rowPool.Release(_visibleRows[i]);
            }
            _visibleRows.RemoveRange(0, removeCount);
            _minVisibleIndex = viewMinIndex;
        }

        var maxVisibleIndex = _minVisibleIndex + _visibleRows.Count - 1;
        // Rows beyond the view end are released from the back of the list.
        if (viewMaxIndex < maxVisibleIndex)
        {
            var removeCount = Mathf.Min(maxVisibleIndex - viewMaxIndex, _visibleRows.Count);
            for (var i = 0; i < removeCount; i++)
            {
                _rowPool.Release(_visibleRows[_visibleRows.Count - removeCount + i]);
            }

            _visibleRows.RemoveRange(_visibleRows.Count - removeCount, removeCount);
        }
    }

    private void AddRowsInViewBeforeMinVisibleRow(int viewMinIndex, int viewCount)
    {
        // There is nothing to add above when the view does not start above the first shown row, or
        // when that row is already row 0.
        if (viewMinIndex >= _minVisibleIndex || _minVisibleIndex <= 0)
        {
            return;
        }

        var viewClampedMinIndex = Mathf.Max(0, viewMinIndex);
        // The count is limited by the gap to the first shown row, by the rows in view and by the
        // rows that exist.
        var createCount = Mathf.Min(new[]
        {
            _minVisibleIndex - viewClampedMinIndex,
            viewCount,
            _totalRowCount - viewClampedMinIndex
        });

        for (var i = 0; i < createCount; i++)
        {
            var index = viewClampedMinIndex + i;
            // Inserting at list position i keeps the new rows in order in front of the existing
            // ones.
            CreateRowForIndex(index, i);
        }

        _minVisibleIndex = viewClampedMinIndex;
    }

    private void AddRowsInViewAfterMaxVisibleRow(int viewMaxIndex, int viewCount)
    {
        var maxVisibleIndex = _minVisibleIndex + _visibleRows.Count - 1;
        // Skips when the shown rows already reach the view end or the last row.
        if (viewMaxIndex <= maxVisibleIndex || maxVisibleIndex >= _totalRowCount - 1)
        {
            return;
        }

        var viewClampedMaxIndex = Mathf.Min(_totalRowCount - 1, viewMaxIndex);

        // Example: no rows shown (last index -1), view end at row 3, 3 rows in total: the clamped
        // end is 2, rows 0 to 2 are created, and _minVisibleIndex becomes 2 - 3 + 1 = 0.
        var createCount = Mathf.Min(viewClampedMaxIndex - maxVisibleIndex, viewCount);
        for (var i = 0; i < createCount; i++)
        {
            var newIndex = maxVisibleIndex + i + 1;
            CreateRowForIndex(newIndex, _visibleRows.Count);
        }

        _minVisibleIndex = viewClampedMaxIndex - _visibleRows.Count + 1;
    }

    private void CreateRowForIndex(int index, int listIndex)
    {
        var yPos = index * ItemSizeWithSpacing.y;
        // Get runs the pool's get callback first, which sizes the row and adds it to the container
        // before it is positioned and bound.
        var itemRow = _rowPool.Get();
        _visibleRows.Insert(listIndex, itemRow);
        itemRow.style.top = yPos;
        itemRow.Bind(index);
    }

    public int GetItemIndexForScrollPosition(float scrollPosition)
    {
        // Returns the first item of the row at that offset. Example: offset 250, row height 110
        // and 4 columns give row 2, so the result is item 8.
        return Mathf.FloorToInt(scrollPosition / ItemSizeWithSpacing.y) * ColumnCount;
    }

    public int ItemCount
    {
        get => _itemCount;
        set
        {
            // Equal values are ignored; otherwise ItemCountChanged gets the old and new counts.
            // Rows and content height change only on Refresh.
            if (_itemCount == value)
            {
                return;
            }

            var oldValue = _itemCount;
            _itemCount = value;
            ItemCountChanged?.Invoke(oldValue, _itemCount);
        }
    }

    public float ScrollPosition
    {
        get => ScrollView.verticalScroller.value;
        set => ScrollView.verticalScroller.value = value;
    }

    public Vector2 Spacing { get; set; }
    public Vector2 ItemSize { get; private set; }
    public Vector2 ItemSizeWithSpacing => ItemSize + Spacing;
    public float ExtraTrailingSize { get; set; }
    public event Action<int, int>? ItemCountChanged;
    public int ColumnCount { get; private set; }

    public ScrollView ScrollView { get; }

    public VisualElement ContentContainer { get; }

    public IEnumerable<TConcrete> VisibleItems => _visibleRows.SelectMany(r => r.Items);

    public Action<TAbstract, int>? BindAction { get; set; }

    public Action<TAbstract, int>? UnbindAction { get; set; }

    /// <summary>
    /// A row of up to ColumnCount item views, reused through the pool; its item views are kept
    /// between binds and are created or removed only when a bind needs more or fewer.
    /// </summary>
    private sealed class Row : VisualElement
    {
        public const string ClassName = "wrapping-list-view__row";
        private readonly WrappingVirtualListViewComponent<TAbstract, TConcrete> _owner;

        private TConcrete[]? _items;
        private int _startIndex;
        private bool _isBound;
        public TConcrete[]? Items => _items;

        public Row(WrappingVirtualListViewComponent<TAbstract, TConcrete> owner)
        {
            _owner = owner;
            style.flexDirection = FlexDirection.Row;
            style.height = _owner.ItemSize.y;
            AddToClassList(ClassName);
        }

        /// <summary>
        /// Runs on every pool get, since Refresh may have changed ItemSize while the row sat in the
        /// pool.
        /// </summary>
        public void UpdateItemSize()
        {
            style.height = _owner.ItemSize.y;
            if (_items == null)
            {
                return;
            }

            for (var i = 0; i < _items.Length; i++)
            {
                UpdateBoundsOfItem(_items[i], i);
            }
        }

        private void UpdateBoundsOfItem(TConcrete item, int index)
        {
            item.RootElement.style.width = _owner.ItemSize.x;
            item.RootElement.style.height = _owner.ItemSize.y;
            item.RootElement.style.position = Position.Absolute;
            // Example: column 2 with an item width of 100 and horizontal spacing of 8 sits at left
            // 216.
            item.RootElement.style.left = index * _owner.ItemSizeWithSpacing.x;
        }

        public void Unbind()
        {
            // The guard makes UnbindAction run at most once per bind.
            if (!_isBound)
            {
                return;
            }

            for (var i = 0; i < _items!.Length; i++)
            {
                _owner.UnbindAction!((TAbstract)_items[i], (_startIndex + i));
            }

            _isBound = false;
        }

        private void CreateItem(int index)
        {
            var item = _owner._createAction();
            _items![index] = item;
            UpdateBoundsOfItem(item, index);
            Add(item.RootElement);
        }

        public void Bind(int index)
        {
            Unbind();
            _startIndex = index * _owner.ColumnCount;
            // The last row may be partial. Example: with 10 items and 4 columns, row 2 starts at
            // item 8 and holds 2 items.
            var itemCount = Mathf.Min(_owner.ColumnCount, _owner.ItemCount - _startIndex);

            if (_items == null)
            {
                _items = new TConcrete[itemCount];
                for (var i = 0; i < itemCount; i++)
                {
                    CreateItem(i);
                }
            }
            else if (_items.Length > itemCount)
            {
                for (var i = itemCount; i < _items.Length; i++)
                {
                    // When the array shrinks, the surplus item views are detached and dropped.
                    Remove(_items[i].RootElement);
                }

                Array.Resize(ref _items, itemCount);
            }
            else if (_items.Length < itemCount)
            {
                var oldItemCount = _items.Length;
                Array.Resize(ref _items, itemCount);
                for (var i = oldItemCount; i < itemCount; i++)
                {
                    CreateItem(i);
                }
            }

            for (var i = 0; i < _items.Length; i++)
            {
                // BindAction receives each item's index in the whole list, not its column.
                _owner.BindAction!((TAbstract)_items[i], (_startIndex + i));
            }

            _isBound = true;
        }
    }
}
