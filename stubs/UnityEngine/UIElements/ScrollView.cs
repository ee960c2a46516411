// Stand-in for Unity's UI Toolkit: ScrollView keeps its offset in two scrollers and moves its content by it; GenericDropdownMenu
// puts its items in the target's panel; nothing is drawn.
using System;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Scroller clamps each new value into its range, whichever bound is larger, and raises
    /// valueChanged only when the value actually changes. ScrollView moves its content by the
    /// negated offset whenever either scroller changes. OnLayout runs during the panel's layout
    /// pass; it sets each scroller's upper bound from how far the content reaches, then reassigns
    /// the offset so that it is clamped again. A wheel event scrolls by delta times
    /// mouseWheelScrollSize and stops propagation only when the offset moved. ScrollTo shifts the
    /// offset just far enough to bring the child into the viewport.
    /// </summary>
    public class Scroller : VisualElement
    {
        float m_Value;

        public event Action<float> valueChanged;

        public float lowValue { get; set; }
        public float highValue { get; set; }

        public float value
        {
            get => m_Value;
            set {
                float v = Math.Clamp(value, Math.Min(lowValue, highValue), Math.Max(lowValue, highValue));
                if (v != m_Value) {
                    m_Value = v;
                    valueChanged?.Invoke(v);
                }
            }
        }
    }

    // The scrollers' range is how far the content's children reach past the viewport (both sized as their style sets).
    public class ScrollView : VisualElement
    {
        public enum TouchScrollBehavior { Unrestricted, Elastic, Clamped }

        readonly VisualElement m_Content = new VisualElement();

        public ScrollView()
        {
            contentViewport.m_Fill = true;
            hierarchy.Add(contentViewport);
            contentViewport.hierarchy.Add(m_Content);
            hierarchy.Add(horizontalScroller);
            hierarchy.Add(verticalScroller);
            horizontalScroller.valueChanged += _ => MoveContent();
            verticalScroller.valueChanged += _ => MoveContent();
            RegisterCallback<WheelEvent>(OnScrollWheel);
        }

        public override VisualElement contentContainer => m_Content;
        public VisualElement contentViewport { get; } = new VisualElement();
        public Scroller horizontalScroller { get; } = new Scroller();
        public Scroller verticalScroller { get; } = new Scroller();
        public float mouseWheelScrollSize { get; set; } = 18;
        /// <summary>
        /// Stored but never read in this stub, whereas Unity uses it to control touch-drag
        /// scrolling.
        /// </summary>
        public TouchScrollBehavior touchScrollBehavior { get; set; }

        public Vector2 scrollOffset
        {
            get => new Vector2(horizontalScroller.value, verticalScroller.value);
            set {
                horizontalScroller.value = value.x;
                verticalScroller.value = value.y;
            }
        }

        public void ScrollTo(VisualElement child)
        {
            Rect view = contentViewport.worldBound, item = child.worldBound;
            scrollOffset = new Vector2(horizontalScroller.value + Delta(item.xMin, item.xMax, view.xMin, view.xMax),
                verticalScroller.value + Delta(item.yMin, item.yMax, view.yMin, view.yMax));
        }

        static float Delta(float min, float max, float viewMin, float viewMax)
            => min < viewMin ? min - viewMin : max > viewMax ? Math.Min(max - viewMax, min - viewMin) : 0;

        void MoveContent() => m_Content.transform.position = new Vector3(-horizontalScroller.value, -verticalScroller.value, 0);

        void OnScrollWheel(WheelEvent evt)
        {
            var before = scrollOffset;
            scrollOffset = new Vector2(horizontalScroller.value + evt.delta.x * mouseWheelScrollSize, verticalScroller.value + evt.delta.y * mouseWheelScrollSize);
            if (scrollOffset != before) {
                evt.StopPropagation();
            }
        }

        internal override void OnLayout()
        {
            Rect view = contentViewport.layout, content = m_Content.layout;
            float width = content.width, height = content.height;
            foreach (var child in m_Content.m_Children) {
                width = Math.Max(width, child.layout.xMax);
                height = Math.Max(height, child.layout.yMax);
            }
            horizontalScroller.highValue = Math.Max(0, width - view.width);
            verticalScroller.highValue = Math.Max(0, height - view.height);
            scrollOffset = scrollOffset;
        }
    }

    // The menu is a ScrollView of items added to the panel of the element it drops down from; a click on an item runs its action.
    public class GenericDropdownMenu
    {
        readonly VisualElement m_Menu = new VisualElement { focusable = true };
        readonly ScrollView m_ScrollView = new ScrollView();
        VisualElement m_Target;

        public GenericDropdownMenu()
        {
            m_Menu.AddToClassList("unity-base-dropdown");
            m_Menu.Add(m_ScrollView);
        }

        public VisualElement contentContainer => m_ScrollView.contentContainer;

        public void AddItem(string itemName, bool isChecked, Action action) => AddItem(itemName, isChecked, true, action);

        public void AddItem(string itemName, bool isChecked, Action<object> action, object data) => AddItem(itemName, isChecked, true, () => action(data));

        public void AddDisabledItem(string itemName, bool isChecked) => AddItem(itemName, isChecked, false, null);

        public void AddSeparator(string path)
        {
            var separator = new VisualElement();
            separator.AddToClassList("unity-base-dropdown__separator");
            contentContainer.Add(separator);
        }

        void AddItem(string itemName, bool isChecked, bool enabled, Action action)
        {
            var item = new VisualElement();
            item.AddToClassList("unity-base-dropdown__item");
            item.EnableInClassList("unity-base-dropdown__item--checked", isChecked);
            item.Add(new Label(itemName));
            item.SetEnabled(enabled);
            item.RegisterCallback<ClickEvent>(_ => {
                Hide(true);
                action?.Invoke();
            });
            contentContainer.Add(item);
        }

        public void DropDown(Rect position, VisualElement targetElement = null, bool anchored = false)
        {
            m_Target = targetElement;
            var root = targetElement?.panel?.visualTree;
            if (root == null) {
                Debug.LogError("VisualElement targetElement must be added to a panel.");
                return;
            }
            m_Menu.style.left = position.x;
            m_Menu.style.top = position.yMax;
            if (anchored) {
                m_Menu.style.width = position.width;
            }
            root.Add(m_Menu);
            m_Menu.Focus();
        }

        /// <summary>
        /// In this stub the menu closes only through a click on an enabled item, whereas Unity's
        /// dropdown also closes when focus or a click goes outside it.
        /// </summary>
        void Hide(bool giveFocusBack = false)
        {
            m_Menu.RemoveFromHierarchy();
            if (giveFocusBack) {
                m_Target?.Focus();
            }
        }
    }
}
