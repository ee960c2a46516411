using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part's row in the step list: a click selects the part (with Shift or Ctrl/Cmd, adds it or
/// takes it out); its right-click menu (PopUpListForStepListPartItem) hides or shows the selected
/// parts, moves them to another step, or renames the submodel of the row.
/// </summary>
public class StepList_PartItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _titleLabel;

    public LDrawPart Part { get; set; }

    private void OnClick()
    {
        var selectionManager = SelectionManager.Instance;
        bool isRightClick = UICamera.currentTouchID == -2;
        // A right click keeps a selection that holds the part, for the menu to act on.
        if (isRightClick && selectionManager.SelectingList.Contains(Part))
            return;
        StepList.current.clearSelctingStepList();
        if (isRightClick || !(KeyboardShortCutManager.IsShift || KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand))
            selectionManager.clearSelection();
        else if (selectionManager.SelectingList.Contains(Part))
        {
            selectionManager.removeFromSelection(Part);
            return;
        }
        selectionManager.addToSelection(Part);
    }

    /// <summary>
    /// The history runs from the chosen entry up to the top menu's entry.
    /// </summary>
    private void OnSelectMenuItem(List<SBMenuItem> itemHistory)
    {
        var item = itemHistory[0];
        if (itemHistory.Count > 1 && itemHistory[1].name == "MoveTo")
        {
            // The steps are listed as "Step 1", "Step 2", …, then "New Step".
            StepList.current.MoveSelectedPartsToStep(item.mValue == "New Step" ? int.MaxValue
                : int.Parse(item.OriginalText.Substring("Step ".Length)) - 1);
            return;
        }
        switch (item.OriginalText)
        {
            case "Hide":
                BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);
                break;
            case "Show":
                BelleMexWrapper.Instance.showBricks(SelectionManager.Instance.SelectingList);
                break;
            case "Rename":
                if (Part.Model != null && Part.Model.IsUserLevelSubModel)
                    StepList.current.RenameSubModel(Part.Model);
                break;
        }
    }

    private void Start()
    {
        GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnSelectMenuItem;
    }

    private void Update()
    {
        if (Part != null && Part.Model != null)
            _titleLabel.text = Part.Model.FileName;
    }
}
