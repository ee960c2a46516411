/*
 * Undo step for IsOverlay built on ChangeValueUndoAction. Undo gives each image back its own
 * recorded flag, and redo gives every image the single flag passed in.
 */
using System.Collections.Generic;

namespace Script.UndoRedo.Selectables
{
    public class ChangeReferenceImageOverlayAction : ChangeValueUndoAction<ReferenceImage, bool>
    {
        public ChangeReferenceImageOverlayAction(IEnumerable<ReferenceImage> referenceImages, bool valueSetTo) : base(referenceImages, valueSetTo)
        {
        }
        protected override bool GetValue(ReferenceImage item)
        {
            return item.IsOverlay;
        }

        protected override void SetValue(ReferenceImage item, bool value)
        {
            item.IsOverlay = value;
        }
    }
}
