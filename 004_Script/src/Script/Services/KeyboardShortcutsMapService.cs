/*
 * Resolves which key string is shown for each shortcut action. Initialize loads the fixed bindings
 * from a ScriptableObject into a key-to-item map. It then builds the reverse item-to-key map from
 * those bindings plus the user's saved preferences. That map is rebuilt on each
 * KeyboardShortcutsUpdatedSignal, using the preference set picked from the StudioMode given at
 * construction.
 */
using System.Collections.Generic;
using Script.StudioZenject;
using Script.StudioZenject.Signals;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class KeyboardShortcutsMapService : IKeyboardShortcutsMapService, IInitializable
    {
        public static KeyboardShortcutsMapService Instance { get; private set; }

        public IReadOnlyDictionary<string, KeyboardShortcutItemT> StaticKeyStringToShortcutItemDic => _staticKeyStringToShortcutItemDic;
        
        /// <summary>
        /// Reverse lookup used by TryGetShortcutString, holding one key string per item.
        /// </summary>
        private readonly Dictionary<KeyboardShortcutItemT, string> _shortcutItemToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();

        /// <summary>
        /// Keys are stored trimmed and lowercased, so " Ctrl+S" is stored as "ctrl+s".
        /// </summary>
        private readonly Dictionary<string, KeyboardShortcutItemT> _staticKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();
        
        public KeyboardShortcutsMapService(Preferences preferences,
            StaticKeyboardShortcutsScriptableObject staticKeyboardShortcutsScriptableObject
            , StudioMode studioMode, SignalBus signalBus)
        {
            _preferences = preferences;
            _keyboardShortcutsScriptable = staticKeyboardShortcutsScriptableObject;
            _studioMode = studioMode;
            _signalBus = signalBus;
            Instance = this;
        }

        public void Initialize()
        {
            InitializeStaticShortcuts();
            UpdateShortcutsMap();
            _signalBus.Subscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);
        }

        public bool TryGetShortcutString(KeyboardShortcutItemT item, out string shortcutString)
        {
            if (_shortcutItemToKeyStringDic.TryGetValue(item, out var itemVal))
            {
                shortcutString = itemVal;
                return true;
            }

            // A miss yields an empty string, so callers can display the result without a null
            // check.
            shortcutString = string.Empty;
            return false;
        }

        /// <summary>
        /// Shortcuts combined between static-keys (those set in StaticKeyboardShortcutsScriptableObject_Default)
        /// and Preferences (saved preferences mapping)
        /// </summary>
        private void UpdateShortcutsMap()
        {
            // Static bindings are added before preferences, and TryAdd never overwrites. An item
            // bound in both places keeps its static key. When several keys map to one item, the
            // first pair enumerated wins.
            _shortcutItemToKeyStringDic.Clear();

            foreach (var pair in _staticKeyStringToShortcutItemDic)
            {
                _shortcutItemToKeyStringDic.TryAdd(pair.Value, pair.Key);
            }

            var keyboardShortcutPref = _studioMode == StudioMode.Instruction ? _preferences.Ins_KeyboardShortcutPref : _preferences.KeyboardShortcutPref;
            foreach (var pair in keyboardShortcutPref.KeyStringToShortcutItemDic)
            {
                _shortcutItemToKeyStringDic.TryAdd(pair.Value, pair.Key);
            }
        }

        private void InitializeStaticShortcuts()
        {
            _staticKeyStringToShortcutItemDic.Clear();
            foreach (var pair in _keyboardShortcutsScriptable.KeyboardShortcutsList)
            {
                // Add throws if two entries normalize to the same key, for example "Ctrl+S" and
                // "ctrl+s ".
                _staticKeyStringToShortcutItemDic.Add(pair.KeyString.Trim().ToLower(), pair.KeyboardShortcutItem);
            }
        }

        public void Dispose()
        {
            // Unsubscribing stops later signals from rebuilding the map of a disposed service.
            _signalBus.Unsubscribe<KeyboardShortcutsUpdatedSignal>(UpdateShortcutsMap);
            Instance = null;
        }

        private Preferences _preferences;
        private StaticKeyboardShortcutsScriptableObject _keyboardShortcutsScriptable;
        private StudioMode _studioMode;
        private SignalBus _signalBus;
    }
}
