/*
 * Turns key presses into editor actions via a table from lowercase key strings to shortcut items.
 * Start runs initDictionary, which builds named families and the active table from the
 * preferences, static shortcuts and platform defaults, then fires KeyboardShortcutsUpdatedSignal.
 * Key-downs from OnGUI or other callers enter OnKey, pass onKey subscribers and text-box checks,
 * and HandleKey acts on the item found for the held modifiers plus the key. Move, rotate and align
 * shortcuts derive world axes from the camera and share one undo action until the selection
 * changes. Two further routines place parts for the surface cells of a WorldInfo grid.
 */
using Script;
using System;
using System.Collections.Generic;
using UnityEngine;
using Script.Preference;
using Script.Services;
using Zenject;
using Script.StudioZenject.Signals;
using Script.UI_Script.ActionPalette;
using Script.UndoRedo.Selectables;

public class KeyboardShortCutManager : MonoBehaviour
{
    /// <summary>
    /// Reverse map from shortcut item to key string; UpdateShortcut clears it whenever the whole
    /// binding table is replaced.
    /// </summary>
    private Dictionary<KeyboardShortcutItemT, string> _shortcutToKeyStringDic = new Dictionary<KeyboardShortcutItemT, string>();
    /// <summary>
    /// Family name to the ordered shortcut items in that family, filled by initDictionary.
    /// Dictionary.Add throws ArgumentException on a repeated family name, so the families can be
    /// registered only once per instance.
    /// </summary>
    private Dictionary<string, List<KeyboardShortcutItemT>> m_familyNameToCustomShortcutItemListDic = new Dictionary<string, List<KeyboardShortcutItemT>>();


    #region get props
    /// <summary>
    /// Hands out this same dictionary rather than a copy, so a caller that changes a list changes
    /// it here too; item order within each family follows the Add order in initDictionary.
    /// </summary>
    public Dictionary<string, List<KeyboardShortcutItemT>> FamilyNameToCustomShortcutItemListDic
    {
        get { return m_familyNameToCustomShortcutItemListDic; }
    }
    #endregion








