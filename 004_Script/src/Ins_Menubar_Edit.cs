/*
 * Polls editor state each frame to enable or disable the edit menu items. Undo and redo follow
 * whether the undo manager's stacks are empty. Cut, copy and delete follow the kind of component
 * selected in the current page view, and paste follows whether the copy-paste manager holds
 * anything. All items start disabled, and each is toggled only when its state differs from the
 * wanted one.
 */
using UnityEngine;

public class Ins_Menubar_Edit : MonoBehaviour
{
    SBMenuItem_Style6   undoMenu;
    SBMenuItem_Style6   redoMenu;
    SBMenuItem_Style6   cutMenu;
    SBMenuItem_Style6   copyMenu;
    SBMenuItem_Style6   pasteMenu;
    SBMenuItem_Style6   delMenu;

    void Start()
    {
        Transform   templete    = transform.Find("FlowLayout");

        undoMenu    = templete.Find("Undo").GetComponent<SBMenuItem_Style6>();
        redoMenu    = templete.Find("Redo").GetComponent<SBMenuItem_Style6>();
        cutMenu     = templete.Find("Cut").GetComponent<SBMenuItem_Style6>();
        copyMenu    = templete.Find("Copy").GetComponent<SBMenuItem_Style6>();
        pasteMenu   = templete.Find("Paste").GetComponent<SBMenuItem_Style6>();
        delMenu     = templete.Find("Delete").GetComponent<SBMenuItem_Style6>();

        undoMenu.IsDisable  = true;
        redoMenu.IsDisable  = true;
        cutMenu.IsDisable   = true;
        copyMenu.IsDisable  = true;
        pasteMenu.IsDisable = true;
        delMenu.IsDisable   = true;
    }

    void Update()
    {
        OnUpdateSelectionOrCopyPaste();
        OnUpdateUndoRedo();
    }

    /// <summary>
    /// Sets undo and redo from stack emptiness, then the selection-based items, then paste; a
    /// non-empty stack turns its item on.
    /// </summary>
    private void OnUpdateSelectionOrCopyPaste()
    {
        if (UndoRedoManager.Instance.IsEmpty_Redo)
        {
            if (redoMenu.IsDisable == false)
            {
                redoMenu.disable();
            }
        }
        else
        {
            if (redoMenu.IsDisable == true)
            {
                redoMenu.enable();
            }
        }

        if (UndoRedoManager.Instance.IsEmpty_Undo)
        {
            if (undoMenu.IsDisable == false)
            {
                undoMenu.disable();
            }
        }
        else
        {
            if (undoMenu.IsDisable == true)
            {
                undoMenu.enable();
            }
        }

        if (Ins_PageDesign_PageView.Current != null)
        {
            // Only these five component kinds count as a selection that can be copied, cut or
            // deleted; any other type disables all three. For example, selecting an Image enables
            // them, and switching to a type outside the list disables them on the next frame.
            if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text ||
                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image ||
                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow ||
                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide ||
                Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
            {
                if (copyMenu.IsDisable == true)
                {
                    copyMenu.enable();
                }

                if (cutMenu.IsDisable == true)
                {
                    cutMenu.enable();
                }

                if (delMenu.IsDisable == true)
                {
                    delMenu.enable();
                }
            }
            else
            {
                if (copyMenu.IsDisable == false)
                {
                    copyMenu.disable();
                }

                if (cutMenu.IsDisable == false)
                {
                    cutMenu.disable();
                }

                if (delMenu.IsDisable == false)
                {
                    delMenu.disable();
                }
            }
        }
        else
        {
            // With no page view there is no selection, so cut, copy and delete are turned off.
            if (copyMenu.IsDisable == false)
            {
                copyMenu.disable();
            }

            if (cutMenu.IsDisable == false)
            {
                cutMenu.disable();
            }

            if (delMenu.IsDisable == false)
            {
                delMenu.disable();
            }
        }

        // Paste depends only on the copy-paste manager, not on the selection, so it can stay
        // enabled with nothing selected.
        if (CopyNPasteManager.Instance.IsEmpty)
        {
            if (pasteMenu.IsDisable == false)
            {
                pasteMenu.disable();
            }
        }
        else
        {
            if (pasteMenu.IsDisable == true)
            {
                pasteMenu.enable();
            }
        }
    }

    /// <summary>
    /// Runs after OnUpdateSelectionOrCopyPaste in each Update and disables undo and redo when
    /// their stacks are empty.
    /// </summary>
    void OnUpdateUndoRedo()
    {
        if (UndoRedoManager.Instance.IsEmpty_Undo && undoMenu.IsDisable == false)
        {
            undoMenu.disable();
        }

        if (UndoRedoManager.Instance.IsEmpty_Redo && redoMenu.IsDisable == false)
        {
            redoMenu.disable();
        }
    }
}
