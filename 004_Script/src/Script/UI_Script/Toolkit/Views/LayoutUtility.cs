using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Item sizing where the item dimensions are fixed.
    /// </summary>
    public class FixedItemSizeItemSizing : IListViewItemSizing
    {
        private readonly Vector2 _itemSize;

        public FixedItemSizeItemSizing(Vector2 itemSize)
        {
            _itemSize = itemSize;
        }
        
        public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
        {
            itemSize = _itemSize;
            // Columns that fit with spacing on both ends: e.g. width 500, item 100, spacing 10
            // gives floor(490 / 110) = 4; at least one column even if the container is narrower.
            columnCount = Mathf.Max(1, Mathf.FloorToInt((containerWidth - spacing.x) / (_itemSize.x + spacing.x)));
        }
    }
    
    
    /// <summary>
    /// Item sizing where the number of columns are fixed, and item dimensions are dictated by set number of columns and item height.
    /// </summary>
    public class FixedColumnCountItemSizing : IListViewItemSizing
    {
        private readonly int _columnCount;
        private readonly float _itemHeight;
        
        public FixedColumnCountItemSizing(int columnCount, float itemHeight)
        {
            _columnCount = columnCount;
            _itemHeight = itemHeight;
        }

        public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
        {
            columnCount = _columnCount;
            // Container width minus the gaps between columns, shared equally, e.g. 500 wide, 4
            // columns, spacing 10 gives 117.5. Column count must be non-zero.
            float itemWidth = (containerWidth - (columnCount - 1) * spacing.x) / columnCount;
            itemSize = new Vector2(itemWidth, _itemHeight);
        }
    }

    /// <summary>
    /// Item sizing that automatically adjusts the amount of columns, and then calculates the item height based on the item aspect ratio.
    /// </summary>
    public class ResponsiveItemSizing : IListViewItemSizing
    {
        private readonly Vector2 _baseSize;
        private readonly float _minColumnWidth;
        
        public ResponsiveItemSizing(Vector2 baseSize, float minColumnWidth)
        {
            _baseSize = baseSize;
            _minColumnWidth = minColumnWidth;
        }

        public void GetItemSizingInfo(float containerWidth, Vector2 spacing, out int columnCount, out Vector2 itemSize)
        {
            // Same fit as the fixed-size case but uses the minimum column width; columns then
            // stretch to fill the width.
            columnCount = Mathf.Max(1, Mathf.FloorToInt((containerWidth - spacing.x) / (_minColumnWidth + spacing.x)));
            float itemWidth = (containerWidth - (columnCount - 1) * spacing.x) / columnCount;
            float baseAspectRatio = _baseSize.x / _baseSize.y;
            // Height keeps the base aspect ratio, e.g. base 200x100 and width 150 gives height 75.
            itemSize = new Vector2(itemWidth, itemWidth / baseAspectRatio);
        }
    }
}
