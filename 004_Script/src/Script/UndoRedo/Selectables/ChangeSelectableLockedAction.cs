/*
 * Undo step for IsLocked on a set of selectables. Each one's flag is recorded at construction;
 * undo puts those flags back and redo applies the single constructor flag to all.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableLockedAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableLockedAction(IEnumerable<ISelectable> selectables, bool locked) : base(selectables, locked) { }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsLocked;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsLocked = value;
        }

    }
}
