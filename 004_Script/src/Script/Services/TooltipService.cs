/*
 * Drives one shared tooltip panel. It adds a title-cased keyboard shortcut, and a Ctrl+Click hint
 * when a help link is given. Clicking the panel opens that link, and the panel hides when UICamera
 * reports hover ending.
 */
using System;
using System.Globalization;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class TooltipService : ITooltipService, IInitializable, IDisposable
    {
        public static TooltipService Instance { get; private set; }
        
        public bool IsTooltipVisible => _tooltipPanel.IsVisible;
        public string TooltipText => _tooltipPanel.CurrentText;
        
        private readonly IKeyboardShortcutsMapService _keyboardShortcutsMapService;
        private readonly TooltipPanel _tooltipPanel;
        private string _helpLink;

        public TooltipService(IKeyboardShortcutsMapService keyboardShortcutsMapService, TooltipPanel.Factory tooltipPanelFactory)
        {
            _keyboardShortcutsMapService = keyboardShortcutsMapService;
            // One panel is created per service and reused for every tooltip; its click handler
            // opens the current help link.
            _tooltipPanel = tooltipPanelFactory.Create();
            _tooltipPanel.Clicked += HandleTooltipPanelClicked;
        }

        public void ShowTooltip(string text, KeyboardShortcutItemT shortcut = KeyboardShortcutItemT.None, string helpLink = null)
        {
            var displayText = text;
            // The shortcut is appended only when it is mapped to a non-empty string, for example
            // text "Save" with shortcut "shift" shows "Save (Shift)".
            if (shortcut != KeyboardShortcutItemT.None &&
                _keyboardShortcutsMapService.TryGetShortcutString(shortcut, out var shortcutString) &&
                !string.IsNullOrEmpty(shortcutString))
            {
                displayText += " (" + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(shortcutString) + ")";
            }

            // Stored on every call, so a tooltip without a link clears the previous one. Clicks
            // are intercepted only when a link is present.
            _helpLink = helpLink;
            if (!string.IsNullOrEmpty(helpLink))
            {
                displayText += "\nCtrl + Click for more info";
            }

            _tooltipPanel.ShowTooltip(displayText);
            _tooltipPanel.InterceptClicks = !string.IsNullOrEmpty(_helpLink);
        }

        public void HideTooltip()
        {
            _tooltipPanel.HideTooltip();
        }
        
        private void HandleTooltipPanelClicked()
        {
            Application.OpenURL(_helpLink);
        }

        /// <summary>
        /// Any hover-exit reported by UICamera hides the tooltip, whichever object it was for.
        /// </summary>
        private void HandleUICameraOnHover(GameObject go, bool state)
        {
            if (!state)
            {
                HideTooltip();
            }
        }

        public void Initialize()
        {
            Instance = this;
            
            UICamera.onHover += HandleUICameraOnHover;
        }
        
        /// <summary>
        /// Closes the panel and detaches the hover handler added in Initialize.
        /// </summary>
        public void Dispose()
        {
            _tooltipPanel.Close();
            Instance = null;
            UICamera.onHover -= HandleUICameraOnHover;
        }
    }
}
