/*
 * Hides or locks selectables by applying an undo action to those whose state differs and passing
 * that action to UndoRecording. Only hiding raises SelectableHiddenStateChanged, and only with the
 * items that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;

namespace Script.Services
{
    public class SelectableHidingService : ISelectableHidingService
    {
        public static SelectableHidingService Instance { get; private set; }

        public event Action<IEnumerable<ISelectable>> SelectableHiddenStateChanged;

        public SelectableHidingService()
        {
            Instance = this;
        }

        /// <summary>
        /// False when every selectable already had that state.
        /// </summary>
        public bool SetSelectablesHidden(IEnumerable<ISelectable> selectables, bool isHidden, UndoType undoType)
        {
            // Filtering first means the action and the event hold only the items that really
            // change.
            var changed = selectables.Where(s => s.IsHidden != isHidden).ToList();
            if (changed.Count == 0)
                return false;
            var action = new ChangeSelectableHiddenAction(changed, isHidden);
            // The change is applied through the action's redo, so a later redo runs the same code.
            action.redo();
            UndoRecording.Record(action, undoType);
            // Raised after recording, with the changed list rather than the full input.
            SelectableHiddenStateChanged?.Invoke(changed);
            return true;
        }

        public bool SetSelectablesLocked(IEnumerable<ISelectable> selectables, bool isLocked, UndoType undoType)
        {
            var changed = selectables.Where(s => s.IsLocked != isLocked).ToList();
            if (changed.Count == 0)
                return false;
            var action = new ChangeSelectableLockedAction(changed, isLocked);
            action.redo();
            UndoRecording.Record(action, undoType);
            return true;
        }
    }
}
