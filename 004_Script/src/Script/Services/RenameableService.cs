/*
 * Renames one item through an undo action, adding it to the undo history unless undoType is None,
 * and marking it as a sub-action when undoType is SubAction.
 */
using Script.UndoRedo;
using Script.UndoRedo.Selectables;

namespace Script.Services
{
    public class RenameableService : IRenameableService
    {
        public bool SetCustomName(IRenameable renameable, string newName, UndoType undoType)
        {
            // A null item or an unchanged name does nothing and returns false.
            if (renameable == null || renameable.CustomName == newName)
                return false;

            var action = new RenameRenameableAction(new[] { renameable }, newName);
            action.redo();
            if (undoType != UndoType.None)
            {
                action.IsSubAction = undoType == UndoType.SubAction;
                UndoRedoManager.Instance.addAction(action);
            }
            return true;
        }
    }
}
