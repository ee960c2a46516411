/*
 * Turns Unity GUI key-down events into editor commands, using a live map from lowercase key
 * strings such as "shift+ctrl+v" to KeyboardShortcutItemT values. OnGUI hands each KeyDown to
 * PreprocessKeyDownEvent, which fills in navigation key codes and drops a Cmd+V repeated within a
 * second, then calls OnKey. OnKey notifies onKey listeners and routes the key either to handleKey
 * or to the text-box handler for the platform. Those handlers build the key string from modifier
 * state polled through Input, look it up, and switch on the item to call menu handlers, the step
 * editor, page design or preferences. The map is loaded from Preferences in initDictionary at
 * Start, merged with static shortcuts from the injected service, given platform defaults when
 * empty, and trimmed to one key per item. UpdateShortcut replaces it, and both paths fire
 * KeyboardShortcutsUpdatedSignal.
 */
using Script.Backend;
using Script.InstructionMaker;
using Script.Services;
using Script.StudioZenject.Signals;
using Zenject;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

using UnityEngine;
using Event = UnityEngine.Event;

public class Ins_KeyboardShortCutManager : MonoBehaviour
{
    /// <summary>
    /// Static handler slot typed by OverwriteNotoficationDelegate; any subscriber receives a
    /// command, a shortcut string and a second command.
    /// </summary>
    public static Ins_KeyboardShortCutManager.OverwriteNotoficationDelegate onShortcutOverwrited;

    /// <summary>
    /// The three fields below are set only by the injected Init method, so every method that
    /// reaches them needs injection to have happened first.
    /// </summary>
    private Ins_PageDesignZoomController _insPageDesignZoomController;
    private SignalBus _signalBus;
    private IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    /// <summary>
    /// Groups of customizable items under family names, filled once in initDictionary; a second
    /// fill would throw on the repeated "File" key.
    /// </summary>
    public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic => m_familyNameToCustomShortcutItemListDic;
    private Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();
    /// <summary>
    /// Live map that handleKey, handleKey_inTextBox_Window and CheckIsValid consult; keys are
    /// lowercase, with modifier prefixes in the order shift, cmd, ctrl, alt.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic => m_keyStringToShortcutItemDic;
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

    /// <summary>
    /// Set on a first Cmd+V and cleared when a second one inside a second is swallowed; works
    /// together with lastPasteTime.
    /// </summary>
    private bool ignoreDuplicatedPaste;
    /// <summary>
    /// Records whether the UI selection was a text box when OnKey last ran.
    /// </summary>
    private bool isLastSelectedItemTextBox;
    /// <summary>
    /// RealTime.time of the last Cmd+V that was let through.
    /// </summary>
    private float lastPasteTime;

    /// <summary>
    /// Static handle to the live instance, set in Start after the map is built and cleared in
    /// OnDestroy.
    /// </summary>
    public static Ins_KeyboardShortCutManager current;

    public delegate void KeyCodeDelegate(KeyCode key);
    /// <summary>
    /// Receives every key that reaches OnKey while IgnoreEvent is false, including keys that the
    /// UICamera tag filter later stops.
    /// </summary>
    public static KeyCodeDelegate onKey;

    /// <summary>
    /// Default map, built separately from the live map so that reading it never alters the user's
    /// bindings.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic;

