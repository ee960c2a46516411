/*
 * Builds and configures the viewport's right-click menu when the popup starts. getChildComponents
 * looks up the item components by child name under "FlowLayout", and removes the orientation item
 * when the main model (SubModels[0]) is active. Start then makes the pointed brick or selectable
 * part of the selection before reading any selection counts, because every enable/disable decision
 * that follows depends on them. Items that are missing from the hierarchy come back as null and
 * are skipped by the null checks.
 */
using System.Linq;
using PriviNex.PartUtils;
using Script.Services;
using UnityEngine;

/// <summary>
/// Context menu of the viewport: selects the pointed object and disables menu items that don't apply to the current selection.
/// </summary>
public class PopUpForViewport : MonoBehaviour
{
    [SerializeField] private SBMenuItem_Style4 _lockMenuItem;
    [SerializeField] private SBMenuItem_Style4 _overlayMenuItem;
    [SerializeField] private SBMenuItem_Style4 _translateMenuItem;
    [SerializeField] private SBMenuItem_Style4 _referenceImage;

    /// <summary>
    /// These items are found by child name at runtime rather than assigned in the inspector, so any
    /// of them can be null if the prefab lacks that child.
    /// </summary>
    private SBMenuItem_Style4 addToFolderMenu;
    private SBMenuItem_Style4 alignMenu;
    private SBMenuItem_Style4 copyMenu;
    private SBMenuItem_Style4 cutMenu;
    private SBMenuItem_Style4 deleteMenu;
    private SBMenuItem_Style4 hideMenu;
    private SBMenuItem_Style4 mergeMenu;
    private SBMenuItem_Style4 orientationMenu;
    private SBMenuItem_Style4 pasteMenu;
    private SBMenuItem_Style4 replaceMenu;
    private SBMenuItem_Style4 setAsOriginMenu;
    private SBMenuItem_Style4 splitMenu;
    internal SBMenuItem_Style4 submodelMenu;

