/*
 * Keeps a list of open views in the order they were added, removes each one when it raises Closed,
 * and routes keys and extra mouse buttons to the view on top. Key events come from two shortcut
 * managers, subscribed in Initialize and removed in Dispose. Tick polls mouse buttons 3 and 4 each
 * frame for back and forward navigation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit {
    /// <summary>
    /// Tracks views which are active on the screen.
    /// </summary>
    public class ViewStack : IViewStack, IInitializable, IDisposable, ITickable {
        public void AddView(IView view) {
            _viewStack.Add(view);
            // The lambda captures the view so the matching entry is removed on close; it is never
            // unsubscribed.
            view.Closed += () => View_Closed(view);
        }

        /// <summary>
        /// Searches from the bottom, so the earliest added view of type T is returned.
        /// </summary>
        public bool GetView<T>(out T view) {
            for (var i = 0; i < _viewStack.Count; i++) {
                var current = _viewStack[i];
                if (current is T match) {
                    view = match;
                    return true;
                }
            }

            view = default;
            return false;
        }

        public IView GetViewAtTop() {
            if (_viewStack.Count <= 0) {
                return null;
            }

            // The last added view is the top.
            return _viewStack[^1];
        }

        private void View_Closed(IView view) {
            _viewStack.Remove(view);
        }

        private readonly List<IView> _viewStack = new();

        public void HandleKey(KeyCode keyCode) {
            var viewAtTop = GetViewAtTop();

            if (viewAtTop == null) {
                return;
            }

            // A focused text field claims the key so it goes to typing instead of shortcuts. With
            // no view, or a top view that does not block key events, the key is left unclaimed.
            if (viewAtTop.IsTextFieldFocused) {
                KeyboardShortCutManager.IsKeyHandled = true;
                return;
            }

            if (!viewAtTop.BlockKeyEvents) {
                return;
            }

            // A shortcut the view handles comes first; otherwise Quit exits the studio; Backspace
            // falls back to back navigation only if nothing handled it. Past this point the key is
            // marked handled in every case, even when no action was taken.
            var keyHandled = false;
            if (KeyboardShortCutManager.current != null &&
                KeyboardShortCutManager.current.TryGetShortcutItem(keyCode, out var shortcut)) {
                if (viewAtTop.HandleKeyboardShortcut(shortcut)) {
                    keyHandled = true;
                }
                else if (shortcut == KeyboardShortcutItemT.Quit) {
                    keyHandled = true;
                    GameWorld.Current.ExitStudio();
                }
            }

            if (!keyHandled && keyCode == KeyCode.Backspace) {
                viewAtTop.HandleBackNavigation();
            }

            KeyboardShortCutManager.IsKeyHandled = true;
        }

        public void Initialize() {
            KeyboardShortCutManager.onKey += HandleKey;
            Ins_KeyboardShortCutManager.onKey += HandleKey;
        }

        public void Dispose() {
            KeyboardShortCutManager.onKey -= HandleKey;
            Ins_KeyboardShortCutManager.onKey -= HandleKey;
        }

        public void Tick() {
            var viewAtTop = GetViewAtTop();

            if (viewAtTop == null) {
                return;
            }

            // Back is checked first, so if both buttons go down in one frame only back navigation
            // runs.
            if (Input.GetMouseButtonDown(3)) {
                viewAtTop.HandleBackNavigation();
                return;
            }

            if (Input.GetMouseButtonDown(4)) {
                viewAtTop.HandleForwardNavigation();
                return;
            }
        }
    }
}