    #region RegisterShortcuts
    /// <summary>
    /// Builds the family lists, then prepares the active binding table in a fixed order: take the
    /// table from the preferences, merge static shortcuts, seed defaults for an empty table or
    /// patch one whose UpdateDate is below 1, move two action-palette keys to their tool items,
    /// drop duplicate bindings, and fire KeyboardShortcutsUpdatedSignal. It reads _preferences,
    /// _keyboardShortcutsMapService and _signalBus, so the injected Init must have run first; a
    /// second call would throw on the repeated family names.
    /// </summary>
    private void initDictionary()
    {
        #region BuildingControl
        // One local is reused for every family: each region assigns a fresh list, registers it
        // under its name and then appends items. Registering before filling works because the
        // dictionary stores the list reference, so items added afterwards appear in the registered
        // family.
        List<KeyboardShortcutItemT> m_familyMemberList = null;

        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("BrickControl", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.ForceReleaseBrick);
        m_familyMemberList.Add(KeyboardShortcutItemT.Escape);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectAllBricks);
        m_familyMemberList.Add(KeyboardShortcutItemT.Move_Left);
        m_familyMemberList.Add(KeyboardShortcutItemT.Move_Right);
        m_familyMemberList.Add(KeyboardShortcutItemT.Move_Forward);
        m_familyMemberList.Add(KeyboardShortcutItemT.Move_Backward);

        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Forward);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Backward);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Left);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Right);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Forward_45);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Backward_45);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Left_45);
        m_familyMemberList.Add(KeyboardShortcutItemT.Rotate_Right_45);

        m_familyMemberList.Add(KeyboardShortcutItemT.ActionPalette_Translation);
        m_familyMemberList.Add(KeyboardShortcutItemT.ActionPalette_Rotation);
        m_familyMemberList.Add(KeyboardShortcutItemT.ActionPalette_Assembly);

        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Left);
        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Right);
        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Top);
        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Bottom);
        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Near);
        m_familyMemberList.Add(KeyboardShortcutItemT.Align_Far);
        m_familyMemberList.Add(KeyboardShortcutItemT.Split);
        m_familyMemberList.Add(KeyboardShortcutItemT.Merge);
        #endregion

        #region File

        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("File", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.New);
        m_familyMemberList.Add(KeyboardShortcutItemT.Open);
        m_familyMemberList.Add(KeyboardShortcutItemT.Save);
        m_familyMemberList.Add(KeyboardShortcutItemT.SaveAs);
        m_familyMemberList.Add(KeyboardShortcutItemT.Quit);

        m_familyMemberList.Add(KeyboardShortcutItemT.ImportModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.ImportLegoSet);
        m_familyMemberList.Add(KeyboardShortcutItemT.Import3DModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.ImportMosaic);

        m_familyMemberList.Add(KeyboardShortcutItemT.ExportAsMosick);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportAsLDraw);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportAsLxf);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportAsCollada);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportToSketchfab);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportAsPovRay);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportPartsListAsCSV);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExportPartsListAsWantedListXML);
        #endregion

        #region Edit
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Edit", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.Undo);
        m_familyMemberList.Add(KeyboardShortcutItemT.Redo);
        m_familyMemberList.Add(KeyboardShortcutItemT.Cut);
        m_familyMemberList.Add(KeyboardShortcutItemT.Copy);
        m_familyMemberList.Add(KeyboardShortcutItemT.Delete);
        m_familyMemberList.Add(KeyboardShortcutItemT.Paste);
        m_familyMemberList.Add(KeyboardShortcutItemT.CopyNMirror);

        m_familyMemberList.Add(KeyboardShortcutItemT.Delete_UserDefined);
        #endregion

        #region Model
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Model", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.AddStep);
        m_familyMemberList.Add(KeyboardShortcutItemT.CreateIntoSubModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.EditSubModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.ReleaseSubModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.ReleaseSubModelRecursively);
        m_familyMemberList.Add(KeyboardShortcutItemT.ReturnToMainModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.ReturnToUpperModel);
        m_familyMemberList.Add(KeyboardShortcutItemT.Hide);
        m_familyMemberList.Add(KeyboardShortcutItemT.ShowAll);
        m_familyMemberList.Add(KeyboardShortcutItemT.ShowOnlySelectedBricks);
        m_familyMemberList.Add(KeyboardShortcutItemT.ModelInfo);
        m_familyMemberList.Add(KeyboardShortcutItemT.FlexModel);
        #endregion

        #region View
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("View", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.ZoomIn);
        m_familyMemberList.Add(KeyboardShortcutItemT.ZoomOut);
        m_familyMemberList.Add(KeyboardShortcutItemT.ZoomToFit);
        m_familyMemberList.Add(KeyboardShortcutItemT.SetAsOrigin);
        m_familyMemberList.Add(KeyboardShortcutItemT.SetSelectingPartsAsOrigin);
        m_familyMemberList.Add(KeyboardShortcutItemT.ShowRecentWidget);
        m_familyMemberList.Add(KeyboardShortcutItemT.ExpandBuildingPalette);
        m_familyMemberList.Add(KeyboardShortcutItemT.CollapseSidePanel);
        m_familyMemberList.Add(KeyboardShortcutItemT.EnterFullScreen);
        m_familyMemberList.Add(KeyboardShortcutItemT.HideAllPanels);
        m_familyMemberList.Add(KeyboardShortcutItemT.HideGround);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Free);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Front);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Back);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Left);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Right);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Top);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Bottom);
        m_familyMemberList.Add(KeyboardShortcutItemT.CameraRotation_Ortho);
        #endregion

        #region PriviNex
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("PriviNex", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.LogIn);
        m_familyMemberList.Add(KeyboardShortcutItemT.UploadToMyBaseplate);
        m_familyMemberList.Add(KeyboardShortcutItemT.GotoMyBaseplate);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildTogether);
        m_familyMemberList.Add(KeyboardShortcutItemT.AddToWantedList);
        #endregion

        #region Toolbar
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Toolbar", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Default);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Color);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Type);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Color_Type);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Connected);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_CycleMode);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_InvertSelection);
        m_familyMemberList.Add(KeyboardShortcutItemT.SelectMode_Rotate);
        m_familyMemberList.Add(KeyboardShortcutItemT.MoveTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.HingeTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.CloneTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.HideTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.ConnectTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.PaintTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.EyeDropperTool);
        m_familyMemberList.Add(KeyboardShortcutItemT.ToggleSnap);
        m_familyMemberList.Add(KeyboardShortcutItemT.ToggleCollision);
        m_familyMemberList.Add(KeyboardShortcutItemT.GridControl_Coarse);
        m_familyMemberList.Add(KeyboardShortcutItemT.GridControl_Medium);
        m_familyMemberList.Add(KeyboardShortcutItemT.GridControl_Medium_Plate);
        m_familyMemberList.Add(KeyboardShortcutItemT.GridControl_Fine);
        m_familyMemberList.Add(KeyboardShortcutItemT.SnapToGrid);
        m_familyMemberList.Add(KeyboardShortcutItemT.SwitchBuildingPaletteMode);
        m_familyMemberList.Add(KeyboardShortcutItemT.Render);
        m_familyMemberList.Add(KeyboardShortcutItemT.AddToRenderQueue);
        m_familyMemberList.Add(KeyboardShortcutItemT.Preferences);
        #endregion

        #region ColorPalette
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("ColorPalette", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.OpenColorPalette);
        m_familyMemberList.Add(KeyboardShortcutItemT.OpenBuildingPaletteColorPalette);

        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_1);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_2);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_3);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_4);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_5);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_6);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_7);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_8);
        m_familyMemberList.Add(KeyboardShortcutItemT.FavoriteColor_9);

        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_1);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_2);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_3);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_4);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_5);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_6);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_7);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_8);
        m_familyMemberList.Add(KeyboardShortcutItemT.ContentsColor_9);

        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_2);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_3);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_4);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_5);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_6);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_7);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_8);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_FavoriteColor_9);

        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_1);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_2);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_3);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_4);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_5);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_6);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_7);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_8);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_ContentsColor_9);
        #endregion


        #region Etc
        m_familyMemberList = new List<KeyboardShortcutItemT>();
        m_familyNameToCustomShortcutItemListDic.Add("Etc", m_familyMemberList);
        m_familyMemberList.Add(KeyboardShortcutItemT.CloseCurrentTab);
        m_familyMemberList.Add(KeyboardShortcutItemT.ToggleStepMode);
        m_familyMemberList.Add(KeyboardShortcutItemT.MoveToPrevStepInShowByStepMode);
        m_familyMemberList.Add(KeyboardShortcutItemT.MoveToNextStepInShowByStepMode);

        m_familyMemberList.Add(KeyboardShortcutItemT.ShowIssuedItemOnly_UnavailablePart);
        m_familyMemberList.Add(KeyboardShortcutItemT.ShowIssuedItemOnly_UnavailableColor);
        m_familyMemberList.Add(KeyboardShortcutItemT.BuildingPalette_Search);


        //开发者
        m_familyMemberList.Add(KeyboardShortcutItemT.Developer_Command_1);
        m_familyMemberList.Add(KeyboardShortcutItemT.Developer_Command_3);
        m_familyMemberList.Add(KeyboardShortcutItemT.Developer_Command_4);

        m_familyMemberList.Add(KeyboardShortcutItemT.RulerTool);
        #endregion



        // The field now holds the dictionary returned by
        // KeyboardShortcutPref.KeyStringToShortcutItemDic instead of the empty one from its
        // declaration; every later edit in this method, and every lookup in GetShortcutItem, uses
        // that object.
        m_keyStringToShortcutItemDic = _preferences.KeyboardShortcutPref.KeyStringToShortcutItemDic;
        bool hasUpdatedEveryKeyboardShoctcutBySerializeFiled = false;

        // An empty saved table is treated as a first run and gets the full default set below. The
        // count is taken before InitStaticShortcuts adds anything; taken afterwards, the static
        // entries would make the table non-empty and the defaults would never be seeded.
        hasUpdatedEveryKeyboardShoctcutBySerializeFiled = m_keyStringToShortcutItemDic.Count == 0;

        // Static shortcuts are merged before the defaults, so the Add calls in the reset methods
        // run against a table that already holds them; a default string equal to a static key
        // would make Add throw ArgumentException.
        InitStaticShortcuts();

        // The macOS editor and player get Cmd-based defaults; every other platform gets the
        // Ctrl-based set.
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // A fresh table receives the whole macOS default set, and UpdateDate is raised to 1 so
            // the patch branch is skipped while it stays at 1.
            if (hasUpdatedEveryKeyboardShoctcutBySerializeFiled)
            {
                resetCustomShortcut_Mac();
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }
            else if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                // Tables saved with UpdateDate below 1 keep their other bindings but have these
                // seven keys rewritten. The indexer replaces whatever item a key had, where Add
                // would throw on an existing key. Example: a saved "tab" bound to some other item
                // is rebound to ExpandBuildingPalette.
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
                // Key strings are a modifier prefix plus the KeyCode name, lowercased, so
                // KeyCode.Space gives "space" and "Cmd+" with KeyCode.A gives "cmd+a", the same
                // form GetShortcutItem builds at lookup time.
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.A.ToString()).ToLower()] = KeyboardShortcutItemT.SelectAllBricks;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.F.ToString()).ToLower()] = KeyboardShortcutItemT.BuildingPalette_Search;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Equals.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Minus.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Cmd+" + KeyCode.Alpha0.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomToFit;
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcutItemT.ExpandBuildingPalette;
            }
        }
        else
        {
            // Here the two checks are separate ifs rather than if and else if; because the reset
            // sets UpdateDate to 1 first, the patch block below still cannot run in the same call
            // right after a reset.
            if (hasUpdatedEveryKeyboardShoctcutBySerializeFiled)
            {
                resetCustomShortcut_Win();
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
            }
            if (_preferences.KeyboardShortcutPref.UpdateDate < 1)
            {
                // The same seven-key patch as the macOS branch, with "ctrl+" in place of "cmd+".
                _preferences.KeyboardShortcutPref.UpdateDate = 1;
                m_keyStringToShortcutItemDic[KeyCode.Space.ToString().ToLower()] = KeyboardShortcutItemT.ForceReleaseBrick;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.A.ToString()).ToLower()] = KeyboardShortcutItemT.SelectAllBricks;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.F.ToString()).ToLower()] = KeyboardShortcutItemT.BuildingPalette_Search;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Equals.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomIn;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Minus.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomOut;
                m_keyStringToShortcutItemDic[("Ctrl+" + KeyCode.Alpha0.ToString()).ToLower()] = KeyboardShortcutItemT.ZoomToFit;
                m_keyStringToShortcutItemDic[KeyCode.Tab.ToString().ToLower()] = KeyboardShortcutItemT.ExpandBuildingPalette;
            }
        }

        // Inverse view with one key per item, used only to find the keys now bound to the hinge,
        // move and two action-palette items.
        Dictionary<KeyboardShortcutItemT, string> _keysByValue = new Dictionary<KeyboardShortcutItemT, string>();

        foreach (var kvp in m_keyStringToShortcutItemDic)
        {
            // TryAdd keeps the first key met during enumeration when several keys share an item,
            // so for an item with two bindings only one of them is visible in this view.
            _keysByValue.TryAdd(kvp.Value, kvp.Key);
        }

        // A Dictionary key cannot be null, so this branch is taken only when HingeTool is bound to
        // the empty string. The key of ActionPalette_Rotation is then rebound to HingeTool, and
        // ActionPalette_Rotation loses it. Example: with "" to HingeTool and "r" to
        // ActionPalette_Rotation, "r" becomes HingeTool; removeDuplicatedKeyMap then keeps one of
        // the two HingeTool entries unless HingeTool is static.
        if (_keysByValue.TryGetValue(KeyboardShortcutItemT.HingeTool, out string keyX) && string.IsNullOrEmpty(keyX))
        {
            if (_keysByValue.TryGetValue(KeyboardShortcutItemT.ActionPalette_Rotation, out string keyY) && !string.IsNullOrEmpty(keyY))
            {
                m_keyStringToShortcutItemDic[keyY] = KeyboardShortcutItemT.HingeTool;
            }

        }

        // Same migration for MoveTool, which takes over the key of ActionPalette_Translation when
        // MoveTool is bound to the empty string.
        if (_keysByValue.TryGetValue(KeyboardShortcutItemT.MoveTool, out string keyZ) && string.IsNullOrEmpty(keyZ))
        {
            if (_keysByValue.TryGetValue(KeyboardShortcutItemT.ActionPalette_Translation, out string keyW) && !string.IsNullOrEmpty(keyW))
            {
                m_keyStringToShortcutItemDic[keyW] = KeyboardShortcutItemT.MoveTool;
            }
        }

        //移除重复的新绑定快捷键
        removeDuplicatedKeyMap();

        // Fired only after the seeding, patching, migration and duplicate removal above, so
        // listeners rebuild from the finished table rather than an intermediate one.
        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();

    }




    /// <summary>
    /// Copies the static shortcuts from _keyboardShortcutsMapService into the given table, or into
    /// the active table when none is passed. TryAdd leaves any key already in the table untouched,
    /// so an existing binding on the same string wins over the static one.
    /// </summary>
    private void InitStaticShortcuts(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // The "escape" key string acts as the marker that static shortcuts are already present;
        // when it exists nothing is merged, even if other static keys are missing from the table.
        if (keyStringToShortcutItemDic.ContainsKey(KeyCode.Escape.ToString().ToLower())) //如果含有此快捷键
        {
            //不要重新设置 静态类型快捷键
            return;
        }

        var staticKeyStringToShortcutItemDic = _keyboardShortcutsMapService.StaticKeyStringToShortcutItemDic;
        #region StaticKey 指令设置，
        foreach (var pair in staticKeyStringToShortcutItemDic)
        {
            keyStringToShortcutItemDic.TryAdd(pair.Key, pair.Value);
        }
        #endregion
    }


    /// <summary>
    /// Adds the full macOS default set to the given table or, when null, to the active table. Every
    /// entry uses Add, which throws ArgumentException on a key already present, so the target must
    /// not hold any of these strings; both callers pass a table holding at most the static
    /// shortcuts.
    /// </summary>
    private void resetCustomShortcut_Mac(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.SelectAllBricks);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.BuildingPalette_Search);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Plus.ToString()).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Minus.ToString()).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Alpha0.ToString()).ToLower(), KeyboardShortcutItemT.ZoomToFit);
        keyStringToShortcutItemDic.Add(KeyCode.Tab.ToString().ToLower(), KeyboardShortcutItemT.ExpandBuildingPalette);

        // Arrow keys move the selection when the arrow keyset is Move; any other keyset value
        // makes them rotate by 90 degrees, with Shift plus an arrow rotating by 45 degrees.
        if(_preferences.BelleMexConfig.KeysetForArrow == KeySetT.Move)
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
        }
        else
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Left);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Right);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Backward);
            // The "shift+" prefix goes first because GetShortcutItem writes modifiers in the order
            // shift, cmd, ctrl, alt; a stored string such as "cmd+shift+u" would never be looked
            // up.
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
        }

        // W, A, S and D get their own set only when their keyset differs from the arrow keyset;
        // when the two are equal this block is skipped and the fallback below binds them to
        // movement. Examples: arrows Move with WASD Rotate gives arrow movement plus WASD
        // rotation; arrows Rotate with WASD Rotate gives arrow rotation and WASD movement; arrows
        // Move with WASD Move gives movement on both.
        if (_preferences.BelleMexConfig.KeysetForAWSD != _preferences.BelleMexConfig.KeysetForArrow)
        {
            if (_preferences.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
            }
            else
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Left);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Right);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Forward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Backward);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
            }
        }

        //如果移动部分不存在AWSD，则添加。
        if (!keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()))
        {
            // The check on "a" alone decides all four keys, so these Adds expect "d", "w" and "s"
            // to be absent whenever "a" is; "cmd+a" is a different string and does not count.
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
        }

        // T and R open the translation and rotation action palettes; initDictionary hands these
        // keys to MoveTool or HingeTool only when those items are bound to the empty string.
        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcutItemT.ActionPalette_Translation);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcutItemT.ActionPalette_Rotation);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.T.ToString()).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.G.ToString()).ToLower(), KeyboardShortcutItemT.CreateIntoSubModel);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.U.ToString()).ToLower(), KeyboardShortcutItemT.ReleaseSubModel);
        // "shift+Cmd+" lowercases to "shift+cmd+u", which matches the shift-then-cmd order
        // GetShortcutItem uses.
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.U.ToString()).ToLower(), KeyboardShortcutItemT.ReleaseSubModelRecursively);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.Hide);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.Slash.ToString()).ToLower(), KeyboardShortcutItemT.HideAllPanels);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.B.ToString()).ToLower(), KeyboardShortcutItemT.HideGround);

        // Camera presets use the BackQuote key and keypad digits 1 to 7, stored as "backquote" and
        // "keypad1" through "keypad7".
        keyStringToShortcutItemDic.Add((KeyCode.BackQuote.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Free);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad1.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Front);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad2.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Back);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad3.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Left);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad4.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Right);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad5.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Top);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad6.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Bottom);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad7.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Ortho);

        keyStringToShortcutItemDic.Add((KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Cmd+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);

        // Plain B selects rotate mode while "cmd+b" hides the ground; the modifier prefix keeps
        // them as separate entries.
        keyStringToShortcutItemDic.Add((KeyCode.B.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_Rotate);
        keyStringToShortcutItemDic.Add((KeyCode.M.ToString()).ToLower(), KeyboardShortcutItemT.MoveTool);
        keyStringToShortcutItemDic.Add((KeyCode.H.ToString()).ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((KeyCode.C.ToString()).ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.HideTool);
        // "Cmd+alt+" lowercases to "cmd+alt+c", matching the cmd-before-alt order of the lookup
        // string.
        keyStringToShortcutItemDic.Add(("Cmd+alt+" + KeyCode.C.ToString()).ToLower(), KeyboardShortcutItemT.ToggleCollision);
        keyStringToShortcutItemDic.Add((KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.SetAsOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.SetSelectingPartsAsOrigin);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M.ToString()).ToLower(), KeyboardShortcutItemT.Merge);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.R.ToString()).ToLower(), KeyboardShortcutItemT.SwitchBuildingPaletteMode);

        keyStringToShortcutItemDic.Add(("Cmd+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.CloseCurrentTab);
    }

    /// <summary>
    /// Non-macOS counterpart of resetCustomShortcut_Mac with "ctrl+" where the Mac set has "cmd+",
    /// and with the same Add precondition on the target table. It also binds Developer_Command_1 to
    /// Ctrl+Alt+F12 and uses KeyCode.Equals, giving "ctrl+equals", for ZoomIn.
    /// </summary>
    private void resetCustomShortcut_Win(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        keyStringToShortcutItemDic.Add(KeyCode.Space.ToString().ToLower(), KeyboardShortcutItemT.ForceReleaseBrick);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.SelectAllBricks);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.BuildingPalette_Search);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Equals.ToString()).ToLower(), KeyboardShortcutItemT.ZoomIn);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Minus.ToString()).ToLower(), KeyboardShortcutItemT.ZoomOut);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Alpha0.ToString()).ToLower(), KeyboardShortcutItemT.ZoomToFit);
        keyStringToShortcutItemDic.Add((KeyCode.Tab.ToString()).ToLower(), KeyboardShortcutItemT.ExpandBuildingPalette);

        if (_preferences.BelleMexConfig.KeysetForArrow == KeySetT.Move)
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
        }
        else
        {
            keyStringToShortcutItemDic.Add(KeyCode.LeftArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Left);
            keyStringToShortcutItemDic.Add(KeyCode.RightArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Right);
            keyStringToShortcutItemDic.Add(KeyCode.UpArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.DownArrow.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Backward);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.LeftArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.RightArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.UpArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
            keyStringToShortcutItemDic.Add(("shift+" + KeyCode.DownArrow.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
        }

        if (_preferences.BelleMexConfig.KeysetForAWSD != _preferences.BelleMexConfig.KeysetForArrow)
        {
            if (_preferences.BelleMexConfig.KeysetForAWSD == KeySetT.Move)
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
            }
            else
            {
                keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Left);
                keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Right);
                keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Forward);
                keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Rotate_Backward);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.A.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Left_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.D.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Right_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Forward_45);
                keyStringToShortcutItemDic.Add(("shift+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Rotate_Backward_45);
            }
        }

        //如果移动部分不存在AWSD，则添加。
        if (!keyStringToShortcutItemDic.ContainsKey(KeyCode.A.ToString().ToLower()))
        {
            keyStringToShortcutItemDic.Add(KeyCode.A.ToString().ToLower(), KeyboardShortcutItemT.Move_Left);
            keyStringToShortcutItemDic.Add(KeyCode.D.ToString().ToLower(), KeyboardShortcutItemT.Move_Right);
            keyStringToShortcutItemDic.Add(KeyCode.W.ToString().ToLower(), KeyboardShortcutItemT.Move_Forward);
            keyStringToShortcutItemDic.Add(KeyCode.S.ToString().ToLower(), KeyboardShortcutItemT.Move_Backward);
        }

        keyStringToShortcutItemDic.Add(KeyCode.T.ToString().ToLower(), KeyboardShortcutItemT.ActionPalette_Translation);
        keyStringToShortcutItemDic.Add(KeyCode.R.ToString().ToLower(), KeyboardShortcutItemT.ActionPalette_Rotation);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.T.ToString()).ToLower(), KeyboardShortcutItemT.AddStep);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.G.ToString()).ToLower(), KeyboardShortcutItemT.CreateIntoSubModel);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.U.ToString()).ToLower(), KeyboardShortcutItemT.ReleaseSubModel);
        // "Shift+Ctrl+" lowercases to "shift+ctrl+u", the order in which GetShortcutItem writes
        // Shift and Ctrl.
        keyStringToShortcutItemDic.Add(("Shift+Ctrl+" + KeyCode.U.ToString()).ToLower(), KeyboardShortcutItemT.ReleaseSubModelRecursively);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.Hide);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.ShowAll);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.Slash.ToString()).ToLower(), KeyboardShortcutItemT.HideAllPanels);
        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.B.ToString()).ToLower(), KeyboardShortcutItemT.HideGround);

        keyStringToShortcutItemDic.Add((KeyCode.BackQuote.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Free);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad1.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Front);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad2.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Back);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad3.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Left);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad4.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Right);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad5.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Top);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad6.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Bottom);
        keyStringToShortcutItemDic.Add((KeyCode.Keypad7.ToString()).ToLower(), KeyboardShortcutItemT.CameraRotation_Ortho);

        keyStringToShortcutItemDic.Add((KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_Default);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_CycleMode);
        keyStringToShortcutItemDic.Add(("shift+Ctrl+" + KeyCode.V.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_InvertSelection);
        keyStringToShortcutItemDic.Add((KeyCode.B.ToString()).ToLower(), KeyboardShortcutItemT.SelectMode_Rotate);
        keyStringToShortcutItemDic.Add((KeyCode.M.ToString()).ToLower(), KeyboardShortcutItemT.MoveTool);
        keyStringToShortcutItemDic.Add((KeyCode.H.ToString()).ToLower(), KeyboardShortcutItemT.HingeTool);
        keyStringToShortcutItemDic.Add((KeyCode.C.ToString()).ToLower(), KeyboardShortcutItemT.CloneTool);
        keyStringToShortcutItemDic.Add((KeyCode.L.ToString()).ToLower(), KeyboardShortcutItemT.HideTool);
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.C.ToString()).ToLower(), KeyboardShortcutItemT.ToggleCollision);
        // Only this set binds Developer_Command_1; the macOS set adds no key for it.
        keyStringToShortcutItemDic.Add(("Ctrl+alt+" + KeyCode.F12.ToString()).ToLower(), KeyboardShortcutItemT.Developer_Command_1);
        keyStringToShortcutItemDic.Add((KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.SetAsOrigin);
        keyStringToShortcutItemDic.Add(("shift+" + KeyCode.F.ToString()).ToLower(), KeyboardShortcutItemT.SetSelectingPartsAsOrigin);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.S.ToString()).ToLower(), KeyboardShortcutItemT.Split);
        keyStringToShortcutItemDic.Add(("alt+" + KeyCode.M.ToString()).ToLower(), KeyboardShortcutItemT.Merge);

        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.R.ToString()).ToLower(), KeyboardShortcutItemT.SwitchBuildingPaletteMode);

        keyStringToShortcutItemDic.Add(("Ctrl+" + KeyCode.W.ToString()).ToLower(), KeyboardShortcutItemT.CloseCurrentTab);
    }



    //删除快捷键key值相同的项。static快捷键不受影响。
    private void removeDuplicatedKeyMap(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic = null)
    {
        if (keyStringToShortcutItemDic == null)
        {
            keyStringToShortcutItemDic = m_keyStringToShortcutItemDic;
        }

        // Records the first key seen for each non-static item; any later key for the same item
        // goes to removeKeyList. Example: with "ctrl+s" and "cmd+s" both bound to Save and Save
        // not static, whichever is enumerated second is removed. Static items keep every key they
        // have.
        Dictionary<KeyboardShortcutItemT, string> dic = new Dictionary<KeyboardShortcutItemT, string>();
        List<string> removeKeyList = new List<string>();

        //判断不在不受影响范围内的快捷键，如果遇到相同项，记录下来准备清除。
        foreach (var pair in keyStringToShortcutItemDic)
        {
            if (!pair.Value.IsStaticShortcut())
            {
                if (!dic.ContainsKey(pair.Value))
                    dic[pair.Value] = pair.Key;
                else
                    removeKeyList.Add(pair.Key);
            }
        }

        // Removal waits until the scan ends because changing a Dictionary while enumerating it
        // throws InvalidOperationException.
        foreach (var key in removeKeyList)
        {
            keyStringToShortcutItemDic.Remove(key);
        }
    }
    #endregion

    //检验该快捷键是否合法，是否与静态快捷键冲突。
    public bool CheckIsValid(KeyboardShortcutItemT item, string newKeyString)
    {
        // Null or empty strings are rejected; a key already bound to any other item, static or
        // not, is rejected; a free key or one already bound to the same item is accepted. The
        // string is not lowercased here, so it is compared exactly as the caller formed it.
        if (string.IsNullOrEmpty(newKeyString))
            return false;

        if (m_keyStringToShortcutItemDic.TryGetValue(newKeyString, out KeyboardShortcutItemT oldType))
        {
            if (oldType != item)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces the active table with the given entries, clears the reverse map and fires
    /// KeyboardShortcutsUpdatedSignal. No static merge or duplicate removal runs, so the caller's
    /// table is taken as it is. Because Clear runs before the copy, passing the active table itself
    /// leaves it empty.
    /// </summary>
    public void UpdateShortcut(Dictionary<string, KeyboardShortcutItemT> keyStringToShortcutItemDic)
    {
        m_keyStringToShortcutItemDic.Clear();

        foreach (var item in keyStringToShortcutItemDic)
        {
            m_keyStringToShortcutItemDic.Add(item.Key, item.Value);
        }

        _shortcutToKeyStringDic.Clear();

        _signalBus.Fire<KeyboardShortcutsUpdatedSignal>();
    }


    /// <summary>
    /// Entry point for each key press: returns at once while IgnoreEvent is set, gives onKey
    /// subscribers the first look, drops the key while UICamera has any tag filter, then routes it
    /// to a text-box handler or to HandleKey. The GameObject argument is not read;
    /// PreprocessKeyDownEvent passes null.
    /// </summary>
    public void OnKey(GameObject obj, KeyCode key)
    {
        if (IgnoreEvent)
        {
            return;
        }

        // IsKeyHandled is static and reset for every press; an onKey subscriber sets it to true to
        // stop shortcut handling for that key, and HandleEscape reads it as well.
        IsKeyHandled = false;
        onKey?.Invoke(key);
        if (IsKeyHandled) return;

        // Any entry in UICamera.filterEventNotifyByTag blocks every shortcut for this press,
        // whatever the tags are.
        if (UICamera.filterEventNotifyByTag.Count != 0)
            return;

        // With a text box focused only a few items are honoured, so letters typed into the box do
        // not fire single-key shortcuts such as "v" or "m".
        if (IsFocusInTextBox())    //主界面的输入框，禁止使用快捷键。或者Ins_Bookmark界面的
        {
            // The macOS handler is chosen for both the editor and the player; every other platform
            // uses the Windows handler.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                handleKey_inTextBox_Mac(key);
            else
                handleKey_inTextBox_Window(key);
        }
        else
        {
            HandleKey(key);
        }

    }


    /// <summary>
    /// A focused text box is detected as UICamera's selected object carrying a UIInput component;
    /// no selection, or a selection without UIInput, counts as no focus.
    /// </summary>
    public static bool IsFocusInTextBox()
    {
        if (UICamera.selectedObject != null && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
            return true;
        else
            return false;
    }




    /// <summary>
    /// In a macOS text box Tab acts only when Tab with the held modifiers maps to
    /// ExpandBuildingPalette, and Escape moves UI focus away from the box; every other key is
    /// ignored.
    /// </summary>
    public void handleKey_inTextBox_Mac(KeyCode key)
    {
        if (key == KeyCode.Tab)
        {
            if (GetShortcutItem(key) == KeyboardShortcutItemT.ExpandBuildingPalette)
            {
                HandleKey(key);
            }
        }
        else if (key == KeyCode.Escape) //esc
        {
            // GameObject.Find returns null when no active object has that name, so this step needs
            // an active "Viewports" object with at least one child; that first child becomes the
            // selected object, which takes focus off the text box.
            UICamera.selectedObject = GameObject.Find("Viewports").transform.GetChild(0).gameObject;//默认ViewportContainer里的第一个物体就是ViewportPanel
        }
    }


    /// <summary>
    /// Maps an arrow key to a world axis for moving the selection, using the current viewport's
    /// raycast camera. Up and Down give a horizontal axis when the camera looks steeply up or down
    /// and a vertical axis otherwise; Left and Right always give a horizontal axis. Q, E and any
    /// other key return Vector3.zero.
    /// </summary>
    public static Vector3 getRelativeAxisForTranslation(KeyCode keycode)
    {
        Transform cameraTransform = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        Vector3 relativeAxis = Vector3.zero;

        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                // The three dot products are components of the camera's forward vector: its Y
                // value, its negated X value and its Z value.
                float dot_relative_up = Vector3.Dot(cameraTransform.forward, Vector3.up);
                float dot_relative_left = Vector3.Dot(cameraTransform.forward, Vector3.left);
                float dot_relative_forward = Vector3.Dot(cameraTransform.forward, Vector3.forward);

                // Vertical default for a near-horizontal view. The 0.3 threshold on the forward Y
                // component is about 17.5 degrees of pitch, since the arcsine of 0.3 is about
                // 17.46 degrees. Example: forward (0, 0, 1) keeps Vector3.down, so UpArrow returns
                // (0, -1, 0) and DownArrow (0, 1, 0).
                relativeAxis = Vector3.down;
                if (Math.Abs(dot_relative_up) > 0.3f)
                {
                    // For a steep view the larger horizontal component wins, ties going to the X
                    // branch. Example: forward (0, -0.7, 0.7) gives 0.7 on Z against 0 on X, so
                    // UpArrow returns Vector3.forward and DownArrow Vector3.back. Looking straight
                    // down, both are 0 and UpArrow returns Vector3.left.
                    if (Math.Abs(dot_relative_forward) > Math.Abs(dot_relative_left))
                    {
                        if (dot_relative_forward < 0)
                        {
                            relativeAxis = Vector3.back;
                        }
                        else
                        {
                            relativeAxis = Vector3.forward;
                        }

                    }
                    else
                    {
                        if (dot_relative_left < 0)
                        {
                            relativeAxis = Vector3.right;
                        }
                        else
                        {
                            relativeAxis = Vector3.left;
                        }
                    }
                }
                else if (ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.m_isInverted)
                {
                    // Inversion of the orbit control flips only the vertical axis of the
                    // near-horizontal case, not the horizontal axes chosen above.
                    relativeAxis *= -1.0f;
                }

                // DownArrow is always the negative of UpArrow, applied after any inversion.
                if (keycode == KeyCode.DownArrow)
                    relativeAxis *= -1.0f;

                break;
            case KeyCode.RightArrow:
            case KeyCode.LeftArrow:
                // Both dots use the camera's negated right vector: the first equals the X
                // component of camera.right, the second its negated Z component.
                float right_relative_left = Vector3.Dot(cameraTransform.right * -1f, Vector3.left);
                float right_relative_forward = Vector3.Dot(cameraTransform.right * -1f, Vector3.forward);

                // Example: camera.right (1, 0, 0) gives 1 on X and 0 on Z, so LeftArrow returns
                // Vector3.left and RightArrow, after the flip below, Vector3.right. With
                // camera.right (-1, 0, 0) the two arrows swap.
                if (Math.Abs(right_relative_forward) > Math.Abs(right_relative_left))
                {
                    if (right_relative_forward < 0)
                    {
                        relativeAxis = Vector3.back;
                    }
                    else
                    {
                        relativeAxis = Vector3.forward;
                    }
                }
                else
                {
                    if (right_relative_left < 0)
                    {
                        relativeAxis = Vector3.right;
                    }
                    else
                    {
                        relativeAxis = Vector3.left;
                    }
                }

                if (keycode == KeyCode.RightArrow)
                    relativeAxis *= -1.0f;

                break;
            case KeyCode.Q:
            case KeyCode.E:
                break;
        }

        return relativeAxis;
    }

    /// <summary>
    /// Maps a key to the world axis to rotate the selection about. The camera is the step editor
    /// viewport's while Ins_StepEditor.Current is set and the current main viewport's otherwise.
    /// Each case snaps a camera vector to the nearest world axis by keeping the largest dot
    /// product, testing candidates in a fixed order with strict greater-than, so a tie keeps the
    /// earlier candidate.
    /// </summary>
    public static Vector3 getRelativeAxisForRotation(KeyCode keycode)
    {
        Transform cameraTransform = null;
        if (Ins_StepEditor.Current == null)
        {
            cameraTransform = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
        }
        else
        {
            cameraTransform = Ins_StepEditor_Viewport.Current.ViewportCameraRig.RaycastCamera.transform;
        }
        switch (keycode)
        {
            case KeyCode.UpArrow:
            case KeyCode.DownArrow:
                {
                    // Up and Down test camera.right against right, back, left and forward and take
                    // the opposite of the winner; UpArrow then negates it, so UpArrow turns about
                    // the world axis nearest camera.right. Example: camera.right (1, 0, 0) wins on
                    // Vector3.right, axis becomes Vector3.left, UpArrow returns (1, 0, 0) and
                    // DownArrow (-1, 0, 0).
                    Vector3 axis = Vector3.left;
                    float dot_max_value = Vector3.Dot(cameraTransform.right, Vector3.right);

                    float dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.back);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.forward;
                    }
                    dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.right;
                    }
                    dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.back;
                    }

                    return (axis) * (keycode == KeyCode.UpArrow ? -1 : 1);
                }
            case KeyCode.Q:
            case KeyCode.E:
                {
                    // Q and E run the same test but map each winner to the axis a quarter turn
                    // away: right to forward, back to right, left to back, forward to left; Q
                    // negates the result. Example: camera.right (1, 0, 0) gives Vector3.forward
                    // for E and Vector3.back for Q.
                    Vector3 axis = Vector3.forward;
                    float dot_max_value = Vector3.Dot(cameraTransform.right, Vector3.right);

                    float dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.back);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.right;
                    }
                    dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.left);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.back;
                    }
                    dot_new_value = Vector3.Dot(cameraTransform.right, Vector3.forward);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.left;
                    }

                    return axis * (keycode == KeyCode.Q ? -1 : 1);
                }
            case KeyCode.RightArrow:
            case KeyCode.LeftArrow:
                {
                    // Left and Right only ask whether camera.up points upward: a positive Y gives
                    // Vector3.up, zero or negative keeps Vector3.down, and LeftArrow negates.
                    // Example: an upright camera gives Vector3.down for LeftArrow and Vector3.up
                    // for RightArrow.
                    Vector3 axis = Vector3.down;
                    float dot_max_value = Vector3.Dot(cameraTransform.up, Vector3.down);

                    float dot_new_value = Vector3.Dot(cameraTransform.up, Vector3.up);
                    if (dot_new_value > dot_max_value)
                    {
                        dot_max_value = dot_new_value;
                        axis = Vector3.up;
                    }
                    return axis * (keycode == KeyCode.LeftArrow ? -1 : 1);
                }
        }

        // Any key outside the three cases gives no rotation axis.
        return Vector3.zero;
    }


    /// <summary>
    /// With no brick selected and a current viewport present, each arrow pans the view by a fixed
    /// 30 along the opposite screen direction, for example LeftArrow pans by (30, 0); other keys,
    /// or a missing viewport, do nothing.
    /// </summary>
    void HandleViewportPanning(KeyCode keyCode)
    {
        if (_selectionManager.SelectingCount == 0 && ViewportsManager.Instance.CurrentViewport != null)
        {
            switch (keyCode)
            {
                case KeyCode.LeftArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.right * 30f);
                    break;

                case KeyCode.RightArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.left * 30f);
                    break;
                case KeyCode.UpArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.down * 30f);
                    break;
                case KeyCode.DownArrow:
                    ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl.pan(Vector2.up * 30f);
                    break;
            }
        }
    }


    /// <summary>
    /// Windows text-box handling. In tutorial mode the manager detaches itself through
    /// HandleUnSupportedShortcut and ignores the key. Otherwise only New, Save, Save As and Open
    /// run as menu commands, and ExpandBuildingPalette runs only when the key itself is Tab, so
    /// other letters typed into the box trigger nothing.
    /// </summary>
    private void handleKey_inTextBox_Window(KeyCode keycode)
    {
        if (IsTutorialModeOn)
        {
            HandleUnSupportedShortcut(keycode);
            return;
        }

        // Each comparison rebuilds the key string, but the modifiers are read from Input for the
        // current frame, so all four lookups see the same combination.
        if (GetShortcutItem(keycode) == KeyboardShortcutItemT.New)
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.HandleNew();
            }
        }
        else if (GetShortcutItem(keycode) == KeyboardShortcutItemT.Save)
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.HandleSaveModel();
            }
        }
        else if (GetShortcutItem(keycode) == KeyboardShortcutItemT.SaveAs)
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.HandleSaveAsModel();
            }
        }
        else if (GetShortcutItem(keycode) == KeyboardShortcutItemT.Open)
        {
            if (MenuHandler.Current != null)
            {
                MenuHandler.Current.HandleOpen();
            }
        }
        else if (GetShortcutItem(keycode) == KeyboardShortcutItemT.ExpandBuildingPalette)
        {
            if (keycode == KeyCode.Tab)
                HandleKey(keycode);
        }
    }


    /// <summary>
    /// True when the key with the held modifiers is bound; None doubles as the not-found value, so
    /// an item bound as None also reports false.
    /// </summary>
    public bool TryGetShortcutItem(KeyCode keyCode, out KeyboardShortcutItemT shortcut)
    {
        shortcut = GetShortcutItem(keyCode);
        return shortcut != KeyboardShortcutItemT.None;
    }

    /// <summary>
    /// Builds the lookup string from the held modifiers in the fixed order Shift, Cmd, Ctrl, Alt,
    /// then the KeyCode name, lowercased and trimmed. Example: Shift and Ctrl held with KeyCode.U
    /// gives "Shift+Ctrl+U", looked up as "shift+ctrl+u". Entries stored with another modifier
    /// order never match, and unbound strings give None.
    /// </summary>
    public KeyboardShortcutItemT GetShortcutItem(KeyCode keycode)
    {
        // Cmd is reported only on macOS, while Ctrl, Shift and Alt are read on every platform, so
        // a Mac user holding Control produces "ctrl+" strings.
        bool isCmd = IsCommand;
        bool isShift = IsShift;
        bool isAlt = IsAlt;
        bool isControl = IsCtrl;

        string keyString = (isShift ? "Shift+" : "") + (isCmd ? "Cmd+" : "") + (isControl ? "Ctrl+": "") + (isAlt ? "Alt+" : "") + keycode;  //组合键， 关键字

        keyString = keyString.ToLower().Trim();

        if (!m_keyStringToShortcutItemDic.TryGetValue(keyString, out var result))
        {
            return KeyboardShortcutItemT.None;
        }

        return result;
    }

    /// <summary>
    /// Dispatches the item bound to the key; unbound keys return at once. Most menu-style items
    /// forward to MenuHandler.Current and do nothing while it is null.
    /// </summary>
    public void HandleKey(KeyCode keycode)
    {
        var type = GetShortcutItem(keycode);

        if (type == KeyboardShortcutItemT.None) return;

        // In the macOS player, but not the macOS editor, items for which IsHandledBySystemMenubar
        // is true are left alone here.
        if (Application.platform == RuntimePlatform.OSXPlayer)
            if (type.IsHandledBySystemMenubar()) return;


        switch (type)
        {
            #region BrickControl
            case KeyboardShortcutItemT.ForceReleaseBrick:
                HandleForceReleaseBrick();
                break;

            case KeyboardShortcutItemT.Escape:
                HandleEscape();
                break;
            case KeyboardShortcutItemT.SelectAllBricks:
                HandleSelectAllParts();
                break;
            case KeyboardShortcutItemT.Move_Left:
                HandleMove(KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Move_Right:
                HandleMove(KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Move_Forward:
                HandleMove(KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Move_Backward:
                HandleMove(KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Left:
                HandleRotateSelectingBricks(90, KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Right:
                HandleRotateSelectingBricks(90, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Forward:
                HandleRotateSelectingBricks(90, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Backward:
                HandleRotateSelectingBricks(90, KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Left_45:
                HandleRotateSelectingBricks(45, KeyCode.LeftArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Right_45:
                HandleRotateSelectingBricks(45, KeyCode.RightArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Forward_45:
                HandleRotateSelectingBricks(45, KeyCode.UpArrow);
                break;
            case KeyboardShortcutItemT.Rotate_Backward_45:
                HandleRotateSelectingBricks(45, KeyCode.DownArrow);
                break;
            case KeyboardShortcutItemT.ActionPalette_Rotation:
                HandleShowActionPalette_Rotation();
                break;
            case KeyboardShortcutItemT.ActionPalette_Assembly:
                // Only the first selected brick is opened for assembly editing, however many are
                // selected.
                if (_selectionManager.SelectingCount > 0)
                    BelleMexWrapper.Instance.EditAssemblyBrick(_selectionManager.SelectingList[0], true);
                break;
            case KeyboardShortcutItemT.Align_Left:
            case KeyboardShortcutItemT.Align_Right:
            case KeyboardShortcutItemT.Align_Top:
            case KeyboardShortcutItemT.Align_Bottom:
            case KeyboardShortcutItemT.Align_Near:
            case KeyboardShortcutItemT.Align_Far:
                HandleAlignSelectingBricks(type);
                break;
            case KeyboardShortcutItemT.Split:
                HandleSplit();
                break;
            case KeyboardShortcutItemT.Merge:
                HandleMerge();
                break;
            #endregion

            #region ActionPalette
            case KeyboardShortcutItemT.ActionPalette_Translation:
                HandleShowActionPalette_Translation();
                break;
            #endregion

            #region File
            case KeyboardShortcutItemT.New:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleNew();
                }
                break;
            case KeyboardShortcutItemT.Open:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleOpen();
                }
                break;
            case KeyboardShortcutItemT.CloseCurrentTab:
                // With no open files the key does nothing; otherwise the tab mapped to the current
                // file is closed, passing false to close.
                if (TabbarManager.Instance.tabbedLDrawFileList.Count == 0) return;
                if (Tabbar.Current != null)
                {
                    Tabbar.Current.OpenedTabMap[TabbarManager.Instance.currentOpeningLDrawFile].close(false);
                }
                break;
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
            case KeyboardShortcutItemT.Quit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExit();
                }
                break;
            case KeyboardShortcutItemT.ImportModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportModel();
                }
                break;
            case KeyboardShortcutItemT.ImportLegoSet:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportLEGOSet();
                }
                break;
            case KeyboardShortcutItemT.Import3DModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImport3DModel();
                }
                break;
            case KeyboardShortcutItemT.ImportMosaic:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleImportMosaic();
                }
                break;
            case KeyboardShortcutItemT.ExportAsMosick:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsMosick();
                }
                break;
            case KeyboardShortcutItemT.ExportAsLDraw:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLDraw();
                }
                break;
            case KeyboardShortcutItemT.ExportAsLxf:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsLxf();
                }
                break;
            case KeyboardShortcutItemT.ExportAsCollada:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCollada();
                }
                break;
            case KeyboardShortcutItemT.ExportToSketchfab:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportToSketchFab();
                }
                break;
            case KeyboardShortcutItemT.ExportAsPovRay:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsPovRay();
                }
                break;

            case KeyboardShortcutItemT.ExportPartsListAsCSV:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsCSV();
                }
                break;
            case KeyboardShortcutItemT.ExportPartsListAsWantedListXML:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleExportAsWantedListXML();
                }
                break;
            #endregion

            #region BuildingPlate
            case KeyboardShortcutItemT.BuildingPalette_Search:
                SearchBox.Current.setFocus(true);
                break;
            #endregion

            #region Edit
            case KeyboardShortcutItemT.Undo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUndo();
                }
                break;
            case KeyboardShortcutItemT.Redo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRedo();
                }
                break;
            case KeyboardShortcutItemT.Cut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCut();
                }
                break;
            case KeyboardShortcutItemT.Copy:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCopy();
                }
                break;
            case KeyboardShortcutItemT.Delete:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleDelete();
                }
                break;
            case KeyboardShortcutItemT.Delete_UserDefined:
                // Re-enters OnKey with the Delete key, so onKey subscribers, the tag filter, the
                // text-box check and the lookup all run again. The lookup still includes the
                // modifiers being held, so if "ctrl+k" is bound to Delete_UserDefined the second
                // lookup is "ctrl+delete", not "delete".
                OnKey(null, KeyCode.Delete);
                break;
            case KeyboardShortcutItemT.Paste:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePaste();
                }
                break;
            case KeyboardShortcutItemT.CopyNMirror:
                CopyNPasteManager.Instance.mirroredPaste();
                break;
            #endregion

            #region Model
            case KeyboardShortcutItemT.AddStep:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleAddStep();
                }
                break;
            case KeyboardShortcutItemT.CreateIntoSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleCreateIntoSubmodel();
                }
                break;
            case KeyboardShortcutItemT.EditSubModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleEditSubmodel();
                }
                break;
            case KeyboardShortcutItemT.ReleaseSubModel:
                if (MenuHandler.Current != null)
                {
                    // The two release items differ only in this second argument: false here, true
                    // for ReleaseSubModelRecursively below.
                    MenuHandler.Current.HandleReleaseSubmodel(null, false);
                }
                break;
            case KeyboardShortcutItemT.ReleaseSubModelRecursively:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReleaseSubmodel(null, true);
                }
                break;
            case KeyboardShortcutItemT.ReturnToMainModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToMainModel();
                }
                break;
            case KeyboardShortcutItemT.ReturnToUpperModel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleReturnToUpperModel();
                }
                break;
            case KeyboardShortcutItemT.Hide:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleHideOrShow();
                }
                break;
            case KeyboardShortcutItemT.ShowAll:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowAll();
                }
                break;
            case KeyboardShortcutItemT.ShowOnlySelectedBricks:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowOnlySelectedBricks();
                }
                break;
            case KeyboardShortcutItemT.ModelInfo:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleModelInfo();
                }
                break;
            #endregion

            #region View
            case KeyboardShortcutItemT.ZoomIn:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomIn();
                }
                break;
            case KeyboardShortcutItemT.ZoomOut:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomOut();
                }
                break;
            case KeyboardShortcutItemT.ZoomToFit:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleZoomToFit();
                }
                break;
            case KeyboardShortcutItemT.SetAsOrigin:
                if (MenuHandler.Current != null)
                {
                    // The origin is the last hit position of the viewport under the pointer, and
                    // the item does nothing unless the pointer is over a viewport.
                    if (ViewportsManager.Instance.IsHoverViewport)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl, ViewportsManager.Instance.HoverViewport.ViewportBrickControl.LastHittedPos);
                    }
                }
                break;
            case KeyboardShortcutItemT.SetSelectingPartsAsOrigin:
                if (MenuHandler.Current != null)
                {
                    // Selected bricks take precedence over other selectables. The brick centre
                    // goes through the parent combined matrix with MultiplyPoint3x4 before use,
                    // while the selectables' centre is passed as it is; in both cases the view is
                    // zoomed to fit afterwards.
                    if (_selectionManager.SelectingCount > 0)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl,
                            SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(_selectionManager.CenterOfSelectingList));
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }
                    else if (_selectionManager.SelectingListSelectables.Count > 0)
                    {
                        MenuHandler.Current.HandleSetAsOrigin(ViewportsManager.Instance.HoverViewport.ViewportCameraRig.OrbitControl,
                                                                                            _selectionManager.CenterOfSelectingListSelectables);
                        MenuHandler.Current.HandleZoomToFit(null, true);
                    }
                }
                break;
            case KeyboardShortcutItemT.EnterFullScreen:
                if (MenuHandler.Current != null)
                {
                    // Switches on the present Screen.fullScreen state, so the same key enters and
                    // leaves full screen.
                    if (!Screen.fullScreen)
                    {
                        MenuHandler.Current.HandleEnterFullScreen();
                    }
                    else
                    {
                        MenuHandler.Current.HandleExitFullScreen();
                    }
                }
                break;
            case KeyboardShortcutItemT.ShowRecentWidget:
                if (MenuHandler.Current != null)
                {
                    // The present IsHidden value is passed on, so the outcome follows the widget's
                    // current state.
                    MenuHandler.Current.HandleSetRecentWidget(_recentWidgetPreferences.IsHidden.Value);
                }
                break;
            case KeyboardShortcutItemT.CollapseSidePanel:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleShowHideSidePanelPanels(_preferences.LayoutInfo.IsRightPanelMinimized);
                }
                break;
            case KeyboardShortcutItemT.HideAllPanels:
                if (MenuHandler.Current != null)
                {
                    // Panels are hidden while either the building palette or the right panel is
                    // shown, and shown again only when both are minimized.
                    if (!_preferences.LayoutInfo.IsBuildingPalettePanelMinimized || !_preferences.LayoutInfo.IsRightPanelMinimized)
                    {
                        MenuHandler.Current.HandleHideAllPanels();
                    }
                    else
                    {
                        MenuHandler.Current.HandleShowAllPanels();
                    }
                }
                break;
            case KeyboardShortcutItemT.HideGround:
                if (MenuHandler.Current != null)
                {
                    // Chooses hide or show from the base plate's current hidden flag, so one key
                    // toggles the ground.
                    if (!_basePlatePreferences.IsHidden.Value)
                    {
                        MenuHandler.Current.HandleHideGround();
                    }
                    else
                    {
                        MenuHandler.Current.HandleShowGround();
                    }
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Free:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePerspective();
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Front:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Front");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Back:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Back");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Left:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Left");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Right:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Right");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Top:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Top");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Bottom:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Bottom");
                }
                break;
            case KeyboardShortcutItemT.CameraRotation_Ortho:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleSetCameraOrientation("Orthogonal");
                }
                break;
            #endregion

            #region Render
            case KeyboardShortcutItemT.Render:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleRenderImage_Eyesight();
                }
                break;
            case KeyboardShortcutItemT.AddToRenderQueue:
                RenderImageWindow.AddToQueue();
                break;
            #endregion

            #region PriviNex
            case KeyboardShortcutItemT.LogIn:
                if (MenuHandler.Current != null)
                {
                    // One key logs out when logged in and logs in otherwise.
                    if (_priviNexLoginService.IsLoggedIn)
                    {
                        MenuHandler.Current.HandleLogOut();
                    }
                    else
                    {
                        MenuHandler.Current.HandleLogIn();
                    }
                }
                break;

            case KeyboardShortcutItemT.UploadToMyBaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleUploadToMyBaseplate();
                }
                break;

            case KeyboardShortcutItemT.GotoMyBaseplate:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleGotoMyBaseplate();
                }
                break;

            case KeyboardShortcutItemT.BuildTogether:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleBuildTogether();
                }
                break;

            case KeyboardShortcutItemT.AddToWantedList:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandleAddToWantedList();
                }
                break;

            #endregion

            #region Toolbar
            case KeyboardShortcutItemT.SelectMode_Default:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Default;
                break;
            case KeyboardShortcutItemT.SelectMode_Color:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Color;
                break;
            case KeyboardShortcutItemT.SelectMode_Type:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Type;
                break;
            case KeyboardShortcutItemT.SelectMode_Color_Type:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.ColorNType;
                break;
            case KeyboardShortcutItemT.SelectMode_Connected:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Connected;
                break;
            case KeyboardShortcutItemT.SelectMode_CycleMode:
                HandleSeletionTool_Cycle();
                break;
            case KeyboardShortcutItemT.SelectMode_Rotate:
                _preferences.BelleMexConfig.SelectionMode = SelectionModeType.Rotate;
                // Choosing rotate selection also switches the tool to Select, unlike the other
                // fixed selection-mode items, which leave the tool as it is.
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
                break;
            case KeyboardShortcutItemT.SelectMode_InvertSelection:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.InvertSelection();
                }
                break;
            case KeyboardShortcutItemT.MoveTool:
                // Tool changes are refused while a brick is dragged; returning here has the same
                // effect as break because nothing follows the switch.
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Move;
                break;
            case KeyboardShortcutItemT.HingeTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Hinge;
                break;
            case KeyboardShortcutItemT.CloneTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Clone;
                break;
            case KeyboardShortcutItemT.HideTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Hide;
                break;
            case KeyboardShortcutItemT.ConnectTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.ConnectTool;
                break;
            case KeyboardShortcutItemT.PaintTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.PaintBucket;
                break;
            case KeyboardShortcutItemT.EyeDropperTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.EyeDropper;
                break;
            case KeyboardShortcutItemT.ToggleCollision:
                // Both toggles invert the stored preference, so each press flips the setting.
                _preferences.BelleMexConfig.UseCollisionCheck = !_preferences.BelleMexConfig.UseCollisionCheck;
                break;
            case KeyboardShortcutItemT.ToggleSnap:
                _preferences.BelleMexConfig.UseSnapIn = !_preferences.BelleMexConfig.UseSnapIn;
                break;
            case KeyboardShortcutItemT.GridControl_Coarse:
                _preferences.BelleMexConfig.GridType = GridType.Coarse;
                break;
            case KeyboardShortcutItemT.GridControl_Medium:
                _preferences.BelleMexConfig.GridType = GridType.Medium;
                break;
            case KeyboardShortcutItemT.GridControl_Medium_Plate:
                _preferences.BelleMexConfig.GridType = GridType.Medium_Plate;
                break;
            case KeyboardShortcutItemT.GridControl_Fine:
                _preferences.BelleMexConfig.GridType = GridType.Fine;
                break;
            case KeyboardShortcutItemT.SnapToGrid:
                BelleMexWrapper.Instance.snapInSelectedBricks();
                break;
            case KeyboardShortcutItemT.SwitchBuildingPaletteMode:
                BuildingPalettePanel.Current.SwitchBuildingPaletteMode();
                break;
            case KeyboardShortcutItemT.RulerTool:
                if (_selectionManager.IsOnDraggingBrick)
                    return;
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Ruler;
                break;
            #endregion

            #region Preferences
            case KeyboardShortcutItemT.Preferences:
                if (MenuHandler.Current != null)
                {
                    MenuHandler.Current.HandlePreferences();
                }
                break;
            #endregion

            #region Step
            case KeyboardShortcutItemT.MoveToPrevStepInShowByStepMode:
                if (StepList.current == null)
                    return;

                // Steps one step back, or forward in the case below; nothing happens without a
                // step list.
                StepList.current.MoveCurrentStep(-1);
                break;
            case KeyboardShortcutItemT.MoveToNextStepInShowByStepMode:

                if (StepList.current == null)
                    return;

                StepList.current.MoveCurrentStep(1);
                break;
            case KeyboardShortcutItemT.ToggleStepMode:
                _preferences.BelleMexConfig.IsShowByStep = !_preferences.BelleMexConfig.IsShowByStep;
                break;
            #endregion

            #region Query
            case KeyboardShortcutItemT.ShowIssuedItemOnly_UnavailableColor:
                {
                    // A search already showing this query is not run again. The keyword is read
                    // through the type before the instance check, so the comparison works even
                    // when no search box instance exists.
                    if (StepList_SearchBox.SearchKeyword == "=warning()")
                        return;

                    if (StepList_SearchBox.Current == null)
                        return;

                    StepList_SearchBox.Current.Search("=warning()");
                    break;
                }
            case KeyboardShortcutItemT.ShowIssuedItemOnly_UnavailablePart:
                {
                    if (StepList_SearchBox.SearchKeyword == "=!CurrentBuildingPalette()")
                        return;

                    if (StepList_SearchBox.Current == null)
                        return;

                    StepList_SearchBox.Current.Search("=!CurrentBuildingPalette()");
                    break;
                }
            #endregion

            #region Gallery
            case KeyboardShortcutItemT.ExpandBuildingPalette:
                HandleExpandingBuildingPalette();
                break;
            #endregion

            #region 开发者API
            case KeyboardShortcutItemT.Developer_Command_1:
                BrickTexture.ShowPartId = !BrickTexture.ShowPartId;
                break;
            case KeyboardShortcutItemT.Developer_Command_3:
                MenuHandler.Current.HandleStabilityTest(0);
                break;
            case KeyboardShortcutItemT.Developer_Command_4:
                // Reloads the render rotation information and then redraws the gallery so it shows
                // the reloaded data.
                PartIdInfoManager.Instance.loadRenderRotationInfo(null, true);
                GalleryPanel.current.ReDraw();
                break;
            #endregion

            #region Flex-Brick
            case KeyboardShortcutItemT.FlexModel:

                // Flex mode starts only with exactly one flexible brick selected and none active;
                // otherwise an active flexible brick is deactivated. Example: two selected bricks
                // and no active flexible brick do nothing.
                if (_selectionManager.SelectingCount == 1 && _selectionManager.SelectingList[0].Model.IsFlexibleBrick && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                {
                    BelleMexWrapper.Instance.ActivateFlexibleBrick(_selectionManager.SelectingList[0], true);
                }
                else if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                {
                    FlexibleBrickManager.Instance.DeactiveFlexibleBrick();
                }
                break;
            #endregion

            #region 按颜色
            case KeyboardShortcutItemT.OpenColorPalette:
                // The color palette opens only while the right panel is shown.
                if (CP_CurrentColor.Current != null && !_preferences.LayoutInfo.IsRightPanelMinimized)
                {
                    CP_CurrentColor.Current.OnClickCurrentColor();
                }
                break;
            case KeyboardShortcutItemT.OpenBuildingPaletteColorPalette:
                // The building palette's color palette opens only when its color finder is not
                // already open and the panel is not minimized.
                if (ColorFinderForBuildingPalette.Current == null && ColorTileForBuildingPalette.Current != null && !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                {
                    ColorTileForBuildingPalette.Current.OnClick();
                }
                break;
            case KeyboardShortcutItemT.FavoriteColor_1:
            case KeyboardShortcutItemT.FavoriteColor_2:
            case KeyboardShortcutItemT.FavoriteColor_3:
            case KeyboardShortcutItemT.FavoriteColor_4:
            case KeyboardShortcutItemT.FavoriteColor_5:
            case KeyboardShortcutItemT.FavoriteColor_6:
            case KeyboardShortcutItemT.FavoriteColor_7:
            case KeyboardShortcutItemT.FavoriteColor_8:
            case KeyboardShortcutItemT.FavoriteColor_9:
                // The index is the distance from FavoriteColor_1, so FavoriteColor_3 gives 2 when
                // the nine items are consecutive enum values; keys past the end of the favorites
                // list do nothing. Example: with two favorites, FavoriteColor_3 is ignored.
                int navtive_serial = (int)type - (int)KeyboardShortcutItemT.FavoriteColor_1;
                if (_preferences.ColorPalette.MyFavoriteColors.Count > navtive_serial)
                {
                    int colorCode = _preferences.ColorPalette.MyFavoriteColors[navtive_serial];
                    // With the building palette's color finder open and the panel visible, the
                    // color goes to the building palette tile; otherwise it becomes the current
                    // color.
                    if (ColorFinderForBuildingPalette.Current != null && ColorTileForBuildingPalette.Current != null && !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                    {
                        ColorTileForBuildingPalette.Current.HandleColorSelected(colorCode);
                    }
                    else
                    {
                        BelleMexWrapper.Instance.setCurrentColor(colorCode);
                    }
                }
                break;
            case KeyboardShortcutItemT.ContentsColor_1:
            case KeyboardShortcutItemT.ContentsColor_2:
            case KeyboardShortcutItemT.ContentsColor_3:
            case KeyboardShortcutItemT.ContentsColor_4:
            case KeyboardShortcutItemT.ContentsColor_5:
            case KeyboardShortcutItemT.ContentsColor_6:
            case KeyboardShortcutItemT.ContentsColor_7:
            case KeyboardShortcutItemT.ContentsColor_8:
            case KeyboardShortcutItemT.ContentsColor_9:
                if (ColorPalette_ContentColors.Current != null)
                {
                    // Same index scheme over the content colors of the open palette; without a
                    // ColorPalette_ContentColors instance the key does nothing.
                    int col_serial = (int)type - (int)KeyboardShortcutItemT.ContentsColor_1;
                    if (ColorPalette_ContentColors.Current.contentColors.Count > col_serial)
                    {
                        int colorCode = ColorPalette_ContentColors.Current.contentColors[col_serial];
                        if (ColorFinderForBuildingPalette.Current != null && ColorTileForBuildingPalette.Current != null && !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                        {
                            ColorTileForBuildingPalette.Current.HandleColorSelected(colorCode);
                        }
                        else
                        {
                            BelleMexWrapper.Instance.setCurrentColor(colorCode);
                        }
                    }
                }

                break;
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_2:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_3:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_4:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_5:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_6:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_7:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_8:
            case KeyboardShortcutItemT.BuildingPalette_FavoriteColor_9:
                // Building-palette variant of the favorites shortcut: it reads the same favorites
                // list but only ever applies to the building palette tile, with no fallback to the
                // current color.
                int building_nativ_serial = (int)type - (int)KeyboardShortcutItemT.BuildingPalette_FavoriteColor_1;
                if (_preferences.ColorPalette.MyFavoriteColors.Count > building_nativ_serial)
                {
                    int colorCode = _preferences.ColorPalette.MyFavoriteColors[building_nativ_serial];
                    if (ColorTileForBuildingPalette.Current != null && !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                    {
                        ColorTileForBuildingPalette.Current.HandleColorSelected(colorCode);
                    }
                }
                break;
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_1:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_2:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_3:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_4:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_5:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_6:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_7:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_8:
            case KeyboardShortcutItemT.BuildingPalette_ContentsColor_9:
                if (ColorPalette_ContentColors.Current != null)
                {
                    // Same index scheme as above, again applied only to the building palette tile.
                    int col_serial = (int)type - (int)KeyboardShortcutItemT.BuildingPalette_ContentsColor_1;
                    if (ColorPalette_ContentColors.Current.contentColors.Count > col_serial)
                    {
                        int colorCode = ColorPalette_ContentColors.Current.contentColors[col_serial];
                        if (ColorTileForBuildingPalette.Current != null && !_preferences.LayoutInfo.IsBuildingPalettePanelMinimized)
                        {
                            ColorTileForBuildingPalette.Current.HandleColorSelected(colorCode);
                        }
                    }
                }
                break;
            #endregion
        }
    }



    /// <summary>
    /// Expands or collapses the building palette when one exists; otherwise nothing happens.
    /// </summary>
    void HandleExpandingBuildingPalette()
    {
        if (BuildingPalettePanel.Current != null)
        {
            BuildingPalettePanel.Current.ExpandOrCollapse();
        }
    }



    /// <summary>
    /// Advances the selection mode through the first five enum values and switches the tool to
    /// Select. Example: a stored value of 4 wraps to 0; a value of 5 or more is incremented and
    /// then folded into 0 to 4, so 5 becomes 1.
    /// </summary>
    void HandleSeletionTool_Cycle()
    {
        int type = (int)_preferences.BelleMexConfig.SelectionMode;
        type++;

        type %= 5;
        _preferences.BelleMexConfig.SelectionMode = (SelectionModeType)type;
        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
    }


    /// <summary>
    /// Adds every brick in the current editing scope to the selection: the edited assembly's
    /// sub-bricks if an assembly is being edited, else the edited submodel's bricks, else all
    /// bricks. The selection is not cleared first.
    /// </summary>
    void HandleSelectAllParts()
    {
        if (AssemblyManager.Instance.EditingPart != null)
        {
            _selectionManager.addToSelection(AssemblyManager.Instance.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {

            _selectionManager.addToSelection(SubModelEditingManager.Instance.AllSubBricks);
        }
        else
        {
            _selectionManager.addToSelection(BelleMex.Instance.getAllBricks(true));
        }
    }

    /// <summary>
    /// Escape works through a fixed priority: cancel a drag-and-drop brick, collapse an expanded
    /// building palette and stop, then, unless IsKeyHandled is set, end a flexible-brick drag, undo
    /// a brick drag, destroy the ruler or clear the selection, and finally return to the Select
    /// tool. Each step that returns makes one press do only that step.
    /// </summary>
    public void HandleEscape()
    {
        if (DragDropBrick.draggingDragDropBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.handleCancel();
        }

        // An expanded building palette absorbs the press, so clearing the selection needs a second
        // Escape.
        if (!BuildingPalettePanel.Current.IsCollapsed)
        {
            BuildingPalettePanel.Current.collapse();
            return;
        }
        // IsKeyHandled is the static flag reset in OnKey; when HandleEscape is called from
        // elsewhere the flag still holds whatever the last key left in it.
        if (!IsKeyHandled)
        {
            //Flex时按ESC退出
            if (FlexibleBrickManager.Instance.DraggingMass != null)
            {
                // Ending a flexible-brick drag only clears the dragging state; no undo runs and
                // the tool mode is left as it is.
                FlexibleBrickManager.Instance.DraggingMass = null;
                _selectionManager.IsOnDraggingBrick = false;
                _selectionManager.DraggingBrick = null;
                return;
            }

            //移动积木时按ESC退回
            if (_selectionManager.IsOnDraggingBrick)
            {
                // A brick drag is rolled back by undoing the most recent recorded action, and the
                // tool returns to Select.
                UndoRedoManager.Instance.Undo();
                _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
                _selectionManager.IsOnDraggingBrick = false;
                return;
            }

            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                RulerTool.Destroy();
            }
            else if (_selectionManager.SelectingCount != 0)
            {
                // The step list's selection is cleared together with the brick selection.
                _selectionManager.clearSelection();
                if (StepList.current != null)
                    StepList.current.clearSelctingStepList();
            }
            _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;
        }
    }


    /// <summary>
    /// Acts only during a drag. A drag-and-drop brick is placed first and the viewport's drag is
    /// then ended; without one only the drag end runs. The KeyCode parameter is not read.
    /// </summary>
    public void HandleForceReleaseBrick(KeyCode keyCode = KeyCode.None)
    {
        if (!_selectionManager.IsOnDraggingBrick) return;
        if (DragDropBrick.draggingDragDropBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.HandlePlaceBrick(null, true);
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
        else
        {
            ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.DragEndBrickAction(true);
        }
    }

    /// <summary>
    /// Existing action palettes are destroyed before the selection check, so with nothing selected
    /// the key only closes open palettes.
    /// </summary>
    private void HandleShowActionPalette_Rotation()
    {
        _actionPaletteService.DestroyAllActionPalettes();

        if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            return;

        _actionPaletteService.ActivateRotationTool();
    }

    /// <summary>
    /// Unlike the rotation palette, no palettes are destroyed and no selection is checked before
    /// activating the move tool.
    /// </summary>
    private void HandleShowActionPalette_Translation()
    {
        _actionPaletteService.ActivateMoveTool();
    }



    /// <summary>
    /// Undo action shared by the move and rotate shortcuts. It is created on the first press after
    /// a selection change and updated after each press, so a run of presses forms one undo step;
    /// HandleSelectionStateChanged sets it back to null.
    /// </summary>
    TransformBricksAction transformBricksAction = null;
    /// <summary>
    /// Before-and-after transforms of non-brick selectables, created and refreshed the same way as
    /// the brick action; it starts with two copies of the same transforms.
    /// </summary>
    private TransformSelectablesAction _transformSelectablesAction;
    /// <summary>
    /// Rotates the selection by degree about an axis snapped from the camera. With a plain
    /// selection, bricks and other selectables turn about the pointing position; with a
    /// flexible-brick end node selected only that node turns about its mass position; any other
    /// selected sub-brick is not rotated. Nothing happens without a selection, and action palettes
    /// are closed first in every case.
    /// </summary>
    private void HandleRotateSelectingBricks(float degree, KeyCode keyCode)
    {
        _actionPaletteService.DestroyAllActionPalettes();
        if (_selectionManager.SelectingCount == 0 &&
            _selectionManager.SelectingListSelectables.Count == 0 &&
            _selectionManager.SelectingSubBrick == null)
            return;

        if (_selectionManager.SelectingSubBrick == null)
        {
            // Plain rotation is blocked while a flexible brick is active.
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                return;

            // A new undo action is opened only when not dragging, so rotations during a drag open
            // no undo action of their own here.
            if (transformBricksAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingCount > 0)
            {
                transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
                                    UndoRedoManager.Instance.addAction(transformBricksAction);

            }

            if (_transformSelectablesAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingListSelectables.Count > 0)
            {
                // Each selectable's transform is captured with Matrix4x4.TRS; the second
                // dictionary is a separate copy of the entries, and Matrix4x4 is a struct, so
                // updating the after-state leaves the before-state intact.
                var dict = new Dictionary<ISelectable, Matrix4x4>();
                foreach (var item in _selectionManager.SelectingListSelectables)
                {
                    dict[item] = Matrix4x4.TRS(item.Position, item.Rotation, item.Scale);
                }
                _transformSelectablesAction = new TransformSelectablesAction(dict, new Dictionary<ISelectable, Matrix4x4>(dict));
            }

            #region ApplyingTrans

            Vector3 rotateAxis = getRelativeAxisForRotation(keyCode);
            Vector3 rotateCenter = _selectionManager.PointingPosInWorld;

            Matrix4x4 parentMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

            if (_selectionManager.SelectingCount > 0)
            {
                // Bricks rotate in parent-local space: the axis goes through the inverse parent
                // matrix with MultiplyVector, which ignores translation, while the centre is
                // passed unchanged.
                BelleMexWrapper.Instance.rotateBricks(_selectionManager.SelectingList, parentMatrix.inverse.MultiplyVector(rotateAxis), degree, rotateCenter, false);
            }

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                // For selectables the centre goes through the parent matrix, and each item moves
                // to centre plus q times (position minus centre) while its rotation is
                // pre-multiplied by q. Example: 90 degrees about Vector3.up with centre (0, 0, 0)
                // moves an item at (1, 0, 0) to (0, 0, -1).
                Vector3 rotMatrix4X4 = parentMatrix.MultiplyPoint3x4(rotateCenter);
                Quaternion quat = Quaternion.AngleAxis(degree, rotateAxis);

                foreach (var item in _selectionManager.SelectingListSelectables)
                {
                    Vector3 v = item.Position - rotMatrix4X4;
                    v = quat * v;
                    item.Position = rotMatrix4X4 + v;
                    item.Rotation = quat * item.Rotation;
                }
            }
            _selectionManager.updateDraggingTransform();

            if (_selectionManager.DraggingBrick != null)
            {
                // The dragged brick's local position is taken through the parent matrix into world
                // space, and the hit position is set to the same point, so both start positions
                // hold the rotated pose.
                _selectionManager.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(SelectionManager.Instance.DraggingBrick.Position);
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;

            }
            else if (_selectionManager.DraggingSelectable != null)
            {
                _selectionManager.StartBrickPosInWorld = _selectionManager.DraggingSelectable.Position;
                _selectionManager.StartHitPosInWorld = _selectionManager.StartBrickPosInWorld;

            }
            // Open undo actions take the new transforms as their after-state; a null action is
            // skipped.
            transformBricksAction?.UpdateToTransform(_selectionManager.SelectingList);
            _transformSelectablesAction?.UpdateNewTransformsToCurrent();
            #endregion
        }
        else if (FlexibleBrickManager.Instance.IsEndNode(_selectionManager.SelectingSubBrick))
        {
            List<LDrawPart> selectedParts = new List<LDrawPart>();
            selectedParts.Add(_selectionManager.SelectingSubBrick);

            if (transformBricksAction == null && !_selectionManager.IsOnDraggingBrick)
            {
                transformBricksAction = new TransformBricksAction(selectedParts);
                UndoRedoManager.Instance.addAction(transformBricksAction);
            }

            // For an end node the axis is taken into the flexible brick's local space through the
            // inverse of the parent matrix times the flexible brick's matrix, and the centre is
            // the node's mass position.
            Matrix4x4 inv_m4x4 = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix).inverse;
            Vector3 rotateCenter = FlexibleBrickManager.Instance.getMegaRopeMass(_selectionManager.SelectingSubBrick, Vector3.zero).pos;
            BelleMexWrapper.Instance.rotateBricks(selectedParts, inv_m4x4.MultiplyVector(getRelativeAxisForRotation(keyCode)), degree, rotateCenter, false);

            _selectionManager.updateDraggingTransform();

            if (_selectionManager.DraggingBrick != null)
            {
                // The start position is the dragging mass converted through the parent and
                // flexible-brick matrices into world space, while the hit position is the current
                // pointing position.
                _selectionManager.StartBrickPosInWorld = (SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix).MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos);                  // localBrick -> world
                _selectionManager.StartHitPosInWorld = _selectionManager.PointingPosInWorld;
            }

            if (transformBricksAction != null)
                transformBricksAction.UpdateToTransform(selectedParts);
        }

        // A drag-and-drop brick copies the dragged brick's new matrix as its repeat rotation,
        // whichever branch ran above.
        if (DragDropBrick.draggingDragDropBrick != null && _selectionManager.DraggingBrick != null)
        {
            DragDropBrick.draggingDragDropBrick.RepeatRotationMatrix = _selectionManager.DraggingBrick.TransformMatrix;
        }
    }
    /// <summary>
    /// Moves the selection one grid step along a camera-derived axis, or pans the view when nothing
    /// is selected. Vertical steps use the grid's Y unit and horizontal steps its XZ unit. Bricks
    /// move through the first selected brick with the step converted to parent-local space; other
    /// selectables move by the world step directly.
    /// </summary>
    private void HandleMove(KeyCode keyCode)
    {
        if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
        {
            // Panning returns before any undo action is opened, so a pan leaves the undo state
            // untouched.
            HandleViewportPanning(keyCode);
            return;
        }

        // Same rule as rotation: the shared undo action is opened only on the first press after a
        // selection change and never during a drag.
        if (transformBricksAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingCount > 0)
        {
            transformBricksAction = new TransformBricksAction(_selectionManager.SelectingList);
            UndoRedoManager.Instance.addAction(transformBricksAction);
        }

        if (_transformSelectablesAction == null && !_selectionManager.IsOnDraggingBrick && _selectionManager.SelectingListSelectables.Count > 0)
        {
            var dict = new Dictionary<ISelectable, Matrix4x4>();
            foreach (var item in _selectionManager.SelectingListSelectables)
            {
                dict[item] = Matrix4x4.TRS(item.Position, item.Rotation, item.Scale);
            }
            _transformSelectablesAction = new TransformSelectablesAction(dict, new Dictionary<ISelectable, Matrix4x4>(dict));
        }

        Vector3 relativeAxis = getRelativeAxisForTranslation(keyCode);

        float unitValue;

        // Example: UpArrow with a near-horizontal camera gives (0, -1, 0), so the Y unit of the
        // current grid type is used; with a steep camera the axis is horizontal and the XZ unit
        // applies.
        unitValue = relativeAxis.y != 0 ? _preferences.BelleMexConfig.GridType.UnitValueY() : _preferences.BelleMexConfig.GridType.UnitValueXZ();


        Vector3 relativeMove = relativeAxis * unitValue;

        if (_selectionManager.SelectingCount > 0)
        {
            // Only the first selected brick and its target position are passed; MultiplyVector on
            // the inverse parent matrix turns the world step into the parent's local space without
            // adding translation.
            BelleMexWrapper.Instance.translateSelectingBricks(_selectionManager.SelectingList[0], _selectionManager.SelectingList[0].Position + (SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse).MultiplyVector(relativeMove), false);
        }

        foreach (var selectable in _selectionManager.SelectingListSelectables)
        {
            selectable.Position += relativeMove;
        }
        transformBricksAction?.UpdateToTransform(_selectionManager.SelectingList);
        _transformSelectablesAction?.UpdateNewTransformsToCurrent();
    }

    /// <summary>
    /// Called on selection changes and on undo or redo; dropping both actions makes the next move
    /// or rotation open a new undo step.
    /// </summary>
    private void HandleSelectionStateChanged()
    {
        transformBricksAction = null;
        _transformSelectablesAction = null;
    }

    /// <summary>
    /// Removes OnKey from UICamera.onKey; the key code is not read. Key-downs that
    /// PreprocessKeyDownEvent forwards from OnGUI still call OnKey directly.
    /// </summary>
    private void HandleUnSupportedShortcut(KeyCode keycode)
    {
        UICamera.onKey -= OnKey;
    }

    /// <summary>
    /// Reverses the two subscriptions made in Start and clears the static current reference.
    /// </summary>
    private void OnDestroy()
    {
        EventDelegate.Remove(_selectionManager.onChanged, HandleSelectionStateChanged);
        UndoRedoManager.Instance.onUndoRedo -= HandleSelectionStateChanged;
        KeyboardShortCutManager.current = null;
    }

    /// <summary>
    /// initDictionary uses the injected services, so Init must run before Start. The static current
    /// stays null until this point.
    /// </summary>
    void Start()
    {
        initDictionary();
        EventDelegate.Add(_selectionManager.onChanged, HandleSelectionStateChanged);
        UndoRedoManager.Instance.onUndoRedo += HandleSelectionStateChanged;
        KeyboardShortCutManager.current = this;
    }

    /// <summary>
    /// Switches on rawType rather than type, so the key-down is recognised even when its filtered
    /// type differs.
    /// </summary>
    private void OnGUI()
    {
        Event e = Event.current;
        switch (e.rawType)
        {
            case EventType.KeyDown:
                PreprocessKeyDownEvent(e);
                break;
        }
    }

    /// <summary>
    /// Normalizes an OnGUI key-down and forwards it to OnKey. For events without a character, a
    /// navigation key pressed this frame overwrites the key code, and a repeated Command+V inside
    /// one second is swallowed. Events whose key code is None stop here, which also drops character
    /// events.
    /// </summary>
    void PreprocessKeyDownEvent(Event ev)
    {
        if (ev.character == (char)0)
        {
            // Input.GetKeyDown reports a press in the current frame; the first match in the order
            // Left, Right, Up, Down, Home, End, PageUp, PageDown replaces the key code. The change
            // is made on the event object itself, so later readers of this same event see it too.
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

            // The modifiers must equal EventModifiers.Command exactly, so Command+Shift+V or any
            // extra modifier flag skips the duplicate check.
            if (ev.keyCode == KeyCode.V && ev.modifiers == EventModifiers.Command)
            {
                // Example: Command+V at time 10.0 records 10.0 and sets the flag; another at 10.2
                // is swallowed and clears the flag; one at 10.5 is processed and sets the flag
                // again. Within one second every second event is dropped.
                if (ignoreDuplicatedPaste && (RealTime.time - lastPasteTime < 1.0f))
                {
                    ignoreDuplicatedPaste = false;
                    // Clearing both key code and modifiers lets the None check below end
                    // processing for this event.
                    ev.keyCode = KeyCode.None;
                    ev.modifiers = EventModifiers.None;

                }
                else
                {
                    lastPasteTime = RealTime.time;
                    ignoreDuplicatedPaste = true;
                }
            }
        }


        if (ev.keyCode == KeyCode.None)
        {
            return;
        }

        OnKey(null, ev.keyCode);
    }
    /// <summary>
    /// Set after a processed Command+V and cleared when the next one within a second is swallowed.
    /// </summary>
    private bool ignoreDuplicatedPaste = false;
    /// <summary>
    /// Time of the last processed Command+V, measured with RealTime.time.
    /// </summary>
    private float lastPasteTime = 0.0f;
    private bool isLastSelectedItemTextBox;
    /// <summary>
    /// Services stored by the injected Init; they are null until injection runs.
    /// </summary>
    private Script.Services.IKeyboardShortcutsMapService _keyboardShortcutsMapService;
    private SelectionManager _selectionManager;
    private Zenject.SignalBus _signalBus;
    private Script.UI_Script.ActionPalette.IActionPaletteService _actionPaletteService;
    private Script.Preference.IBasePlatePreferences _basePlatePreferences;
    private Script.Preference.IRecentWidgetPreferences _recentWidgetPreferences;
    private Script.Services.IPriviNexLoginService _priviNexLoginService;
    private Preferences _preferences;

    /// <summary>
    /// Aligns the selected bricks. Top and Bottom are passed directly; Left, Right, Near and Far
    /// become a world direction through getRelativeAxisForTranslation, so they follow the camera.
    /// Example: with camera.right (-1, 0, 0), Align_Left yields Vector3.right and aligns Right.
    /// Near and Far use the Up and Down axis, which is vertical for a near-horizontal camera; then
    /// none of the four comparisons match and nothing is aligned.
    /// </summary>
    public void HandleAlignSelectingBricks(KeyboardShortcutItemT itemType)
    {
        Vector3 dir = Vector3.zero;
        if (itemType == KeyboardShortcutItemT.Align_Left)
        {
            dir = getRelativeAxisForTranslation(KeyCode.LeftArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Right)
        {
            dir = getRelativeAxisForTranslation(KeyCode.RightArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Near)
        {
            dir = getRelativeAxisForTranslation(KeyCode.DownArrow);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Far)
        {
            dir = getRelativeAxisForTranslation(KeyCode.UpArrow);
        }


        if (itemType == KeyboardShortcutItemT.Align_Top)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Top, true);
        }
        else if (itemType == KeyboardShortcutItemT.Align_Bottom)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Bottom, true);
        }
        else if (dir == Vector3.left)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Left, true);
        }
        else if (dir == Vector3.right)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Right, true);
        }
        else if (dir == Vector3.forward)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Near, true);
        }
        else if (dir == Vector3.back)
        {
            BelleMexWrapper.Instance.AlignSelectingBricks(BelleMex.AlignDirectionT.Far, true);
        }
    }

    void HandleSplit()
    {
        PriviNex.PartUtils.SplitMergeManager.Instance.Split();
    }

    void HandleMerge()
    {
        PriviNex.PartUtils.SplitMergeManager.Instance.Merge(false);
    }

    /// <summary>
    /// Places parts for every surface cell of the world grid. When eleminateOverlappedRegion is
    /// true, a first pass adjusts each surface cell's Depth flags from its neighbours; a second
    /// pass, run either way, asks Import3DModel.GetTransformFor for matrices per surface cell and
    /// adds one part per matrix. Cells are visited with y outermost, then x, then z.
    /// </summary>
    void HandleImportObjToGameWorld_StudOut(WorldInfo[,,] world, bool eleminateOverlappedRegion = true)
    {
        List<Matrix4x4> m4x4List;
        if (eleminateOverlappedRegion)
        {
            // Flags change in place while later cells read their neighbours' flags, so the loop
            // order decides which neighbours are seen already updated. Example: an odd-x cell
            // reads Depth[0, 0] of the cell at x + 1 before that cell is visited in the same row.
            for (int y = 0; y < world.GetLength(1); y++)
            {
                for (int x = 0; x < world.GetLength(0); x++)
                {
                    for (int z = 0; z < world.GetLength(2); z++)
                    {
                        WorldInfo wi = world[x, y, z];
                        if (wi != null && wi.state == WorldStateT.Surface)
                        {
                            // The first Depth index follows the axis of the cell's normal: 0 for
                            // X, 1 for Y, 2 for Z. Slot 0 is examined on even coordinates against
                            // the lower neighbour, slot 2 on odd coordinates against the higher
                            // neighbour, and each rule that fires clears that slot and sets slot
                            // 1.
                            if (wi.NormalDirection == NormalDirectionT.XMinus || wi.NormalDirection == NormalDirectionT.XPlus) //legal normal directions
                            {
                                if (wi.Depth[0, 0] == true && (x % 2) == 0)
                                {
                                    int reverse_dragging_state_index = x - 1;
                                    if (reverse_dragging_state_index >= 0)
                                    {
                                        // Example: a cell at x = 4 with an XPlus normal and
                                        // Depth[0, 0] set, whose neighbour at x = 3 is a surface
                                        // cell facing neither XMinus nor XPlus, ends with Depth[0,
                                        // 0] false and Depth[0, 1] true.
                                        WorldInfo input_info = world[reverse_dragging_state_index, y, z];
                                        if (input_info != null && input_info.state == WorldStateT.Surface &&
                                            input_info.NormalDirection != NormalDirectionT.XMinus && input_info.NormalDirection != NormalDirectionT.XPlus)
                                        {
                                            wi.Depth[0, 0] = false;     //设置为No-dragging。
                                            wi.Depth[0, 1] = true;      //设置为pos-dragging
                                        }
                                        //竖拖
                                        if (y + 1 < world.GetLength(1))
                                        {
                                            input_info = world[reverse_dragging_state_index, y + 1, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 0])     //有一个y轴上的负向拖拽。
                                                {
                                                    wi.Depth[0, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }

                                        if (z + 1 < world.GetLength(2))
                                        {
                                            input_info = world[reverse_dragging_state_index, y, z + 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 0])     //有一个z轴上的负向拖拽。
                                                {
                                                    wi.Depth[0, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }

                                if (wi.Depth[0, 2] == true && (x % 2) == 1)
                                {
                                    int reverse_dragging_state_index = x + 1;
                                    if (reverse_dragging_state_index < world.GetLength(0))
                                    {
                                        // Example: at x = 5 with Depth[0, 2] set, the surface cell
                                        // at x = 6 clears the slot when it faces neither XMinus
                                        // nor XPlus, or when it faces along X with its own
                                        // Depth[0, 0] still set.
                                        WorldInfo input_info = world[reverse_dragging_state_index, y, z];
                                        if (input_info != null && input_info.state == WorldStateT.Surface)
                                        {
                                            if (input_info.NormalDirection != NormalDirectionT.XMinus && input_info.NormalDirection != NormalDirectionT.XPlus)
                                            {
                                                wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                wi.Depth[0, 1] = true;      //设置为pos-dragging
                                            }
                                            else if ((x % 2) == 1 && input_info.Depth[0, 0])
                                            {
                                                wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                wi.Depth[0, 1] = true;      //设置为pos-dragging
                                            }
                                        }


                                        //竖拖
                                        if (y - 1 >= 0)
                                        {
                                            input_info = world[reverse_dragging_state_index, y - 1, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 2])     //有一个y轴上的正方向拖拽。
                                                {
                                                    wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (y + 1 < world.GetLength(1))
                                        {
                                            input_info = world[reverse_dragging_state_index, y + 1, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 0])     //负方向拖拽。
                                                {
                                                    wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }


                                        if (z - 1 >= 0)
                                        {
                                            input_info = world[reverse_dragging_state_index, y, z - 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 2])     //有一个z轴上的正向拖拽。
                                                {
                                                    wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (z + 1 < world.GetLength(2))
                                        {
                                            input_info = world[reverse_dragging_state_index, y, z + 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                        input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 0])     //有一个z轴上的负向拖拽。
                                                {
                                                    wi.Depth[0, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[0, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (wi.NormalDirection == NormalDirectionT.ZMinus || wi.NormalDirection == NormalDirectionT.ZPlus) //legal normal directions
                            {
                                // Z-facing cells follow the same scheme on Depth[2, *], with z
                                // taking the stepping role x had above.
                                if (wi.Depth[2, 0] == true && (z % 2) == 0)
                                {
                                    int reverse_dragging_state_index = z - 1;
                                    if (reverse_dragging_state_index >= 0)
                                    {
                                        WorldInfo input_info = world[x, y, reverse_dragging_state_index];
                                        if (input_info != null && input_info.state == WorldStateT.Surface &&
                                            input_info.NormalDirection != NormalDirectionT.ZMinus && input_info.NormalDirection != NormalDirectionT.ZPlus
                                            )  //有z轴负方向
                                        {
                                            wi.Depth[2, 0] = false;     //设置为No-dragging。
                                            wi.Depth[2, 1] = true;      //设置为pos-dragging
                                        }


                                        if (x + 1 < world.GetLength(0))
                                        {
                                            input_info = world[x + 1, y, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 0])     //有一个x轴上的负向拖拽。
                                                {
                                                    wi.Depth[2, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }


                                        if (y + 1 < world.GetLength(1))
                                        {
                                            input_info = world[x, y + 1, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 0])     //有一个y轴上的负向拖拽。
                                                {
                                                    wi.Depth[2, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }

                                if (wi.Depth[2, 2] == true && (z % 2) == 1)
                                {
                                    int reverse_dragging_state_index = z + 1;
                                    if (reverse_dragging_state_index < world.GetLength(2))
                                    {
                                        WorldInfo input_info = world[x, y, reverse_dragging_state_index];
                                        if (input_info != null && input_info.state == WorldStateT.Surface)
                                        {
                                            if (input_info.NormalDirection != NormalDirectionT.ZMinus && input_info.NormalDirection != NormalDirectionT.ZPlus)
                                            {
                                                wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                wi.Depth[2, 1] = true;      //设置为pos-dragging
                                            }
                                            else if ((z % 2) == 1 && input_info.Depth[2, 0])
                                            {
                                                wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                wi.Depth[2, 1] = true;      //设置为pos-dragging
                                            }
                                        }

                                        if (x - 1 >= 0)
                                        {
                                            input_info = world[x - 1, y, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                        input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 2])     //有一个x轴上的正向拖拽。
                                                {
                                                    wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (x + 1 < world.GetLength(0))
                                        {
                                            input_info = world[x + 1, y, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 0])     //有一个x轴上的负向拖拽。
                                                {
                                                    wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }


                                        if (y - 1 >= 0)
                                        {
                                            input_info = world[x, y - 1, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 2])     //有一个y轴上的正向拖拽。
                                                {
                                                    wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (y + 1 < world.GetLength(1))
                                        {
                                            input_info = world[x, y + 1, reverse_dragging_state_index];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.YMinus && input_info.NormalDirection == NormalDirectionT.YPlus &&
                                                    input_info.Depth[1, 0])     //负方向拖拽。
                                                {
                                                    wi.Depth[2, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[2, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (wi.NormalDirection == NormalDirectionT.YMinus || wi.NormalDirection == NormalDirectionT.YPlus) //legal normal directions
                            {
                                // Y-facing cells follow the scheme on Depth[1, *], with y as the
                                // stepping coordinate.
                                if (wi.Depth[1, 0] == true && (y % 2) == 0)
                                {
                                    int reverse_dragging_state_index = y - 1;
                                    if (reverse_dragging_state_index >= 0)
                                    {
                                        WorldInfo input_info = world[x, reverse_dragging_state_index, z];
                                        if (input_info != null && input_info.state == WorldStateT.Surface &&
                                            input_info.NormalDirection != NormalDirectionT.YMinus && input_info.NormalDirection != NormalDirectionT.YPlus
                                            )  //有y轴负方向
                                        {
                                            wi.Depth[1, 0] = false;     //设置为No-dragging。
                                            wi.Depth[1, 1] = true;      //设置为pos-dragging
                                        }



                                        if (x + 1 < world.GetLength(0))
                                        {
                                            input_info = world[x + 1, reverse_dragging_state_index, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 0])     //有一个x轴上的负向拖拽。
                                                {
                                                    wi.Depth[1, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }


                                        if (z + 1 < world.GetLength(1))
                                        {
                                            input_info = world[x, reverse_dragging_state_index, z + 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 0])     //有一个z轴上的负向拖拽。
                                                {
                                                    wi.Depth[1, 0] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }

                                if (wi.Depth[1, 2] == true && (y % 2) == 1)
                                {
                                    int reverse_dragging_state_index = y + 1;
                                    if (reverse_dragging_state_index < world.GetLength(1))
                                    {
                                        WorldInfo input_info = world[x, reverse_dragging_state_index, z];
                                        if (input_info != null && input_info.state == WorldStateT.Surface)
                                        {
                                            if (input_info.NormalDirection != NormalDirectionT.YMinus && input_info.NormalDirection != NormalDirectionT.YPlus)
                                            {
                                                wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                wi.Depth[1, 1] = true;      //设置为pos-dragging
                                            }
                                            else if ((y % 2) == 1 && input_info.Depth[1, 0])
                                            {
                                                wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                wi.Depth[1, 1] = true;      //设置为pos-dragging
                                            }
                                        }
                                        if (x - 1 >= 0)
                                        {
                                            input_info = world[x - 1, reverse_dragging_state_index, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                        input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 2])     //有一个x轴上的正向拖拽。
                                                {
                                                    wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (x + 1 < world.GetLength(0))
                                        {
                                            input_info = world[x + 1, reverse_dragging_state_index, z];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.XMinus && input_info.NormalDirection == NormalDirectionT.XPlus &&
                                                    input_info.Depth[0, 0])     //有一个x轴上的负向拖拽。
                                                {
                                                    wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }


                                        if (z - 1 >= 0)
                                        {
                                            input_info = world[x, reverse_dragging_state_index, z - 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                      input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 2])     //有一个z轴上的正向拖拽。
                                                {
                                                    wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                        if (z + 1 < world.GetLength(1))
                                        {
                                            input_info = world[x, reverse_dragging_state_index, z + 1];
                                            if (input_info != null)
                                            {
                                                if (input_info.state == WorldStateT.Surface &&
                                                    input_info.NormalDirection == NormalDirectionT.ZMinus && input_info.NormalDirection == NormalDirectionT.ZPlus &&
                                                    input_info.Depth[2, 0])     //负方向拖拽。
                                                {
                                                    wi.Depth[1, 2] = false;     //设置为No-dragging。
                                                    wi.Depth[1, 1] = true;      //设置为pos-dragging
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                        }
                    }
                }
            }
        }

        // Second pass, run whether or not the flag pass ran; each surface cell may yield any
        // number of matrices, including none.
        for (int y = 0; y < world.GetLength(1); y++)
        {
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    WorldInfo wi = world[x, y, z];
                    if (wi != null && wi.state == WorldStateT.Surface)
                    {
                        m4x4List = Import3DModel.GetTransformFor(wi, x, y, z);

                        for (int i = 0; i < m4x4List.Count; i++)
                        {
                            // Each matrix becomes a new part with this file name, color code 15
                            // and the matrix as its transform, added through addBrick.
                            LDrawPart lp = new LDrawPart("3024.dat");
                            lp.ColorCode = 15;
                            lp.TransformMatrix = m4x4List[i];
                            BelleMex.Instance.addBrick(lp);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places one part per surface cell with no flag pass and identity rotation, at x times 20, y
    /// times -24 and z times 20. Example: cell (2, 1, 3) lands at (40, -24, 60).
    /// </summary>
    public void HandleImportObjToGameWorld_StudUp(WorldInfo[,,] world)
    {
        for (int y = 0; y < world.GetLength(1); y++)
        {
            for (int x = 0; x < world.GetLength(0); x++)
            {
                for (int z = 0; z < world.GetLength(2); z++)
                {
                    WorldInfo wi = world[x, y, z];
                    if (wi != null && wi.state == WorldStateT.Surface)
                    {
                        LDrawPart lp = new LDrawPart("3005.dat");
                        lp.ColorCode = 15;
                        lp.TransformMatrix = Matrix4x4.TRS(new Vector3(x * 20, y * -24, z * 20), Quaternion.identity, Vector3.one);
                        BelleMex.Instance.addBrick(lp);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Active key-string-to-item table used by every lookup; initDictionary replaces this empty
    /// instance with the dictionary from the preferences.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_keyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT> ();

    /// <summary>
    /// Default table for the current platform, built on first read of
    /// DefaultKeyStringToShortcutItemDic and then cached.
    /// </summary>
    private Dictionary<string, KeyboardShortcutItemT> m_DefaultKeyStringToShortcutItemDic;
    /// <summary>
    /// Returns the live active table rather than a copy.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic                    //键盘上键盘键值，到快捷键类型的字典。
    {
        get
        {
            return m_keyStringToShortcutItemDic;
        }
    }

    /// <summary>
    /// Built once on first read from a new dictionary: static shortcuts, then the platform default
    /// set, then duplicate removal. The keyset preferences are read at that moment, so later
    /// changes to them do not alter the cached result. The new dictionary has no "escape" key, so
    /// InitStaticShortcuts merges every static entry into it.
    /// </summary>
    public Dictionary<string, KeyboardShortcutItemT> DefaultKeyStringToShortcutItemDic   //根据当前键盘类型，描述键，快捷键效果的字典。
        {
        get
        {
            if (m_DefaultKeyStringToShortcutItemDic == null)
            {
                m_DefaultKeyStringToShortcutItemDic = new Dictionary<string, KeyboardShortcutItemT>();

                InitStaticShortcuts(m_DefaultKeyStringToShortcutItemDic);

                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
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
        }
    }

    /// <summary>
    /// While true, OnKey returns at once, before any onKey subscriber runs.
    /// </summary>
    public bool IgnoreEvent { get; set; }

    /// <summary>
    /// Within this class it is read only by the Windows text-box handler, where it makes the
    /// manager detach from UICamera.onKey.
    /// </summary>
    public bool IsTutorialModeOn { get; set; }
    #region delegate support
    public delegate void KeyCodeDelegate(KeyCode key);

    /// <summary>
    /// Static event raised by OnKey before any shortcut handling; a subscriber stops the rest by
    /// setting IsKeyHandled to true.
    /// </summary>
    public static event KeyCodeDelegate onKey;
    #endregion
    /// <summary>
    /// Set in Start and cleared in OnDestroy, so it is null before the first Start and after
    /// destruction.
    /// </summary>
    public static KeyboardShortCutManager current;
    public static bool IsKeyHandled = false;


    /// <summary>
    /// Reports Command only on the macOS editor and player; elsewhere it is always false, so stored
    /// "cmd+" strings can never match there.
    /// </summary>
    public static bool IsCommand
    {
        get
        {
            var a = Application.platform;

            return (a == RuntimePlatform.OSXEditor || a == RuntimePlatform.OSXPlayer) && (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand));
        }
    }

    public static bool IsCtrl
    {
        get
        {
            // Either the left or the right key counts; the same holds for Shift and Alt below.
            bool result = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            return result;
        }
    }

    public static bool IsShift
    {
        get
        {
            bool result = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            return result;
        }
    }

    public static bool IsAlt
    {
        get
        {
            bool result = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

            return result;
        }
    }

    /// <summary>
    /// Zenject method injection that stores the services; initDictionary, called from Start, relies
    /// on these fields being set.
    /// </summary>
    [Inject]
    public void Init(SignalBus signalBus, IPriviNexLoginService priviNexLoginService,
        IBasePlatePreferences basePlatePreferences, IRecentWidgetPreferences recentWidgetPreferences,
        IActionPaletteService actionPaletteService,
        Preferences preferences,
        SelectionManager selectionManager,
        IKeyboardShortcutsMapService keyboardShortcutsMapService
        )
    {
        _signalBus = signalBus;
        _priviNexLoginService = priviNexLoginService;
        _basePlatePreferences = basePlatePreferences;
        _recentWidgetPreferences = recentWidgetPreferences;
        _actionPaletteService = actionPaletteService;
        _preferences = preferences;
        _selectionManager = selectionManager;
        _keyboardShortcutsMapService = keyboardShortcutsMapService;
    }
}
