// Stand-in for Unity's UI Toolkit: VisualElement keeps its children, classes, inline style and state; nothing is drawn, and
// its layout is only what its style sets in pixels or percent (zero-sized otherwise).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum PickingMode { Position, Ignore }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
        Vector3 scale { get; set; }
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    public abstract class Focusable : CallbackEventHandler
    {
        public abstract FocusController focusController { get; }
        public virtual bool focusable { get; set; }

        public virtual void Focus()
        {
            // Only focusable and enabledInHierarchy are checked here, whereas Unity also refuses
            // focus to an element that is hidden or has display None.
            if (focusable && (this as VisualElement)?.enabledInHierarchy != false) {
                focusController?.SwitchFocus(this);
            }
        }
    }

    public class VisualElement : Focusable, ITransform, IResolvedStyle, IVisualElementScheduler
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }

        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits
        {
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                if (bag.TryGetAttributeValue("name", out string s)) {
                    ve.name = s;
                }
                if (bag.TryGetAttributeValue("class", out s)) {
                    foreach (string c in s.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {
                        ve.AddToClassList(c);
                    }
                }
                if (bag.TryGetAttributeValue("tooltip", out s)) {
                    ve.tooltip = s;
                }
                if (bag.TryGetAttributeValue("focusable", out s)) {
                    // Text that bool.Parse cannot read throws here, whereas Unity's bool attribute
                    // falls back to its default.
                    ve.focusable = bool.Parse(s);
                }
                if (bag.TryGetAttributeValue("picking-mode", out s)) {
                    ve.pickingMode = Enum.Parse<PickingMode>(s, true);
                }
                // Of an inline style, only width and height in pixels or percent (the layout this stand-in has).
                foreach (string rule in bag.TryGetAttributeValue("style", out s) ? s.Split(';') : new string[0]) {
                    string[] pair = rule.Split(':');
                    if (pair.Length != 2 || !float.TryParse(pair[1].Trim().TrimEnd('%').Replace("px", ""), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float value)) continue;
                    var length = new Length(value, pair[1].Trim().EndsWith("%") ? LengthUnit.Percent : LengthUnit.Pixel);
                    if (pair[0].Trim() == "width") ve.style.width = length;
                    else if (pair[0].Trim() == "height") ve.style.height = length;
                }
            }
        }

        sealed class ScheduledItem : IVisualElementScheduledItem
        {
            public VisualElement element { get; init; }
        }

        internal readonly List<VisualElement> m_Children = new();
        readonly List<string> m_Classes = new();
        readonly InlineStyle m_Style = new();
        bool m_Enabled = true;
        Vector3 m_Position, m_Scale = Vector3.one;
        Quaternion m_Rotation = Quaternion.identity;
        internal Panel m_Panel;
        internal Rect m_LastLayout;
        internal bool m_LaidOut;
        // Takes its parent's size (the screen's at the top) where its style sets none: panel and document roots, viewports.
        internal bool m_Fill;

        public string name { get; set; }
        public string tooltip { get; set; }
        public PickingMode pickingMode { get; set; }
        public VisualElement parent { get; private set; }
        public IPanel panel => m_Panel;
        public override FocusController focusController => m_Panel?.focusController;
        public IStyle style => m_Style;
        public IResolvedStyle resolvedStyle => this;
        public ITransform transform => this;
        public IVisualElementScheduler schedule => this;
        public Hierarchy hierarchy => new Hierarchy(this);
        public virtual VisualElement contentContainer => this;
        public int childCount => contentContainer.m_Children.Count;
        public VisualElement this[int key] => contentContainer.m_Children[key];
        public bool enabledInHierarchy => m_Enabled && (parent == null || parent.enabledInHierarchy);

        public void SetEnabled(bool value) => m_Enabled = value;

        public void Add(VisualElement child) => contentContainer.hierarchy.Add(child);

        public void Insert(int index, VisualElement element) => contentContainer.hierarchy.Insert(index, element);

        public void Remove(VisualElement element) => contentContainer.hierarchy.Remove(element);

        public void RemoveAt(int index) => contentContainer.hierarchy.RemoveAt(index);

        public void Clear() => contentContainer.hierarchy.Clear();

        public void RemoveFromHierarchy() => parent?.hierarchy.Remove(this);

        // True for any descendant, as UI Toolkit's Contains.
        public bool Contains(VisualElement child)
        {
            for (var p = child?.parent; p != null; p = p.parent) {
                if (p == this) {
                    return true;
                }
            }
            return false;
        }

        public void AddToClassList(string className)
        {
            if (!m_Classes.Contains(className)) {
                m_Classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => m_Classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) {
                AddToClassList(className);
            }
            else {
                RemoveFromClassList(className);
            }
        }

        public bool ClassListContains(string cls) => m_Classes.Contains(cls);

        public void AddManipulator(IManipulator manipulator) => manipulator.target = this;

        public Rect layout
        {
            get {
                Rect p = parent?.layout ?? (m_Fill ? new Rect(0, 0, Screen.width, Screen.height) : default);
                if (style.display.value == DisplayStyle.None) {
                    return new Rect(Px(m_Style.left, p.width), Px(m_Style.top, p.height), 0, 0);
                }
                return new Rect(Px(m_Style.left, p.width), Px(m_Style.top, p.height), Px(m_Style.width, p.width, m_Fill), Px(m_Style.height, p.height, m_Fill));
            }
        }

        public Rect worldBound
        {
            get {
                // Only transform.position is added as a translation here; rotation and scale are
                // ignored, whereas Unity's worldBound applies the element's full transform.
                Rect l = layout, p = parent?.worldBound ?? default;
                return new Rect(p.x + l.x + m_Position.x, p.y + l.y + m_Position.y, l.width, l.height);
            }
        }

        static float Px(StyleLength length, float basis, bool fill = false)
        {
            if (length.keyword != StyleKeyword.Undefined) {
                return fill ? basis : 0;
            }
            return length.value.unit == LengthUnit.Percent ? length.value.value * basis / 100 : length.value.value;
        }

        // Called before each layout pass of the panel (ScrollView updates its scrollers here).
        internal virtual void OnLayout() { }

        DisplayStyle IResolvedStyle.display => m_Style.display.value;
        Background IResolvedStyle.backgroundImage => m_Style.backgroundImage.value;
        Vector3 ITransform.position { get => m_Position; set => m_Position = value; }
        Quaternion ITransform.rotation { get => m_Rotation; set => m_Rotation = value; }
        Vector3 ITransform.scale { get => m_Scale; set => m_Scale = value; }

        // Runs on the next frame of the engine loop.
        IVisualElementScheduledItem IVisualElementScheduler.Execute(Action timerUpdateEvent)
        {
            // The action is posted whether or not the element is attached to a panel, whereas
            // Unity holds scheduled items until the element is on a panel.
            EngineLoop.Post(timerUpdateEvent);
            return new ScheduledItem { element = this };
        }

        public struct Hierarchy
        {
            readonly VisualElement m_Owner;

            internal Hierarchy(VisualElement owner) => m_Owner = owner;

            public void Add(VisualElement child) => Insert(m_Owner.m_Children.Count, child);

            public void Insert(int index, VisualElement child)
            {
                if (child == null) {
                    throw new ArgumentException("Cannot insert null child");
                }
                if (child.parent == m_Owner) {
                    m_Owner.m_Children.Remove(child);
                }
                else {
                    child.RemoveFromHierarchy();
                }
                m_Owner.m_Children.Insert(Math.Min(index, m_Owner.m_Children.Count), child);
                child.parent = m_Owner;
                if (child.m_Panel != m_Owner.m_Panel) {
                    Panel.SetPanel(child, m_Owner.m_Panel);
                }
            }

            public void Remove(VisualElement child)
            {
                if (child == null || child.parent != m_Owner) {
                    throw new ArgumentException("This VisualElement is not my child");
                }
                RemoveAt(m_Owner.m_Children.IndexOf(child));
            }

            public void RemoveAt(int index)
            {
                var child = m_Owner.m_Children[index];
                m_Owner.m_Children.RemoveAt(index);
                child.parent = null;
                if (child.m_Panel != null) {
                    Panel.SetPanel(child, null);
                }
            }

            public void Clear()
            {
                while (m_Owner.m_Children.Count > 0) {
                    RemoveAt(m_Owner.m_Children.Count - 1);
                }
            }
        }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();

        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set {
                if (m_Target != null) {
                    UnregisterCallbacksFromTarget();
                }
                m_Target = value;
                if (m_Target != null) {
                    RegisterCallbacksOnTarget();
                }
            }
        }
    }

    public static class UQueryExtensions
    {
        // The first match in depth-first order, the element itself included.
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e is T t && (name == null || e.name == name) && (className == null || e.ClassListContains(className))) {
                return t;
            }
            foreach (var child in e.m_Children) {
                if (child.Q<T>(name, className) is { } found) {
                    return found;
                }
            }
            return null;
        }

        internal static void Collect<T>(VisualElement e, List<T> into) where T : VisualElement
        {
            if (e is T t) {
                into.Add(t);
            }
            foreach (var child in e.m_Children) {
                Collect(child, into);
            }
        }
    }
}
