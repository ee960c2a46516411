using System.Collections.Generic;

namespace Script.Services
{
    public interface IKeyboardShortcutsMapService
    {
        /// <summary>
        /// Read-only view, so callers cannot add or remove shortcuts through it.
        /// </summary>
        IReadOnlyDictionary<string, KeyboardShortcutItemT> StaticKeyStringToShortcutItemDic { get; }
        
        /// <summary>
        /// Returns the shortcut string of a <see cref="KeyboardShortcutItemT"/> item or <see cref="string.Empty"/> if the item is not found
        /// </summary>
        bool TryGetShortcutString(KeyboardShortcutItemT item, out string shortcutString);
    }
}
