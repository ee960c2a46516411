using System.Collections.Generic;
using Script.UndoRedo;

namespace Script.Services
{
    /// <summary>
    /// Hiding and locking are separate flags, each applied to the whole list under one undoType
    /// command.
    /// </summary>
    public interface ISelectableHidingService
    {
        /// <summary>
        /// Hide or show a list of selectables with the undoType command
        /// </summary>
        bool SetSelectablesHidden(IEnumerable<ISelectable> selectables, bool isHidden, UndoType undoType = UndoType.NewAction);

        /// <summary>
        /// Lock or unlock a list of selectables with the undoType command
        /// </summary>
        bool SetSelectablesLocked(IEnumerable<ISelectable> selectables, bool isLocked, UndoType undoType = UndoType.NewAction);
    }
}
