/*
 * Opens a text link when the pointer is released over its link tag, passing the tag's linkID
 * straight to Application.OpenURL as the address.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.UIElements.Experimental;

namespace Script.UI_Script.Toolkit {
    public class LinkClickManipulator : Manipulator {
        protected override void RegisterCallbacksOnTarget() {
            target.RegisterCallback<PointerUpLinkTagEvent>(HyperlinkOnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget() {
            target.UnregisterCallback<PointerUpLinkTagEvent>(HyperlinkOnPointerUp);
        }

        private void HyperlinkOnPointerUp(PointerUpLinkTagEvent evt) {
            Application.OpenURL(evt.linkID);
        }
    }
}
