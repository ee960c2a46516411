// Stand-in for Unity's UI Toolkit: callbacks and event dispatch (trickle down, at target, bubble up, default action); no input is read.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each handler keeps a list of callbacks, one for each delegate and phase, filtered by exact
    /// event type. SendEvent collects the target's ancestors and runs trickle-phase callbacks from
    /// the outermost ancestor inward. It then runs both phases' callbacks on the target, then
    /// bubble-phase callbacks outward, and last the target's DefaultAction unless PreventDefault
    /// was called. StopPropagation halts the walk at the next element, and StopImmediatePropagation
    /// also skips the remaining callbacks of the current element. Each event type's constructor
    /// fixes whether it trickles, bubbles or is dropped for a disabled target.
    /// </summary>
    public enum TrickleDown { NoTrickleDown, TrickleDown }

    public delegate void EventCallback<in TEventType>(TEventType evt);
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class CallbackEventHandler : IEventHandler
    {
        readonly record struct Callback(Delegate Key, bool Trickle, Type Type, Action<EventBase> Invoke);

        readonly List<Callback> m_Callbacks = new();

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => Register(new Callback(callback, useTrickleDown == TrickleDown.TrickleDown, typeof(TEventType), e => callback((TEventType)e)));

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
            => Register(new Callback(callback, useTrickleDown == TrickleDown.TrickleDown, typeof(TEventType), e => callback((TEventType)e, userArgs)));

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
            => m_Callbacks.RemoveAll(c => c.Key.Equals(callback) && c.Trickle == (useTrickleDown == TrickleDown.TrickleDown));

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
            => m_Callbacks.RemoveAll(c => c.Key.Equals(callback) && c.Trickle == (useTrickleDown == TrickleDown.TrickleDown));

        // A callback registered twice for the same phase is kept once; its user args are replaced.
        void Register(Callback callback)
        {
            int i = m_Callbacks.FindIndex(c => c.Key.Equals(callback.Key) && c.Trickle == callback.Trickle);
            if (i >= 0) {
                m_Callbacks[i] = callback;
            }
            else {
                m_Callbacks.Add(callback);
            }
        }

        // Dispatches to the event's target (this element when none is set) and along its ancestors.
        public void SendEvent(EventBase e)
        {
            e.target ??= this;
            var target = (CallbackEventHandler)e.target;
            var element = target as VisualElement;
            if (e.skipDisabled && element != null && !element.enabledInHierarchy) {
                return;
            }
            var path = new List<VisualElement>();
            for (var p = element?.parent; p != null; p = p.parent) {
                path.Add(p);
            }
            for (int i = path.Count - 1; e.tricklesDown && i >= 0 && !e.isPropagationStopped; i--) {
                path[i].Invoke(e, true, false);
            }
            if (!e.isPropagationStopped) {
                target.Invoke(e, true, true);
            }
            for (int i = 0; e.bubbles && i < path.Count && !e.isPropagationStopped; i++) {
                path[i].Invoke(e, false, true);
            }
            if (!e.isDefaultPrevented) {
                target.DefaultAction(e);
            }
        }

        internal void Invoke(EventBase e, bool trickle, bool bubble)
        {
            if (m_Callbacks.Count == 0) {
                return;
            }
            foreach (var c in m_Callbacks.ToArray()) {
                if (e.isImmediatePropagationStopped) {
                    return;
                }
                if (c.Type == e.GetType() && (c.Trickle ? trickle : bubble)) {
                    c.Invoke(e);
                }
            }
        }

        // What a control does with an event after its callbacks ran (Button clicks, Toggle flips).
        internal virtual void DefaultAction(EventBase e) { }
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }
        public bool bubbles { get; protected set; }
        public bool tricklesDown { get; protected set; }
        internal bool skipDisabled;
        public bool isPropagationStopped { get; private set; }
        internal bool isImmediatePropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation() => isPropagationStopped = isImmediatePropagationStopped = true;

        public void PreventDefault() => isDefaultPrevented = true;

        /// <summary>
        /// Does nothing in this stub, whereas Unity's Dispose returns the event to its pool.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// Creates a fresh event on every call in this stub, whereas Unity reuses instances from a
        /// pool.
        /// </summary>
        public static T GetPooled() => new T();
    }

    public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
    {
        protected PointerEventBase() => bubbles = tricklesDown = skipDisabled = true;

        public Vector3 position { get; internal set; }
        public EventModifiers modifiers { get; internal set; }
        public bool ctrlKey => (modifiers & EventModifiers.Control) != 0;
        public bool commandKey => (modifiers & EventModifiers.Command) != 0;
    }

    public class ClickEvent : PointerEventBase<ClickEvent> { }

    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent> { }

    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        public PointerLeaveEvent() => bubbles = false;
    }

    public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
    {
        protected MouseEventBase() => bubbles = tricklesDown = skipDisabled = true;
    }

    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent>
    {
        public MouseEnterEvent() => bubbles = false;
    }

    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
    {
        public MouseLeaveEvent() => bubbles = false;
    }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; internal set; }
    }

    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyDownEvent() => bubbles = tricklesDown = skipDisabled = true;

        public KeyCode keyCode { get; internal set; }
        public EventModifiers modifiers { get; internal set; }
    }

    public class NavigationMoveEvent : EventBase<NavigationMoveEvent>
    {
        public enum Direction { None, Left, Up, Right, Down, Next, Previous }

        public NavigationMoveEvent() => bubbles = tricklesDown = skipDisabled = true;

        public Direction direction { get; internal set; }
    }

    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent>
    {
        public NavigationSubmitEvent() => bubbles = tricklesDown = skipDisabled = true;
    }

    public abstract class FocusEventBase<T> : EventBase<T> where T : FocusEventBase<T>, new()
    {
        protected FocusEventBase() => bubbles = tricklesDown = true;

        public Focusable relatedTarget { get; internal set; }
    }

    public class FocusInEvent : FocusEventBase<FocusInEvent> { }

    public class FocusOutEvent : FocusEventBase<FocusOutEvent> { }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public ChangeEvent() => bubbles = tricklesDown = true;

        public T previousValue { get; private set; }
        public T newValue { get; private set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
    }

    public class AttachToPanelEvent : EventBase<AttachToPanelEvent> { }

    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { }
}

namespace UnityEngine.UIElements.Experimental
{
    public abstract class PointerLinkTagEvent<T> : PointerEventBase<T> where T : PointerLinkTagEvent<T>, new()
    {
        public string linkID { get; internal set; }
    }

    public class PointerOverLinkTagEvent : PointerLinkTagEvent<PointerOverLinkTagEvent> { }

    public class PointerOutLinkTagEvent : PointerLinkTagEvent<PointerOutLinkTagEvent> { }

    public class PointerUpLinkTagEvent : PointerLinkTagEvent<PointerUpLinkTagEvent> { }
}
