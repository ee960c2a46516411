using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings page for keyboard shortcuts, in the building screen's preferences window or the
/// instruction maker's, for that screen's shortcut manager. Edits go into a copy of the manager's
/// map, which the window's Okay applies with UpdateShortcut, so a cancel leaves the keys as they
/// were.
/// </summary>
public class Preference_KeyboardShortcut : MonoBehaviour
{
    private Func<KeyboardShortcutItemT, string, bool> checkIsValid;
    Ins_PreferencesWindow insPreferencesWindow;
    Transform item_Tr_WaitingForKey;
    Transform itemList_Tr;
    private Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic;
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic;
    private KeyboardShortcutItemT m_waitingItem;
    PreferencesWindow preferencesWindow;
    [SerializeField] GameObject shortcutItemPrefab;
    private Action<Dictionary<string, KeyboardShortcutItemT>> updateShortcut;

    private void HandleOkay()
    {
        updateShortcut(m_keyStringToShortcutItemDic);
    }

    void Start()
    {
        getComponents();
        initComponenets();
        initEventListener();
    }

    /// <summary>
    /// The key string is built as the managers build it for a key press: Shift, Cmd, Ctrl, Alt,
    /// then the key, lower-cased. A modifier pressed alone is not taken. A key that another command
    /// holds, in the manager's map or in the edits, is refused and the item keeps its key.
    /// </summary>
    private void HandleKey(KeyCode key)
    {
        if (item_Tr_WaitingForKey == null)
            return;

        KeyboardShortCutManager.IsKeyHandled = true;

        if (key >= KeyCode.RightShift && key <= KeyCode.LeftCommand)
            return;

        var item = m_waitingItem;
        string keyString = (KeyboardShortCutManager.IsShift ? "Shift+" : "") + (KeyboardShortCutManager.IsCommand ? "Cmd+" : "")
            + (KeyboardShortCutManager.IsCtrl ? "Ctrl+" : "") + (KeyboardShortCutManager.IsAlt ? "Alt+" : "") + key;
        keyString = keyString.ToLower().Trim();

        if (checkIsValid(item, keyString)
            && (!m_keyStringToShortcutItemDic.TryGetValue(keyString, out var holder) || holder == item))
        {
            string oldKeyString = getKeyString(item);
            if (oldKeyString != null)
                m_keyStringToShortcutItemDic.Remove(oldKeyString);
            m_keyStringToShortcutItemDic[keyString] = item;

            if (preferencesWindow != null)
                preferencesWindow.IsChanged = true;
            if (insPreferencesWindow != null)
                insPreferencesWindow.IsChanged = true;
        }

        updateItem(item_Tr_WaitingForKey, item);
        item_Tr_WaitingForKey = null;
    }

    private string getKeyString(KeyboardShortcutItemT item)
    {
        foreach (var pair in m_keyStringToShortcutItemDic)
        {
            if (pair.Value == item)
                return pair.Key;
        }

        return null;
    }

    void updateItem(Transform item_Tr, KeyboardShortcutItemT item)
    {
        item_Tr.Find("key").GetComponent<UILabel>().text = getKeyString(item) ?? "";
        item_Tr.GetComponent<SBButton>().IsChecked = false;
    }

    /// <summary>
    /// The instruction maker's window takes Ins_KeyboardShortCutManager, the building screen's
    /// KeyboardShortCutManager; both offer the same calls.
    /// </summary>
    private void getComponents()
    {
        preferencesWindow = GetComponentInParent<PreferencesWindow>();
        insPreferencesWindow = GetComponentInParent<Ins_PreferencesWindow>();

        itemList_Tr = transform.Find("Scroll View").Find("flowLayout");

        if (insPreferencesWindow != null)
        {
            var manager = Ins_KeyboardShortCutManager.current;
            m_familyNameToCustomShortcutItemListDic = manager.FamilyNameToCustomShortcutItemListDic;
            m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>(manager.KeyStringToShortcutItemDic);
            checkIsValid = manager.CheckIsValid;
            updateShortcut = manager.UpdateShortcut;
        }
        else
        {
            var manager = KeyboardShortCutManager.current;
            m_familyNameToCustomShortcutItemListDic = manager.FamilyNameToCustomShortcutItemListDic;
            m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>(manager.KeyStringToShortcutItemDic);
            checkIsValid = manager.CheckIsValid;
            updateShortcut = manager.UpdateShortcut;
        }
    }

    /// <summary>
    /// One item per command a user may remap, named after the command, with its key.
    /// </summary>
    private void initComponenets()
    {
        foreach (var pair in m_familyNameToCustomShortcutItemListDic)
        {
            foreach (var item in pair.Value)
            {
                if (item.IsStaticShortcut())
                    continue;

                var item_Tr = Instantiate(shortcutItemPrefab, itemList_Tr).transform;
                item_Tr.name = item.ToString();
                item_Tr.Find("name").GetComponent<UILabel>().text = item.ToString();
                updateItem(item_Tr, item);

                EventDelegate.Add(item_Tr.GetComponent<SBButton>().onClick, () =>
                {
                    if (item_Tr_WaitingForKey != null)
                        item_Tr_WaitingForKey.GetComponent<SBButton>().IsChecked = false;

                    item_Tr_WaitingForKey = item_Tr;
                    m_waitingItem = item;
                    item_Tr.GetComponent<SBButton>().IsChecked = true;
                });
            }
        }
    }

    private void initEventListener()
    {
        if (insPreferencesWindow != null)
        {
            Ins_KeyboardShortCutManager.onKey += HandleKey;
            Ins_PreferencesWindow.onOkay += HandleOkay;
        }
        else
        {
            KeyboardShortCutManager.onKey += HandleKey;
            preferencesWindow.OnOkay += HandleOkay;
        }
    }

    private void OnDestroy()
    {
        Ins_KeyboardShortCutManager.onKey -= HandleKey;
        Ins_PreferencesWindow.onOkay -= HandleOkay;
        KeyboardShortCutManager.onKey -= HandleKey;

        if (preferencesWindow != null)
            preferencesWindow.OnOkay -= HandleOkay;
    }
}