    private void getChildComponents()
    {
        // Every lookup below is relative to this child, so renaming "FlowLayout" or an item's
        // child object makes that item null without any error.
        Transform flowLayout = transform.Find("FlowLayout");
        copyMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Copy");
        cutMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Cut");
        pasteMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Paste");
        deleteMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Delete");
        mergeMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Merge");
        splitMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Split");
        replaceMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Replace");
        hideMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Hide");
        alignMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Align");
        submodelMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "SubModel");
        orientationMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Orientation");
        addToFolderMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "AddToFolder");
        setAsOriginMenu = GetChildComponent<SBMenuItem_Style4>(flowLayout, "Pan to cursor");

        var loadedFile = LoadedFileService.Instance.LoadedFile;
        // the orientation item is only meaningful inside a submodel, remove it and shrink the menu
        if (ReferenceEquals(loadedFile.ActiveModel, loadedFile.SubModels[0]) && orientationMenu != null)
        {
            // DestroyImmediate rather than Destroy, because Destroy is deferred to the end of the
            // frame and Reposition would still lay out the removed item. After this call Unity's
            // overloaded null check treats orientationMenu as null, which is what the
            // orientationMenu check at the end of Start relies on.
            DestroyImmediate(orientationMenu.gameObject);
            flowLayout.GetComponent<UIFlow>().Reposition();
            // The border, background and shadow are shrunk by the same amount so that the three
            // widgets stay matched after the flow loses a row.
            transform.Find("border").GetComponent<UIWidget>().height -= 24;
            transform.Find("background").GetComponent<UIWidget>().height -= 24;
            transform.Find("shadow").GetComponent<UIWidget>().height -= 24;
        }
    }

    /// <summary>
    /// Returns null (default of a class type) when no child has that name, using Unity's implicit
    /// bool on Transform. The caller sees no difference between a missing child and a child without
    /// the component.
    /// </summary>
    private T GetChildComponent<T>(Transform parent, string childName) where T : class
    {
        Transform child = parent.Find(childName);
        if (!child)
        {
            return default(T);
        }
        return child.GetComponent<T>();
    }

    private void Start()
    {
        // This must run before the checks below, which test the fields it fills.
        getChildComponents();

        var selectionManager = SelectionManager.Instance;
        var pointingInfo = selectionManager.PointingBrickInfo;
        // With Ctrl or Command held, the pointed object is added to the existing selection instead
        // of replacing it.
        bool isMultiSelectKey = KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl;

        // select the object under the cursor
        if (pointingInfo.PointingBrick != null)
        {
            // Right-clicking an object that is already selected keeps the whole multi-selection,
            // so the menu acts on all of it. Right-clicking an unselected object without the
            // modifier replaces the selection with that one object.
            if (!isMultiSelectKey && !selectionManager.isAlreadySelecting(pointingInfo.PointingBrick))
            {
                selectionManager.clearSelection();
            }
            selectionManager.addToSelection(pointingInfo.PointingBrick, false);
        }
        else if (pointingInfo.PointingSelectable != null)
        {
            if (!isMultiSelectKey && !pointingInfo.PointingSelectable.IsSelected)
            {
                selectionManager.clearSelection();
            }
            selectionManager.AddToSelection(pointingInfo.PointingSelectable);
        }

        // reference image overlay
        if (_overlayMenuItem)
        {
            // Only the first ReferenceImage among the selected selectables drives the checkmark,
            // even if several are selected.
            var referenceImage = selectionManager.SelectingListSelectables.OfType<ReferenceImage>().FirstOrDefault();
            var overlayButton = _overlayMenuItem.GetComponent<SBButton>();
            if (referenceImage == null)
            {
                _overlayMenuItem.disable();
                overlayButton.IsChecked = false;
            }
            else
            {
                overlayButton.IsChecked = referenceImage.IsOverlay;
            }
        }

        // lock
        if (_lockMenuItem)
        {
            // The lock checkmark reflects the first selected selectable of any type, not all of
            // them.
            ISelectable firstSelectable = selectionManager.SelectingListSelectables.FirstOrDefault();
            SBButton lockButton = _lockMenuItem.GetComponent<SBButton>();
            if (firstSelectable == null)
            {
                _lockMenuItem.disable();
                lockButton.IsChecked = false;
            }
            else
            {
                lockButton.IsChecked = firstSelectable.IsLocked;
            }
        }

        if (_referenceImage && selectionManager.SelectingListSelectables.FirstOrDefault() == null)
        {
            _referenceImage.disable();
        }

        // Both bricks (SelectingCount) and other selectables must be absent for this to be true.
        // Selecting only a reference image therefore keeps Translate, Delete and Hide enabled.
        bool isNothingSelected = selectionManager.SelectingCount == 0 && selectionManager.SelectingListSelectables.Count == 0;
        bool isFlexibleBrickActive = FlexibleBrickManager.Instance.ActiveFlexibleBrick != null;

        if (isNothingSelected)
        {
            _translateMenuItem.disable();
        }

        if (isNothingSelected || isFlexibleBrickActive)
        {
            if (deleteMenu) { deleteMenu.disable(); }
            if (hideMenu) { hideMenu.disable(); }
        }

        // Copy, cut, replace, folder, submodel and align need at least one selected brick and no
        // active flexible brick. Align additionally needs two or more bricks: with exactly one
        // brick selected it is disabled while copy stays enabled.
        if (selectionManager.SelectingCount != 0 && !isFlexibleBrickActive)
        {
            if (selectionManager.SelectingCount == 1 && alignMenu)
            {
                alignMenu.disable();
            }
        }
        else
        {
            if (copyMenu) { copyMenu.disable(); }
            if (cutMenu) { cutMenu.disable(); }
            if (replaceMenu) { replaceMenu.disable(); }
            if (addToFolderMenu) { addToFolderMenu.disable(); }
            if (submodelMenu) { submodelMenu.disable(); }
            if (alignMenu) { alignMenu.disable(); }
        }

        if (!SplitMergeManager.Instance.CanSplit() && splitMenu != null)
        {
            splitMenu.disable();
        }

        if (!SplitMergeManager.Instance.CanMerge() && mergeMenu != null)
        {
            mergeMenu.disable();
        }

        if (CopyNPasteManager.Instance.IsEmpty && pasteMenu != null)
        {
            pasteMenu.disable();
        }

        var loadedFile = LoadedFileService.Instance.LoadedFile;
        // In a submodel with a non-empty brick selection the item stays in the menu but is
        // disabled. In the main model this check is false, because the item was already destroyed.
        if (!ReferenceEquals(loadedFile.ActiveModel, loadedFile.SubModels[0]) && selectionManager.SelectingCount != 0 && orientationMenu != null)
        {
            orientationMenu.disable();
        }
    }
}
