using Cysharp.Threading.Tasks;
using System;
using UnityEngine.UIElements;

namespace Studio.UI
{
    public class ViewBase : IView
    {
        public event Action Closed;

        public IViewRoot ViewRoot { get; }
        public VisualElement VisualElement { get; protected set; }

        public virtual bool IsTextFieldFocused => VisualElement?.focusController?.focusedElement is TextField;

        private readonly UniTaskCompletionSource _closeCompletionSource;

        /// <summary>
        /// The view starts out with whatever root element the document has at construction time and
        /// follows later reloads through HandleViewReloaded.
        /// </summary>
        public ViewBase(IViewRoot viewRoot)
        {
            ViewRoot = viewRoot;
            VisualElement = ViewRoot.RootVisualElement;
            _closeCompletionSource = new UniTaskCompletionSource();
            ViewRoot.VisualTreeReloaded += HandleViewReloaded;
            viewRoot.ViewDestroyed += HandleViewRootDestroyed;
        }

        public virtual void Close()
        {
            // Close can be called after the root is already gone; IsDestroyed guards against
            // destroying it twice.
            if (!ViewRoot.IsDestroyed)
                ViewRoot.Destroy();
        }

        protected virtual void HandleViewReloaded()
        {
            VisualElement = ViewRoot.RootVisualElement;
        }

        /// <summary>
        /// Closed fires before the completion source is set, so handlers run before any AwaitClose
        /// continuation. TrySetResult makes a repeated destroy harmless.
        /// </summary>
        protected virtual void HandleViewRootDestroyed()
        {
            Closed?.Invoke();
            _closeCompletionSource.TrySetResult();
        }

        /// <summary>
        ///     Called on the root element of the view. Allows developer to send a payload with a custom event that will be
        ///     handled by any controller or view that is interested
        /// </summary>
        /// <param name="evt"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns>true if event object is stopped</returns>
        public virtual bool HandleCustomEvent<T>(T evt)
        {
            using CustomViewEvent e = CustomViewEvent.GetPooled(evt);
            // The event targets the focused element so that it propagates from there; with nothing
            // focused the target is null.
            e.target = VisualElement?.focusController?.focusedElement;
            VisualElement?.SendEvent(e);
            // Returns false when VisualElement is null, because the event is never sent.
            return e.isPropagationStopped;
        }

        public UniTask AwaitClose()
        {
            return _closeCompletionSource.Task;
        }
    }
}
