/*
 * Adapts the generic Studio UI helpers to this app's mouse cursor states and tooltip data, and
 * gives views a base class that routes keyboard events. The cursor manipulator always binds to the
 * shared MouseCursorManager.Current. The HTML formatter overrides manipulator creation so links it
 * formats get that same manipulator type. The tooltip manipulator keeps a StudioTooltip value, and
 * each property setter rebuilds that value from the current one so that changing one field keeps
 * the other two. StudioViewBase lets the base view try an event first, then consumes shortcut and
 * key-down events while a text field is focused or while a subclass blocks keys.
 */
using Script.Services;
using Script.Supports.Events;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using System;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit
{
    public class StudioCursorManipulator : CursorManipulator<MouseCursorManager.MouseState>
    {
        public StudioCursorManipulator(MouseCursorManager.MouseState cursorType, bool onlyOnTextLink = false)
            : base(MouseCursorManager.Current, cursorType, onlyOnTextLink)
        {
        }
    }

    public class StudioHTMLFormatter : HTMLToVisualElementFormatter<MouseCursorManager.MouseState>
    {
        /// <summary>
        /// Passes MouseState.Link to the base as the cursor state for formatted links; the second
        /// base argument is passed as null.
        /// </summary>
        public StudioHTMLFormatter(ILinkHandler linkHandler) : base(linkHandler, null, MouseCursorManager.MouseState.Link)
        {
        }

        /// <summary>
        /// Overridden so every manipulator the base formatter creates is a StudioCursorManipulator
        /// tied to MouseCursorManager.Current.
        /// </summary>
        protected override CursorManipulator<MouseCursorManager.MouseState> CreateCursorManipulator(MouseCursorManager.MouseState cursor, bool onlyOnTextLink)
        {
            return new StudioCursorManipulator(cursor, onlyOnTextLink);
        }
    }

    public class StudioTooltipManipulator : TooltipManipulator<StudioTooltip>
    {
        public string TooltipText
        {
            get => TooltipData.Text;
            // Assigns a whole new StudioTooltip built from the current Shortcut and HelpLinkKey,
            // so only Text changes; the next two properties follow the same pattern for their own
            // field.
            set => TooltipData = new StudioTooltip
            {
                Text = value,
                Shortcut = TooltipData.Shortcut,
                HelpLinkKey = TooltipData.HelpLinkKey
            };
        }

        public KeyboardShortcutItemT Shortcut
        {
            get => TooltipData.Shortcut;
            set => TooltipData = new StudioTooltip
            {
                Text = TooltipData.Text,
                Shortcut = value,
                HelpLinkKey = TooltipData.HelpLinkKey
            };
        }
        public ExternalLinkKeyEnum HelpLinkKey
        {
            get => TooltipData.HelpLinkKey;
            set => TooltipData = new StudioTooltip
            {
                Text = TooltipData.Text,
                Shortcut = TooltipData.Shortcut,
                HelpLinkKey = value
            };
        }

        public StudioTooltipManipulator(ITooltipHandler<StudioTooltip> tooltipHandler, string text = null,
            KeyboardShortcutItemT shortcutItem = KeyboardShortcutItemT.None, ExternalLinkKeyEnum helpLinkKey = ExternalLinkKeyEnum.None,
            float timeDelay = 0.5f, bool allowClick = false)
            : base(tooltipHandler, new StudioTooltip { Text = text, Shortcut = shortcutItem, HelpLinkKey = helpLinkKey },
                timeDelay, allowClick)
        {
        }
    }

    public struct StudioTooltip : ITooltipData, IEquatable<StudioTooltip>
    {
        public string Text { get; set; }

        public KeyboardShortcutItemT Shortcut { get; set; }
        public ExternalLinkKeyEnum HelpLinkKey { get; set; }

        /// <summary>
        /// True only when a help link key is set, for example HelpLinkKey = None gives false.
        /// </summary>
        public bool StopClickPropagation => HelpLinkKey != ExternalLinkKeyEnum.None;

        public bool Equals(StudioTooltip other)
        {
            // Value equality over all three members; Text is compared as string contents, not by
            // reference.
            return Text == other.Text && Shortcut == other.Shortcut && HelpLinkKey == other.HelpLinkKey;
        }

        public override bool Equals(object obj)
        {
            return obj is StudioTooltip other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same three members that Equals compares, with the enums cast to int, so
            // equal tooltips produce equal hashes.
            return HashCode.Combine(Text, (int)Shortcut, (int)HelpLinkKey);
        }
    }

    public class StudioViewBase : Studio.UI.ViewBase
    {
        public StudioViewBase(Studio.UI.IViewRoot viewRoot) : base(viewRoot)
        {
        }

        /// <summary>
        /// Order matters: the base view gets the first chance and any event it handles stops here.
        /// A shortcut is consumed if HandleKeyboardShortcutEvent returns true or keys are blocked.
        /// A key-down is consumed if a text field has focus or keys are blocked. Every other event
        /// returns false.
        /// </summary>
        public override bool HandleCustomEvent<T>(T evt)
        {
            if (base.HandleCustomEvent(evt))
            {
                return true;
            }

            switch (evt)
            {
                case StudioKeyboardShortcutEvent studioKeyboardShortcutEvent:
                    {
                        if (HandleKeyboardShortcutEvent(studioKeyboardShortcutEvent.Value))
                        {
                            return true;
                        }
                        if (BlockKeyEvents)
                        {
                            return true;
                        }

                        break;
                    }
                case NGUIKeyDownEvent:
                    {
                        if (IsTextFieldFocused)
                        {
                            return true;
                        }
                        if (BlockKeyEvents)
                        {
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Subclasses override this to swallow every shortcut and key-down event that nothing else
        /// handled.
        /// </summary>
        protected virtual bool BlockKeyEvents => false;

        protected virtual bool HandleKeyboardShortcutEvent(KeyboardShortcutItemT evt)
        {
            // By default a shortcut counts as handled whenever a text field has focus, so it is
            // consumed while the user types.
            return IsTextFieldFocused;
        }
    }
}
