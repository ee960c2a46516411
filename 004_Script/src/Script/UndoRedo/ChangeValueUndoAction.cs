/*
 * Generic undo step that sets one value on a group of items. The constructor records each item's
 * current value through GetValue, undo writes each recorded value back, and redo writes ValueToSet
 * to every recorded item.
 */
using System.Collections.Generic;
using System.Linq;

namespace Script.UndoRedo
{
    public abstract class ChangeValueUndoAction<TItem, TValue> : UndoAction
    {
        protected readonly Dictionary<TItem, TValue> InitialValues;
        protected readonly TValue ValueToSet;

        protected abstract TValue GetValue(TItem item);
        protected abstract void SetValue(TItem item, TValue value);

        protected ChangeValueUndoAction(IEnumerable<TItem> items, TValue valueToSet)
        {
            ValueToSet = valueToSet;
            // GetValue runs here, before any derived constructor body, so overrides may rely only
            // on the item. Duplicate items make ToDictionary throw ArgumentException. Nothing is
            // set at construction.
            InitialValues = items.ToDictionary(i => i, GetValue);
        }

        override public void undo()
        {
            foreach (var valuePair in InitialValues)
            {
                SetValue(valuePair.Key, valuePair.Value);
            }
        }

        override public void redo()
        {
            foreach (var valuePair in InitialValues)
            {
                SetValue(valuePair.Key, ValueToSet);
            }
        }
    }
}
