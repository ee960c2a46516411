/*
 * Undo step that records each reference image's Opacity at construction. Undo restores those
 * per-image values, and redo sets the one shared opacity on all of them.
 */
using System.Collections.Generic;
namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOpacityAction : ChangeValueUndoAction<ReferenceImage, float>
    {
        public ChangeReferenceImageOpacityAction(IEnumerable<ReferenceImage> items, float valueToSet) : base(items, valueToSet)
        {
        }

        protected override float GetValue(ReferenceImage item)
        {
            return item.Opacity;
        }

        protected override void SetValue(ReferenceImage item, float value)
        {
            item.Opacity = value;
        }
    }
}
