/*
 * Swaps the cursor through an ICursorHandler while the pointer is over the target. The constructor
 * flag picks which pair of events drives it: mouse enter and leave on the whole element, or
 * pointer over and out of link tags. Registration and unregistration use the same pair. Enter sets
 * the stored cursor, and leave calls ResetState rather than restoring a saved cursor.
 */
using Studio.UI.Handler;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Changes the cursor while the pointer is over the target, or with onlyOnTextLink only over the link tags in its text.
    /// </summary>
    public class CursorManipulator<TCursor> : Manipulator
    {
        private readonly ICursorHandler<TCursor> _cursorHandler;
        private readonly TCursor _cursor;
        private readonly bool _onlyOnTextLink;

        public CursorManipulator(ICursorHandler<TCursor> cursorHandler, TCursor cursor, bool onlyOnTextLink = false)
        {
            _cursorHandler = cursorHandler;
            _cursor = cursor;
            _onlyOnTextLink = onlyOnTextLink;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // The flag is readonly and read at both registration and unregistration, so the pair
            // removed is always the pair that was added.
            if (_onlyOnTextLink)
            {
                target.RegisterCallback<PointerOverLinkTagEvent>(HandleEnter);
                target.RegisterCallback<PointerOutLinkTagEvent>(HandleLeave);
            }
            else
            {
                target.RegisterCallback<MouseEnterEvent>(HandleEnter);
                target.RegisterCallback<MouseLeaveEvent>(HandleLeave);
            }
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            if (_onlyOnTextLink)
            {
                target.UnregisterCallback<PointerOverLinkTagEvent>(HandleEnter);
                target.UnregisterCallback<PointerOutLinkTagEvent>(HandleLeave);
            }
            else
            {
                target.UnregisterCallback<MouseEnterEvent>(HandleEnter);
                target.UnregisterCallback<MouseLeaveEvent>(HandleLeave);
            }
        }

        /// <summary>
        /// Takes EventBase so one method serves both event pairs; the event's contents are not
        /// read.
        /// </summary>
        private void HandleEnter(EventBase evt)
        {
            _cursorHandler.UpdateState(_cursor);
        }

        private void HandleLeave(EventBase evt)
        {
            _cursorHandler.ResetState();
        }
    }
}
