/*
 * Base view that wraps an IViewRoot, keeps VisualElement pointing at the root's current element
 * across reloads, and turns the root's destruction into a Closed event.
 */
using System;

namespace Script.UI_Script.Toolkit {
    public class ViewBase : IView {
        public IViewRoot ViewRoot { get; }

        public UnityEngine.UIElements.VisualElement VisualElement { get; protected set; }

        public virtual bool IsTextFieldFocused =>
            VisualElement?.focusController?.focusedElement is UnityEngine.UIElements.TextField;

        /// <summary>
        /// Override this property to configure logics for textfield and keyboard events
        /// </summary>
        public virtual bool BlockKeyEvents => false;

        public event Action Closed;

        /// <summary>
        /// Subscribing here means Closed fires whenever the root is destroyed, whether through
        /// Close or by any other path.
        /// </summary>
        public ViewBase(IViewRoot viewRoot) {
            this.ViewRoot = viewRoot;
            VisualElement = ViewRoot.RootVisualElement;
            ViewRoot.VisualTreeReloaded += HandleViewReloaded;
            viewRoot.ViewDestroyed += HandleViewRootDestroyed;
        }

        /// <summary>
        /// Close only destroys the root; Closed is raised later from the root's destroy callback.
        /// The IsDestroyed check keeps a second Close from destroying again.
        /// </summary>
        public virtual void Close() {
            if (!ViewRoot.IsDestroyed) {
                ViewRoot.Destroy();
            }
        }

        protected virtual void HandleViewReloaded() {
            VisualElement = ViewRoot.RootVisualElement;
        }

        protected virtual void HandleViewRootDestroyed() {
            Closed?.Invoke();
        }

        public virtual void HandleForwardNavigation() { }

        /// <summary>
        /// Back navigation closes the view by default, while forward navigation and shortcuts do
        /// nothing unless overridden.
        /// </summary>
        public virtual void HandleBackNavigation() {
            Close();
        }

        public virtual bool HandleKeyboardShortcut(KeyboardShortcutItemT shortcut) {
            return false;
        }
    }
}
