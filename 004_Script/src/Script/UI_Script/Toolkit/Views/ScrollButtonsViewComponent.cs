/*
 * Adds previous and next buttons to a ScrollView along one axis. Each button is hidden when the
 * view is already at that end. A click animates the scroll so the nearest hidden or cut-off child
 * lines up with the viewport edge. Visibility is refreshed on construction, on every value change
 * of that axis's scroller, and one frame yield after the viewport geometry changes. Optional hide
 * elements fade with their buttons through opacity.
 */
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class ScrollButtonsViewComponent
    {
        public enum ScrollType
        {
            Vertical,
            Horizontal
        }
        
        public ScrollView ScrollView { get; }
        public VisualElement ItemContainer { get; }
        public Button ScrollNegativeButton { get; }
        public Button ScrollPositiveButton { get; }
        public VisualElement ScrollNegativeButtonHideElement { get; }
        public VisualElement ScrollPositiveButtonHideElement { get; }
        public float ScrollTransitionTime { get; }
        public ScrollType Type { get; }

        /// <summary>
        /// Only the configured axis is read; the other axis's offset and scroller are ignored.
        /// </summary>
        private float ScrollOffset => Type == ScrollType.Horizontal ? ScrollView.scrollOffset.x : ScrollView.scrollOffset.y;
        private Scroller Scroller => Type == ScrollType.Horizontal ? ScrollView.horizontalScroller : ScrollView.verticalScroller;

        /// <summary>
        /// Both hide elements may be null. The scroll view and both buttons are used here without
        /// checks.
        /// </summary>
        public ScrollButtonsViewComponent(ScrollView scrollView, VisualElement itemContainer, Button scrollNegativeButton, Button scrollPositiveButton, VisualElement scrollNegativeButtonHideElement, VisualElement scrollPositiveButtonHideElement, float scrollTransitionTime, ScrollType type)
        {
            ScrollView = scrollView;
            this.ScrollNegativeButton = scrollNegativeButton;
            ScrollPositiveButton = scrollPositiveButton;
            ScrollNegativeButtonHideElement = scrollNegativeButtonHideElement;
            ScrollPositiveButtonHideElement = scrollPositiveButtonHideElement;
            this.ItemContainer = itemContainer;
            ScrollTransitionTime = scrollTransitionTime;
            Type = type;

            scrollNegativeButton.clicked += OnClickScrollNegative;
            scrollPositiveButton.clicked += OnClickScrollPositive;

            scrollView.contentViewport.RegisterCallback<GeometryChangedEvent>(OnScrollViewGeometryChanged, TrickleDown.NoTrickleDown);
            Scroller.valueChanged += _ => UpdateButtonsVisible();

            UpdateButtonsVisible();
        }

        public void UpdateButtonsVisible()
        {
            // At the start when the offset is at or below lowValue; for example, offset 0 with
            // lowValue 0 hides the negative button. At the end when the offset is at or above
            // highValue.
            var isScrolledToStart = ScrollOffset <= Scroller.lowValue;
            ScrollNegativeButton.style.display = new StyleEnum<DisplayStyle>(isScrolledToStart ? DisplayStyle.None : DisplayStyle.Flex);
            if (ScrollNegativeButtonHideElement != null)
            {
                ScrollNegativeButtonHideElement.style.opacity = isScrolledToStart ? 0 : 1;
            }
            
            var isScrolledToEnd = ScrollOffset >= Scroller.highValue;
            ScrollPositiveButton.style.display = new StyleEnum<DisplayStyle>(isScrolledToEnd ? DisplayStyle.None : DisplayStyle.Flex);
            if (ScrollPositiveButtonHideElement != null)
            {
                ScrollPositiveButtonHideElement.style.opacity = isScrolledToEnd ? 0 : 1;
            }
        }

        /// <summary>
        /// Defers the check by one UniTask yield, so it reads the scroller limits after the
        /// geometry change has been processed.
        /// </summary>
        private async UniTask DelayedUpdateButtonsVisible()
        {
            await UniTask.Yield();
            
            UpdateButtonsVisible();
        }

        private void OnScrollViewGeometryChanged(GeometryChangedEvent evt)
        {
            DelayedUpdateButtonsVisible().Forget();
        }

        private void OnClickScrollNegative()
        {
            // Nothing happens at the start.
            if(ScrollOffset <= Scroller.lowValue) return;
            
            var normal = Type == ScrollType.Horizontal ? Vector2.left : Vector2.down;
            var worldRect = ScrollView.contentViewport.worldBound;
            
            // Scans from the last child back and takes the first child whose start lies before the
            // viewport's start along the axis, which is the nearest cut-off child on that side.
            // For example, with the viewport at x 100 to 400, a child at 50 to 250 and offset 300,
            // the new offset is 300 + (250 - 400) = 150, so the child's far edge meets the
            // viewport's far edge.
            for (var i = ItemContainer.childCount - 1; i >= 0; --i)
            {
                var child = ItemContainer[i];
                var childWorldRect = child.worldBound;
                if (Vector2.Dot(normal, childWorldRect.min - worldRect.min) > 0)
                {
                    VisualElementUtility.ScrollOverTime(ScrollView,
                        ScrollView.scrollOffset + childWorldRect.max - worldRect.max, ScrollTransitionTime).Forget();
                    return;
                }
            }
        }
        
        private void OnClickScrollPositive()
        {
            // Nothing happens at the end.
            if(ScrollOffset >= Scroller.highValue) return;

            var normal = Type == ScrollType.Horizontal ? Vector2.right : Vector2.up;
            var worldRect = ScrollView.contentViewport.worldBound;

            var itemCount = ItemContainer.childCount;
            // Scans from the first child and takes the first child whose end lies past the
            // viewport's end. Adding the gap between the start edges aligns that child's start
            // with the viewport's start; with the viewport at 100 to 400, a child at 350 to 550
            // and offset 0, the new offset is 250. If no child qualifies, nothing scrolls.
            for (var i = 0; i < itemCount; ++i)
            {
                var child = ItemContainer[i];
                var childWorldRect = child.worldBound;

                if (Vector2.Dot(normal, childWorldRect.max - worldRect.max) > 0)
                {
                    VisualElementUtility.ScrollOverTime(ScrollView,
                        ScrollView.scrollOffset + childWorldRect.min - worldRect.min, ScrollTransitionTime).Forget();
                    return;
                }
            }
        }
    }
}
