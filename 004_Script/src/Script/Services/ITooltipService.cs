/*
 * Shows a tooltip, optionally with a keyboard shortcut and a help link, hides it, and reports its
 * visibility and text.
 */
namespace Script.Services
{
    public interface ITooltipService
    {
        bool IsTooltipVisible { get; }
        string TooltipText { get; }

        void ShowTooltip(string text, KeyboardShortcutItemT shortcut = KeyboardShortcutItemT.None, string helpLink = null);
        void HideTooltip();
    }
}
