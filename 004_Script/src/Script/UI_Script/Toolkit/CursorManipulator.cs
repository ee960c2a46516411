/*
 * Switches the shared mouse cursor while the pointer is over the target element, or only over link
 * tags inside its text, and sets the normal cursor when the pointer leaves. The constructor fixes
 * which pair of events is used. The register and unregister overrides branch on the same readonly
 * flag, so the callbacks removed always match those added.
 */
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Script.UI_Script.Toolkit {
    public class CursorManipulator : Manipulator {
        private readonly MouseCursorManager.MouseState _cursorType;
        private readonly bool _onlyOnTextLink;

        /// <summary>
        /// cursorType is applied on enter or on link hover. Leaving always sets MouseState.Normal,
        /// not whatever cursor was active before entering, so an inner element leaving into an
        /// outer one with its own cursor leaves Normal showing.
        /// </summary>
        public CursorManipulator(MouseCursorManager.MouseState cursorType, bool onlyOnTextLink = false) {
            _cursorType = cursorType;
            _onlyOnTextLink = onlyOnTextLink;
        }

        protected override void RegisterCallbacksOnTarget() {
            if (_onlyOnTextLink) {
                target.RegisterCallback<PointerOverLinkTagEvent>(HyperlinkOnPointerOver);
                target.RegisterCallback<PointerOutLinkTagEvent>(HyperlinkOnPointerOut);
            }
            else {
                target.RegisterCallback<MouseEnterEvent>(MouseEnter);
                target.RegisterCallback<MouseLeaveEvent>(MouseLeave);
            }
        }

        protected override void UnregisterCallbacksFromTarget() {
            if (_onlyOnTextLink) {
                target.UnregisterCallback<PointerOverLinkTagEvent>(HyperlinkOnPointerOver);
                target.UnregisterCallback<PointerOutLinkTagEvent>(HyperlinkOnPointerOut);
            }
            else {
                target.UnregisterCallback<MouseEnterEvent>(MouseEnter);
                target.UnregisterCallback<MouseLeaveEvent>(MouseLeave);
            }
        }

        private void MouseEnter(MouseEnterEvent e) {
            MouseCursorManager.Current.UpdateState(_cursorType);
        }

        private void MouseLeave(MouseLeaveEvent e) {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }

        private void HyperlinkOnPointerOver(PointerOverLinkTagEvent e) {
            MouseCursorManager.Current.UpdateState(_cursorType);
        }

        private void HyperlinkOnPointerOut(PointerOutLinkTagEvent e) {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }
}
