/*
 * Undo step for removing reference images. Redo removes the whole list in one service call, while
 * undo adds the images back one at a time in their recorded order, each with UndoType.None.
 */
using System.Collections.Generic;
using Script.Services;

namespace Script.UndoRedo.Selectables
{
    public class RemoveReferenceImageAction : ReferenceImageUndoAction
    {
        public RemoveReferenceImageAction(IEnumerable<ReferenceImage> referenceImages, IReferenceImageService referenceImageService) 
            : base(referenceImages, referenceImageService) {}

        public override void undo()
        {
            foreach (var referenceImage in ReferenceImages)
            {
                ReferenceImageService.AddReferenceImage(referenceImage, UndoType.None);
            }
        }

        public override void redo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.None);
        }
    }
}
