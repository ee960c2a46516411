/*
 * Pooled event whose Value carries a KeyboardShortcutItemT.
 */
namespace Script.Supports.Events
{
    public class StudioKeyboardShortcutEvent: CustomEvent<StudioKeyboardShortcutEvent, KeyboardShortcutItemT>
    {
    }
}
