using Script.UndoRedo;

namespace Script.Services
{
    /// <summary>
    /// The bool result reports whether the rename was applied.
    /// </summary>
    public interface IRenameableService
    {
        /// <summary>
        /// Rename an object with the undoType command
        /// </summary>
        bool SetCustomName(IRenameable renameable, string newName, UndoType undoType);
    }
}
