/*
 * Base for every undoable action. The constructor snapshots the active model, a copy of the
 * sub-model editing hierarchy and the assembly editing part at the moment the action is created.
 * setEditingPart puts those back before an undo or redo touches the model. IUndoAction is the
 * contract the manager stores. Its IsSubAction flag makes the manager undo and redo that action
 * together with its neighbours on the stack.
 */
using System.Collections.Generic;

using Script.Services;
using UnityEngine;

public interface IUndoAction
{
    void undo();
    void redo();

    bool IsSubAction { get; set; }
}

public abstract class UndoAction : IUndoAction
{
    public bool IsSubAction { get; set; }
    abstract public void undo();
    abstract public void redo();

    private readonly LDrawModel avtiveModel;
    private List<LDrawPart> submodelEditingHList;
    private readonly LDrawPart assemblyEditingPart;

    public UndoAction()
    {
        avtiveModel = LoadedFileService.Instance.LoadedFile.ActiveModel;
        if(SubModelEditingManager.Instance.EditingPartHList != null){
            // Copied so that later changes to the manager's list do not alter this snapshot; it
            // stays null when the manager had no list.
            submodelEditingHList = new List<LDrawPart>(SubModelEditingManager.Instance.EditingPartHList);
        }
        assemblyEditingPart = AssemblyManager.Instance.EditingPart;
    }
    
    public void setEditingPart()
    {
        if (avtiveModel != LoadedFileService.Instance.LoadedFile.ActiveModel)
        {
            LoadedFileService.Instance.LoadedFile.ActiveModel = avtiveModel;
        }

        // Editing is reset to null, then set to each saved part in list order, so the last entry
        // is the one left as EditingPart. An empty or missing list leaves it null.
        SubModelEditingManager.Instance.EditingPart = null;
        if (submodelEditingHList is { Count: > 0 })
        {
            foreach (LDrawPart part in submodelEditingHList)
            {
                SubModelEditingManager.Instance.EditingPart = part;
            }
        }

        AssemblyManager.Instance.EditingPart = assemblyEditingPart;
    }
}