    public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic
    {
        get
        {
            // Built lazily on first access and cached afterwards, using the same steps as a fresh
            // initDictionary: static shortcuts, then platform defaults, then duplicate removal.
            if (m_DefaultKeyStringToShortcutItemDic == null)
            {
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);
                // The platform defaults use Dictionary.Add, which throws if a static shortcut
                // already holds one of their key strings.
                if (Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.OSXEditor)
                {
                    resetCustomShortcut_Mac(m_DefaultKeyStringToShortcutItemDic);
                }
                else
                {
                    resetCustomShortcut_Win(m_DefaultKeyStringToShortcutItemDic);
                }
                removeDuplicatedKeyMap(m_DefaultKeyStringToShortcutItemDic);
            }
            return m_DefaultKeyStringToShortcutItemDic;
        }    }

    /// <summary>
    /// When true, OnKey returns at once, so neither onKey listeners nor any handler sees the key.
    /// </summary>
    public bool IgnoreEvent
    {
        get;
        set;
    }

    /// <summary>
    /// Checked only on the text-box path, where a matched shortcut is passed to
    /// HandleUnSupportedShortcut and not dispatched.
    /// </summary>
    public bool IsTutorialModeOn
    {
        get;
        set;
    }

    /// <summary>
    /// True only on macOS with a Command key held; on other platforms it is always false, so
    /// Windows key strings never contain "cmd+".
    /// </summary>
    public static bool IsCommand
    {
        get
        {
            RuntimePlatform platform = Application.platform;
            return (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer) && (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
        }
    }

    /// <summary>
    /// Polled from Input for the current frame, not read from the GUI event's modifiers; the same
    /// holds for IsShift and IsAlt.
    /// </summary>
    public static bool IsCtrl
    {
        get
        {
            return (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
        }
    }

    public static bool IsShift
    {
        get
        {
            return (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
        }
    }

    public static bool IsAlt
    {
        get
        {
            return (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt));
        }
    }

    /// <summary>
    /// Builds the family groups, loads the stored key map, adds defaults where needed and removes
    /// surplus keys per item. It uses _signalBus and _keyboardShortcutsMapService, so it can run
    /// only after Init.
    /// </summary>
    private void initDictionary()
    {
        List<KeyboardShortcutItemT> tempList = new List<KeyboardShortcutItemT>();
        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("File", tempList);
        tempList.Add(KeyboardShortcutItemT.Open);
        tempList.Add(KeyboardShortcutItemT.Save);
        tempList.Add(KeyboardShortcutItemT.SaveAs);
        tempList.Add(KeyboardShortcutItemT.Quit);
        tempList.Add(KeyboardShortcutItemT.Ins_ExportAs);
        
        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Edit", tempList);
        tempList.Add(KeyboardShortcutItemT.Undo);
        tempList.Add(KeyboardShortcutItemT.Redo);
        tempList.Add(KeyboardShortcutItemT.Delete);

        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Arrange", tempList);
        tempList.Add(KeyboardShortcutItemT.Ins_BringForward);
        tempList.Add(KeyboardShortcutItemT.Ins_BringtoFront);
        tempList.Add(KeyboardShortcutItemT.Ins_SendBackward);
        tempList.Add(KeyboardShortcutItemT.Ins_SendtoBack);
        
        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("View", tempList);
        tempList.Add(KeyboardShortcutItemT.Ins_ToggleNavigator);
        tempList.Add(KeyboardShortcutItemT.Ins_ToggleInspector);
        
        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Toolbar", tempList);
        tempList.Add(KeyboardShortcutItemT.SelectMode_Default);
        tempList.Add(KeyboardShortcutItemT.SelectMode_Color);
        tempList.Add(KeyboardShortcutItemT.SelectMode_Type);
        tempList.Add(KeyboardShortcutItemT.SelectMode_Color_Type);
        tempList.Add(KeyboardShortcutItemT.SelectMode_Connected);
        tempList.Add(KeyboardShortcutItemT.SelectMode_CycleMode);
        tempList.Add(KeyboardShortcutItemT.SelectMode_InvertSelection);

        tempList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Step Editor", tempList);
        tempList.Add(KeyboardShortcutItemT.CreateIntoSubModel);
        tempList.Add(KeyboardShortcutItemT.ReleaseSubModel);
        tempList.Add(KeyboardShortcutItemT.SetAsOrigin);

        tempList = new List<KeyboardShortcutItemT>();
        // Everything added from here to the end of the method goes into this "Etc" list, including
        // the step and brick move items.
        m_familyNameToCustomShortcutItemListDic.Add("Etc", tempList);
        tempList.Add(KeyboardShortcutItemT.MoveToPrev);
        tempList.Add(KeyboardShortcutItemT.MoveToNext);
        
        tempList.Add(KeyboardShortcutItemT.MoveStepToPrev);
        tempList.Add(KeyboardShortcutItemT.MoveStepToNext);
        tempList.Add(KeyboardShortcutItemT.MoveStepToFirst);
        tempList.Add(KeyboardShortcutItemT.MoveStepToLast);

        tempList.Add(KeyboardShortcutItemT.MoveBricksToPrev);
        tempList.Add(KeyboardShortcutItemT.MoveBricksToNext);
        tempList.Add(KeyboardShortcutItemT.MoveBricksToPrevWithNewStep);
        tempList.Add(KeyboardShortcutItemT.MoveBricksToNextWithNewStep);

        // From this line on, the live map is whatever the Preferences shortcut object returns, and
        // every later change in this method is made to that dictionary.
        m_keyStringToShortcutItemDic = Preferences.Instance.Ins_KeyboardShortcutPref.KeyStringToShortcutItemDic;
        bool needSetDefault = false;
        // Computed before InitStaticShortcuts runs, because once the static entries are added
        // Count would no longer be 0 even for a user with nothing stored.
        needSetDefault = (m_keyStringToShortcutItemDic.Count == 0);

        // A stored map with neither "a" nor "d" bound, and with no key at all on MoveToPrev or
        // MoveToNext, gets a and d added. For example, {"ctrl+s": Save} gains both, but a map that
        // binds "q" to MoveToPrev is left alone.
        if (!needSetDefault && !m_keyStringToShortcutItemDic.ContainsKey("a") && !m_keyStringToShortcutItemDic.ContainsKey("d"))
        {
            bool tempFlag = true;
            foreach(KeyValuePair<string, KeyboardShortcutItemT> pair in m_keyStringToShortcutItemDic)
            {
                if(pair.Value == KeyboardShortcutItemT.MoveToPrev || pair.Value == KeyboardShortcutItemT.MoveToNext)
                {
                    tempFlag = false;
                    break;
                }
            }
            if(tempFlag)
            {
                // The indexer is used here rather than Add, so the assignment cannot throw; the
                // check above has already ruled both keys out.
                m_keyStringToShortcutItemDic["a"] = KeyboardShortcutItemT.MoveToPrev;
                m_keyStringToShortcutItemDic["d"] = KeyboardShortcutItemT.MoveToNext;
            }
        }

        if (needSetDefault)
        {
            m_keyStringToShortcutItemDic.Clear();

        }

        // Static shortcuts go in through TryAdd, so a stored binding that already uses a static
        // key string keeps its stored item.
        InitStaticShortcuts();


        // Platform defaults apply only when nothing was stored, so saved customizations are never
        // overwritten here.
        if (needSetDefault)
        {
            if (Application.platform == RuntimePlatform.OSXPlayer ||
                    Application.platform == RuntimePlatform.OSXEditor)
            {
                resetCustomShortcut_Mac();
            }
            else
            {
                resetCustomShortcut_Win();
            }
        }

        // Runs on every start, so a stored map with two keys for the same customizable item loses
        // one of them.
        removeDuplicatedKeyMap();
        
        // Fired after the map is final, so subscribers read the merged, de-duplicated bindings.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    /// <summary>
    /// Merges the service's static key map into the given dictionary, or into the live map when
    /// none is passed. Existing keys win because TryAdd skips them.
    /// </summary>
    private void InitStaticShortcuts(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        foreach (KeyValuePair<string, KeyboardShortcutItemT> item in _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic)
        {
            keyStringToShortcutItemDic.TryAdd(item.Key, item.Value);
        }       


    }

    /// <summary>
    /// macOS defaults, keyed with "cmd+". Each Add throws ArgumentException if the key is already
    /// present, so the target must not hold any of these key strings yet.
    /// </summary>
    private void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // KeyCode names are lowercased to match handleKey's output, for example KeyCode.A gives
        // "a" and "Cmd+A" gives "cmd+a".
        keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(),
                                       KeyboardShortcutItemT.MoveToPrev);
        keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(),
                                        KeyboardShortcutItemT.MoveToNext);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A.ToString()).ToLower(),
                                       KeyboardShortcutItemT.MoveStepToPrev);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.D.ToString()).ToLower(),
                                        KeyboardShortcutItemT.MoveStepToNext);

        // KeyCode.Alpha1 renders as "Alpha1", so this key is "cmd+alt+alpha1", which is what
        // handleKey builds for Command+Alt+1.
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.Alpha1.ToString()).ToLower(),
                                          KeyboardShortcutItemT.Ins_ToggleNavigator);
        keyStringToShortcutItemDic.Add(("Cmd+Alt+" + KeyCode.Alpha2.ToString()).ToLower(),
                                          KeyboardShortcutItemT.Ins_ToggleInspector);
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(),
                                          KeyboardShortcutItemT.SelectMode_Default);
        // Prefix order matters for lookup: handleKey puts shift first, so Shift+Command+V yields
        // "shift+cmd+v", matching this entry exactly.
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(),
                                          KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V.ToString()).ToLower(),
                                          KeyboardShortcutItemT.SelectMode_InvertSelection);


    }

    /// <summary>
    /// Windows and other non-macOS defaults; they mirror the macOS set with "ctrl+" in place of
    /// "cmd+", and Add throws on any key string already present.
    /// </summary>
    private void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(),
                                       KeyboardShortcutItemT.MoveToPrev);
        keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(),
                                        KeyboardShortcutItemT.MoveToNext);

        // On Windows IsCommand is false, so Ctrl+A becomes "ctrl+a" in handleKey and matches this
        // entry.
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A.ToString()).ToLower(),
                                       KeyboardShortcutItemT.MoveStepToPrev);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.D.ToString()).ToLower(),
                                        KeyboardShortcutItemT.MoveStepToNext);

        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.Alpha1.ToString()).ToLower(),
                                          KeyboardShortcutItemT.Ins_ToggleNavigator);
        keyStringToShortcutItemDic.Add(("Ctrl+Alt+" + KeyCode.Alpha2.ToString()).ToLower(),
                                          KeyboardShortcutItemT.Ins_ToggleInspector);
        keyStringToShortcutItemDic.Add(KeyCode.V.ToString().ToLower(),
                                          KeyboardShortcutItemT.SelectMode_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(),
                                          KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V.ToString()).ToLower(),
                                          KeyboardShortcutItemT.SelectMode_InvertSelection);


    }

    /// <summary>
    /// Keeps one key string per customizable item and deletes the rest; items for which
    /// IsStaticShortcut is true may keep several keys.
    /// </summary>
    private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // Maps each item to the first key the enumeration met for it; items without an entry here
        // have not been seen yet.
        Dictionary<KeyboardShortcutItemT, string> tempKeyToStrDic = new Dictionary<KeyboardShortcutItemT, string>();

        List<string> duplicatedCommand = new List<string>();

        // For example, with "ctrl+a" and "ctrl+q" both mapped to MoveStepToPrev, the key reached
        // first stays and the other goes into duplicatedCommand.
        foreach (KeyValuePair<string, KeyboardShortcutItemT> pair in keyStringToShortcutItemDic)
        {
            if (!pair.Value.IsStaticShortcut())
            {
                if (!tempKeyToStrDic.ContainsKey(pair.Value))
                {
                    tempKeyToStrDic[pair.Value] = pair.Key;
                }
                else
                {
                    // Removal waits until after the loop, because changing a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    duplicatedCommand.Add(pair.Key);
                }
            }
        }

        foreach (string command in duplicatedCommand)
        {
            keyStringToShortcutItemDic.Remove(command);
        }
    }

    /// <summary>
    /// A key is free if it is not empty and is unbound or already bound to this same item, so
    /// reassigning an item its own key counts as valid.
    /// </summary>
    public bool CheckIsValid(KeyboardShortcutItemT item,
                             string newKeyString)
    {
        if (string.IsNullOrEmpty(newKeyString))
            return false;

        // For example, if "ctrl+d" maps to MoveStepToNext, checking MoveStepToPrev with "ctrl+d"
        // fails, while MoveStepToNext with "ctrl+d" passes.
        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out var existedItem)
            && existedItem != item
            )
        {
            return false;//key binding is existing
        }

        return true;
    }

    /// <summary>
    /// Replaces the live bindings with a copy of the given map, keeping the same dictionary
    /// instance that KeyStringToShortcutItemDic exposes.
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic)
    {
        // Callers must pass a different dictionary. Passing the live one would be emptied here
        // before the copy, and the map would end up empty.
        m_keyStringToShortcutItemDic.Clear();
        foreach (KeyValuePair<string, KeyboardShortcutItemT> pair in keyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(pair.Key, pair.Value);
        }
        // Lets subscribers refresh after the new bindings are in place.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }

    void OnGUI()
    {
        // rawType reports the event type even after another GUI element has used the event, so key
        // presses consumed by other GUI code still reach the preprocessor.
        if (Event.current.rawType == EventType.KeyDown)
        {
            PreprocessKeyDownEvent(Event.current);
        }
    }

    /// <summary>
    /// Prepares a GUI key event and forwards its key code to OnKey; events that end up with
    /// KeyCode.None are dropped.
    /// </summary>
    private void PreprocessKeyDownEvent(Event ev)
    {

        RuntimePlatform platform = Application.platform;
        if (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer)
        {
            bool isCommand = (ev.modifiers & EventModifiers.Command) != 0;
        }
        else
        {
            bool isCommand = (ev.modifiers & EventModifiers.Control) != 0;
        }

        bool isCtrl = (ev.modifiers & EventModifiers.Control) != 0;
        bool isShift = (ev.modifiers & EventModifiers.Shift) != 0;
        bool isAlt = (ev.modifiers & EventModifiers.Alt) != 0;


        // Only events without a character are touched: navigation keys are read back from
        // Input.GetKeyDown, and the Cmd+V repeat check runs here.
        if (ev.character == 0)// When keyboard events don't have a particular unicode characters
        {
            // The first match in this order wins, so holding Left and Right together reports
            // LeftArrow.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                ev.keyCode = KeyCode.LeftArrow;
            }
            else if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                ev.keyCode = KeyCode.RightArrow;
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                ev.keyCode = KeyCode.UpArrow;
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                ev.keyCode = KeyCode.DownArrow;
            }
            else if (Input.GetKeyDown(KeyCode.Home))
            {
                ev.keyCode = KeyCode.Home;
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                ev.keyCode = KeyCode.End;
            }
            else if (Input.GetKeyDown(KeyCode.PageUp))
            {
                ev.keyCode = KeyCode.PageUp;
            }
            else if (Input.GetKeyDown(KeyCode.PageDown))
            {
                ev.keyCode = KeyCode.PageDown;
            }

            var xx = Input.GetKey(KeyCode.LeftShift);

            // Exact equality with Command, so Shift+Cmd+V or Cmd+Alt+V never enter the paste
            // check.
            if (ev.keyCode == KeyCode.V && ev.modifiers == EventModifiers.Command)
            {
                // A second Cmd+V less than one second after a let-through one is cleared to
                // KeyCode.None and dropped below. For example, with passes at 10.0, a press at
                // 10.3 is swallowed, and a press at 10.5 passes again because the flag was reset.
                if (ignoreDuplicatedPaste && RealTime.time - lastPasteTime < 1)
                {
                    ignoreDuplicatedPaste = false;
                    ev.keyCode = KeyCode.None;
                    ev.modifiers = EventModifiers.None;
                }
                else
                {
                    // Records when this paste was let through and arms the check for the next
                    // Cmd+V.
                    lastPasteTime = RealTime.time;
                    ignoreDuplicatedPaste = true;
                }
            }

        }

        // Cleared paste events and events that carry only a character stop here.
        if (ev.keyCode == KeyCode.None)
        {
            return;
        }
        OnKey(null, ev.keyCode);
    }

    /// <summary>
    /// Entry point for a key, called from PreprocessKeyDownEvent with a null object. It checks
    /// IgnoreEvent, notifies onKey, then stops if UICamera has any tag filters; otherwise it
    /// dispatches by platform and text-box focus.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        if (IgnoreEvent)
        {
            return;
        }
        if (onKey != null)
        {
            onKey(key);
        }
        // Any entry in UICamera.filterEventNotifyByTag blocks shortcut handling, though onKey
        // listeners above have already been called.
        if (UICamera.filterEventNotifyByTag.Count != 0)
        {
            return;
        }
        // Stored so that later code can see where focus was at the last key.
        isLastSelectedItemTextBox = IsFocusInTextBox();

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (!isLastSelectedItemTextBox)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Mac(key);
            }
        }
        else
        {
            if (!isLastSelectedItemTextBox)
            {
                handleKey(key);
            }
            else
            {
                handleKey_inTextBox_Window(key);
            }
        }
    }

    /// <summary>
    /// True only when the selected UICamera object has a UIInput component on its own transform; a
    /// UIInput on a child or parent does not count.
    /// </summary>
    public static bool IsFocusInTextBox()
    {
        if (UICamera.selectedObject != null)
        {
            UIInput selectedInput = UICamera.selectedObject.transform.GetComponent<UIInput>();
            if (selectedInput != null)
            {
                return true;
            }
        }
        

        return false;
    }

    public void handleKey_inTextBox_Mac(KeyCode key)
    {
    }

    /// <summary>
    /// On the Windows text-box path, only Save, SaveAs and Open are dispatched, through
    /// MenuHandler.Current; all other matched items are ignored.
    /// </summary>
    public void handleKey_inTextBox_Window(KeyCode keycode)
    {
        bool isCommand = IsCommand;
        bool isShift = IsShift;

        bool isAlt = IsAlt;
        bool isCtrl = IsCtrl;
       
        // Same key string format as handleKey, but without Trim, for example Ctrl+S gives
        // "ctrl+s".
        string theCommand = (isShift ? "Shift+" : "")
                        + (isCommand ? "Cmd+" : "") 
                        + (isCtrl ? "Ctrl+" : "") 
                        + (isAlt ? "Alt+" : "") 
                        + keycode.ToString();
        theCommand = theCommand.ToLower(); 

        if(!m_keyStringToShortcutItemDic.TryGetValue(theCommand,out KeyboardShortcutItemT theShortcutItem))
        {
            return;
        }

        // Runs only after a shortcut has matched, so unmatched keys never reach
        // HandleUnSupportedShortcut.
        if (IsTutorialModeOn)
        {
            HandleUnSupportedShortcut(keycode);
            return;
        }

        

        switch (theShortcutItem)
        {
            case KeyboardShortcutItemT.Save:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveModel();
                }
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSaveAsModel();
                }
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen(null);
                }
                break;
        }


    }
    /// <summary>
    /// Main dispatcher for keys outside text boxes. It builds the key string from polled modifiers,
    /// looks up the item, and runs that item's action when its null and mode checks pass.
    /// </summary>
    public void handleKey(KeyCode keycode)
    {
        bool isCommand = IsCommand;
        bool isShift = IsShift;

        bool isAlt = IsAlt;
        bool isCtrl = IsCtrl;

        // Prefixes are added in a fixed order, shift, cmd, ctrl, alt, so Shift+Ctrl+V on Windows
        // becomes "shift+ctrl+v" and selects SelectMode_InvertSelection under the defaults.
        string theCommand = (isShift ? "Shift+" : "")
                        + (isCommand ? "Cmd+" : "")
                        + (isCtrl ? "Ctrl+" : "")
                        + (isAlt ? "Alt+" : "")
                        + keycode.ToString();
        theCommand = theCommand.ToLower().Trim();

        if (!m_keyStringToShortcutItemDic.TryGetValue(theCommand, out KeyboardShortcutItemT theShortcutItem))
        {
            return;
        }

        // On macOS, items for which IsHandledBySystemMenubar returns true are not dispatched here
        // at all.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (theShortcutItem.IsHandledBySystemMenubar())
            {
                return;
            }
        }


        switch (theShortcutItem)
        {
            case KeyboardShortcutItemT.Escape:
                HandleEscape();
                break;
            case KeyboardShortcutItemT.Open:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleOpen(null);
                }
                break;
            case KeyboardShortcutItemT.Save:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleSaveModel();
                }
                break;
            case KeyboardShortcutItemT.SaveAs:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleSaveAsModel();
                }
                break;
            case KeyboardShortcutItemT.Quit:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleExit(null);
                }
                break;
            case KeyboardShortcutItemT.Undo:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleUndo(null);
                }
                break;
            case KeyboardShortcutItemT.Redo:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleRedo(null);
                }
                break;
            case KeyboardShortcutItemT.Cut:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleCut(null);
                }
                break;
            case KeyboardShortcutItemT.Copy:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleCopy(null);
                }
                break;
            case KeyboardShortcutItemT.Delete:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandleDelete(null);
                }
                break;
            case KeyboardShortcutItemT.Paste:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.HandlePaste(null);
                }
                break;
            case KeyboardShortcutItemT.ZoomToFit:
                // In page design, ZoomToFit sets the page zoom to 1. In every other mode it calls
                // the step viewport's zoomToFit.
                if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                {
                    _insPageDesignZoomController.TrySetZoomValue(1f);
                }
                else
                {
                    Ins_StepEditor_Viewport.Current.zoomToFit();
                }                
                break;
            case KeyboardShortcutItemT.SetAsOrigin:
                // Needs both a step viewport and step editor mode; it passes the viewport's orbit
                // control and the last hit position of its brick control.
                if (Ins_StepEditor_Viewport.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_MenuHandler.Current.HandleSetAsOrigin(
                        Ins_StepEditor_Viewport.Current.ViewportCameraRig.OrbitControl,
                        Ins_StepEditor_Viewport.Current.ViewportBrickControl.LastHittedPos,
                        null);
                }
                break;
            case KeyboardShortcutItemT.EnterFullScreen:
                if (Ins_MenuHandler.Current != null)
                {
                    if (!Screen.fullScreen)
                    {
                        Ins_MenuHandler.Current.HandleEnterFullScreen(null);
                    }
                    else
                    {
                        Ins_MenuHandler.Current.HandleExitFullScreen(null);
                    }
                }
                break;
            case KeyboardShortcutItemT.CreateIntoSubModel:
                if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_MenuHandler.Current.HandleCreateIntoSubmodel(null);
                }
                break;
            case KeyboardShortcutItemT.ReleaseSubModel:
                if (Ins_MenuHandler.Current != null && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    // The Shift state polled above goes through as the third argument.
                    Ins_MenuHandler.Current.HandleReleaseSubmodel(null, false, isShift);
                }
                break;    

            // Moves the step editor to the previous step and clears the selection, or in page
            // design clicks the previous page card; at the first one nothing happens.
            case KeyboardShortcutItemT.MoveToPrev:
                if (InstructionModeUIManager.Current != null)
                {
                    if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        LDrawStep theStep = Ins_StepEditor.Current.CurrentStep;
                        if (theStep == null)
                        {
                            break;
                        }

                        // The index is taken in the parent model's step list. At index 0 the
                        // method returns, so there is no wrap to the last step.
                        int index = theStep.ParentModel.Steps.IndexOf(theStep);
                        if (index == 0)
                        {
                            return;
                        }

                        LDrawStep prevStep = theStep.ParentModel.Steps[index - 1];
                        Ins_StepEditor.Current.CurrentStep = prevStep;
                        SelectionManager.Instance.clearSelection();
                        return;
                    }
                    else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                    {
                        // Page design uses the page card list's own order and acts through
                        // HandleOnClick, as a click on that card would.
                        int index = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                        if (index == 0)
                        {
                            return;
                        }
                        Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[index - 1]);
                        return;
                    }

                }
                break;
            // Mirror of MoveToPrev: it stops at the last step or card, with Count - 1 as the
            // bound.
            case KeyboardShortcutItemT.MoveToNext:
                if (InstructionModeUIManager.Current != null)
                {

                    if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                    {
                        LDrawStep theStep = Ins_StepEditor.Current.CurrentStep;
                        if (theStep == null)
                        {
                            break;
                        }

                        int index = theStep.ParentModel.Steps.IndexOf(theStep);
                        if (index == theStep.ParentModel.Steps.Count - 1)
                        {
                            return;
                        }

                        LDrawStep nextStep = theStep.ParentModel.Steps[index + 1];
                        Ins_StepEditor.Current.CurrentStep = nextStep;
                        SelectionManager.Instance.clearSelection();
                        return;
                    }
                    else if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign)
                    {
                        int index = Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.IndexOf(Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta);
                        if (index == Ins_PageDesign_PageCardList.Current.m_pageCardMetaList.Count - 1)
                        {
                            return;
                        }
                        Ins_PageDesign_PageCardList.Current.HandleOnClick(Ins_PageDesign_PageCardList.Current.m_pageCardMetaList[index + 1]);
                        return;
                    }

                }
                break;
            // The four step-move cases pass a target index derived from the current step. For
            // example, with 5 steps and the current one at index 2, prev gives 1, next gives 3,
            // first gives 0 and last gives 5.
            case KeyboardShortcutItemT.MoveStepToPrev:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(
                        Ins_StepEditor.Current.CurrentStep,
                        Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) - 1
                        );
                }
                break;
            case KeyboardShortcutItemT.MoveStepToNext:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(
                       Ins_StepEditor.Current.CurrentStep,
                       Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) + 1
                           );
                }

                break;
            case KeyboardShortcutItemT.MoveStepToFirst:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(
                       Ins_StepEditor.Current.CurrentStep,
                       0
                           );
                }
                break;
            case KeyboardShortcutItemT.MoveStepToLast:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    // Passes Count, one past the last index, as the target for moving to the end.
                    Ins_StepEditor_StepCardItem.HandleMoveStepTo(
                       Ins_StepEditor.Current.CurrentStep,
                       Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.Count
                           );
                }

                break;
            // The four brick-move cases work on the selected bricks; the boolean is false for
            // these two and true for the WithNewStep variants.
            case KeyboardShortcutItemT.MoveBricksToPrev:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
                }
                break;
            case KeyboardShortcutItemT.MoveBricksToNext:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
                }
                break;

            case KeyboardShortcutItemT.MoveBricksToPrevWithNewStep:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
                }
                break;
            case KeyboardShortcutItemT.MoveBricksToNextWithNewStep:
                if ((Ins_StepEditor.Current != null)
                        && InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
                {
                    Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
                }
                break;
            case KeyboardShortcutItemT.Ins_ExportAs:
                if (Ins_MainMenu.Current != null)
                {
                    Ins_MainMenu.Current.OnClickExport();
                }
                break;
            case KeyboardShortcutItemT.Ins_ToggleNavigator:
                Ins_MenuHandler.Current.HandleToggleNavigatorPanel();
                break;
            case KeyboardShortcutItemT.Ins_ToggleInspector:
                Ins_MenuHandler.Current.HandleToggleInspectorPanel();
                break;
            case KeyboardShortcutItemT.Ins_BringForward:
                Ins_MenuHandler.Current.handleMenuSelection("Bring Forward", null, true);
                break;
            case KeyboardShortcutItemT.Ins_BringtoFront:
                Ins_MenuHandler.Current.handleMenuSelection("Bring to Front", null, true);
                break;
            case KeyboardShortcutItemT.Ins_SendBackward:
                Ins_MenuHandler.Current.handleMenuSelection("Send Backward", null, true);
                break;
            case KeyboardShortcutItemT.Ins_SendtoBack:
                Ins_MenuHandler.Current.handleMenuSelection("Send to Back", null, true);
                break;
            // The selection-mode items write straight to preferences, with no null or mode check.
            case KeyboardShortcutItemT.SelectMode_Default:
                Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Default;
                break;
            case KeyboardShortcutItemT.SelectMode_Color:
                Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Color;
                break;
            case KeyboardShortcutItemT.SelectMode_Type:
                Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Type;
                break;
            case KeyboardShortcutItemT.SelectMode_Color_Type:
                Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.ColorNType;
                break;
            case KeyboardShortcutItemT.SelectMode_Connected:
                Preferences.Instance.BelleMexConfig.Ins_SelectionMode = SelectionModeType.Connected;
                break;
            case KeyboardShortcutItemT.SelectMode_CycleMode:
                // Cycles the selection mode and switches the tool to Select.
                HandleSelectionTool_Cycle();
                break;
            case KeyboardShortcutItemT.SelectMode_InvertSelection:
                if (Ins_MenuHandler.Current != null)
                {
                    Ins_MenuHandler.Current.InvertSelection();
                }
                break;
        }

    }

    /// <summary>
    /// Moves to the next SelectionModeType by numeric value, modulo 5, so the value 4 wraps to 0.
    /// It always ends in the Select tool.
    /// </summary>
    void HandleSelectionTool_Cycle()
    {
        int invertMode = (int)(Preferences.Instance.BelleMexConfig.Ins_SelectionMode);
        invertMode++;
        invertMode %= 5;
        Preferences.Instance.BelleMexConfig.Ins_SelectionMode = (SelectionModeType)invertMode;
        Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
    }

    /// <summary>
    /// Escape only clears the current selection.
    /// </summary>
    public void HandleEscape()
    {
        SelectionManager.Instance.clearSelection();
    }

    void HandleUnSupportedShortcut(KeyCode keycode)
    {
    }

    /// <summary>
    /// Clears the static handle unconditionally.
    /// </summary>
    void OnDestroy()
    {
        current = null;
    }

    /// <summary>
    /// The map is built before current is set, so code that reaches this instance through current
    /// always finds the bindings loaded. Init must have been injected before this runs.
    /// </summary>
    void Start()
    {
        initDictionary();

        current = this;
    }

    /// <summary>
    /// Face kinds that addBrick turns into part file names.
    /// </summary>
    private enum FaceTypeT
    {
        plane,
        stud,
        hole
    }

    /// <summary>
    /// Builds a brick whose six faces are all holes, placed at the origin.
    /// </summary>
    void testScript()
    {
        FaceTypeT[] faces = new FaceTypeT[6];
        faces[0] = FaceTypeT.hole;//ground
        faces[1] = FaceTypeT.hole;
        faces[2] = FaceTypeT.hole;
        faces[3] = FaceTypeT.hole;
        faces[4] = FaceTypeT.hole;
        faces[5] = FaceTypeT.hole;
        addBrick(faces, Vector3.zero);
    }

    /// <summary>
    /// Creates one part per array entry. The entry picks the part file and the index picks the
    /// placement, and each part is passed to BelleMex.Instance.addBrick with color code 2.
    /// </summary>
    void addBrick(FaceTypeT[] shape, Vector3 pos)
    {

        for (int i = 0; i < shape.Length; i++)
        {
            LDrawPart part = new LDrawPart();
            switch (shape[i])
            {
                case FaceTypeT.hole:
                    part.PartName = "holeface.dat";
                    break;
                case FaceTypeT.stud:
                    part.PartName = "studface.dat";
                    break;
                case FaceTypeT.plane:
                    part.PartName = "planeface.dat";
                    break;
            }

            // Loads the model for the chosen part file name, passing false as the second argument.
            part.Model = ModelLibrary.Instance.getModelForFileName(part.PartName, false);

            switch (i)
            {
                // Index 0 sits 20 units below pos and sets only Position. Indices 1 to 4 sit 10
                // below, offset 10 along z or x, and are rotated by 90 degrees.
                case 0://bottom
                    part.Position = pos + new Vector3(0, -20, 0);


                    break;
                case 1:
                    part.Position = pos + new Vector3(0, -10, 10);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(-90, 0, 0), Vector3.one);
                    break;
                case 2:
                    part.Position = pos + new Vector3(-10, -10, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, -90), Vector3.one);
                    break;
                case 3:
                    part.Position = pos + new Vector3(0, -10, -10);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(90, 0, 0), Vector3.one);
                    break;
                case 4:
                    part.Position = pos + new Vector3(10, -10, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, 90), Vector3.one);
                    break;
                // Index 5 sits at pos and is turned 180 degrees about z. Entries past index 5 get
                // no position or matrix.
                case 5:
                    part.Position = pos + new Vector3(0, 0, 0);
                    part.TransformMatrix = Matrix4x4.TRS(part.Position, Quaternion.Euler(0, 0, 180), Vector3.one);
                    break;
            }

            part.ColorCode = 2;
            BelleMex.Instance.addBrick(part);

        }


    }

    /// <summary>
    /// Zenject method injection that supplies the signal bus, the page zoom controller and the
    /// shortcut map service used by initDictionary and handleKey.
    /// </summary>
    [Inject]
    public void Init(SignalBus signalBus, Ins_PageDesignZoomController insPageDesignZoomController, IKeyboardShortcutsMapService keyboardShortcutsMapService)
    {
        _signalBus = signalBus;
        _insPageDesignZoomController = insPageDesignZoomController;
        _keyboardShortcutsMapService = keyboardShortcutsMapService;
    }

    /// <summary>
    /// Signature for onShortcutOverwrited handlers: a command, a shortcut string and another
    /// command.
    /// </summary>
    public delegate void OverwriteNotoficationDelegate(KeyboardShortcutItemT command, string shortcut, KeyboardShortcutItemT oldCommand);
}
