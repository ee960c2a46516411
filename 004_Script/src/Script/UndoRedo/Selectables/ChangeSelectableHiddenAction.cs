/*
 * Undo step for IsHidden on a set of selectables. Each one's flag is recorded at construction;
 * undo puts those flags back and redo applies the single constructor flag to all.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeSelectableHiddenAction : ChangeValueUndoAction<ISelectable, bool>
    {
        public ChangeSelectableHiddenAction(IEnumerable<ISelectable> selectables, bool locked) : base(selectables, locked) { }

        protected override bool GetValue(ISelectable item)
        {
            return item.IsHidden;
        }

        protected override void SetValue(ISelectable item, bool value)
        {
            item.IsHidden = value;
        }
    }
}
