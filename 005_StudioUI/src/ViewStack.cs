using System.Collections.Generic;

namespace Studio.UI
{
    public class ViewStack : IViewStack
    {
        /// <summary>
        /// Index 0 is the bottom of the stack and the last entry is the top.
        /// </summary>
        private readonly List<IView> _viewStack = new List<IView>();

        public void AddView(IView view)
        {
            _viewStack.Add(view);
            // The closure captures the view itself, so removal works by reference and does not
            // depend on the index the view was added at.
            view.Closed += () => View_Closed(view); // avoids removing the wrong index
        }

        public bool GetView<T>(out T view)
        {
            // Searches from the bottom up, so the oldest matching view wins when several match.
            for (int i = 0; i < _viewStack.Count; i++)
            {
                if (_viewStack[i] is T)
                {
                    view = (T)_viewStack[i];
                    return true;
                }
            }

            view = default(T);
            return false;
        }

        public IView GetViewAtTop()
        {
            if (_viewStack.Count > 0)
                return _viewStack[_viewStack.Count - 1];

            return null;
        }

        /// <summary>
        ///     Called on the root element of the view. Allows developer to send a payload with a custom event that will be
        ///     handled by any controller or view that is interested
        /// </summary>
        /// <param name="evt"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns>true if event object is stopped.</returns>
        public bool HandleCustomEvent<T>(T evt)
        {
            // Top-down order lets the frontmost view stop the event before lower views see it.
            for (int i = _viewStack.Count - 1; i >= 0; i--) // needs to go through the views from top last
            {
                if (_viewStack[i].HandleCustomEvent(evt))
                    return true;
            }

            return false;
        }

        void View_Closed(IView view)
        {
            // Remove takes out only the first occurrence, so a view added twice stays in the list
            // once.
            _viewStack.Remove(view);
        }
    }
}
