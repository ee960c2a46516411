/*
 * Binds each toolbar button to an editor action: undo, redo, or adding an image, text, arrow, BOM,
 * size guide or colour guide. Arrows, text and images go to the page view's selected slot. The BOM
 * and the size and colour guides go to the selected page.
 */
using UnityEngine;

public class Ins_MainMenu_Toolbar : MonoBehaviour
{
    public SBButton m_Undo;
    public SBButton m_Redo;
    public SBButton m_Image;
    public SBButton m_Text;
    public SBButton m_Arrow;
    public SBButton m_BOM;
    public SBButton m_SizeGuide;
    public SBButton m_ColorGuide;

    void Start()
    {
        EventDelegate.Add(m_Undo.onClick, HandleUndo);
        EventDelegate.Add(m_Redo.onClick, HandleRedo);
        EventDelegate.Add(m_Image.onClick, HandleInsertImage);
        EventDelegate.Add(m_Text.onClick, HandleInsertText);
        EventDelegate.Add(m_Arrow.onClick, () => Ins_PageDesign_PageView.Current.AddArrowToSelectingSlot());
        EventDelegate.Add(m_BOM.onClick, () => Ins_PageDesign_PageView.Current.AddBOMToSelectingPage());
        EventDelegate.Add(m_SizeGuide.onClick, () => Ins_PageDesign_PageView.Current.AddSizeGuideToSelectingPage());
        EventDelegate.Add(m_ColorGuide.onClick, () => Ins_PageDesign_PageView.Current.AddColorGuideToSelectingPage());
    }

    /// <summary>
    /// After undoing, the step editor is told that the current step was modified, so its view
    /// reflects the restored state.
    /// </summary>
    void HandleUndo()
    {
        UndoRedoManager.Instance.Undo();
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    void HandleRedo()
    {
        UndoRedoManager.Instance.Redo();
        Ins_StepEditor.Current.NotifyCurrentStepModified();
    }

    void HandleInsertText()
    {
        Ins_PageDesign_PageView.Current.AddTextToSelectingSlot(null);
    }

    /// <summary>
    /// Opens the image import through the file browser helper. The callback adds the chosen file
    /// path's image to the selected slot.
    /// </summary>
    void HandleInsertImage()
    {
        FileBrowserHelper.Current.ImportImage((filePath =>
        {
            Ins_PageDesign_PageView.Current.AddImageToSelectingSlot(filePath, true);
        }));
    }



}
