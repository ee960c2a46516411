using Studio.UI.Handler;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Hands the link ID of a clicked link tag in the target's text to the link handler.
    /// </summary>
    public class LinkClickManipulator : Manipulator
    {
        private readonly ILinkHandler _linkHandler;

        public LinkClickManipulator(ILinkHandler linkHandler)
        {
            _linkHandler = linkHandler;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerUpLinkTagEvent>(HandlePointerUpLinkTag);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerUpLinkTagEvent>(HandlePointerUpLinkTag);
        }

        private void HandlePointerUpLinkTag(PointerUpLinkTagEvent evt)
        {
            _linkHandler.OpenLink(evt.linkID);
        }
    }
}
