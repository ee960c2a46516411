/*
 * A closable view that handles forward and back navigation and keyboard shortcuts, and reports
 * text-field focus and whether key events are blocked.
 */
using System;

namespace Script.UI_Script.Toolkit
{
    public interface IView
    {
        event Action Closed;

        bool IsTextFieldFocused { get; }
        bool BlockKeyEvents { get; }

        void Close();
        void HandleForwardNavigation();
        void HandleBackNavigation();
        bool HandleKeyboardShortcut(KeyboardShortcutItemT shortcut);
    }
}
