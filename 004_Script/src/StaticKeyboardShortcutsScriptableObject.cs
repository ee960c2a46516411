using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shortcuts a platform fixes: key strings such as "Ctrl+Z" with the command each triggers.
/// The user's own shortcuts cannot take these keys.
/// </summary>
public class StaticKeyboardShortcutsScriptableObject : ScriptableObject
{
    [Serializable]
    public class KeyboardShortcut
    {
        public string KeyString;
        public KeyboardShortcutItemT KeyboardShortcutItem;
    }

    public List<KeyboardShortcut> KeyboardShortcutsList = new List<KeyboardShortcut>();
}
