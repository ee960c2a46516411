/*
 * Undo step for adding one reference image. The base stores the image as a one-item list; undo
 * removes that list through the service and redo adds its single element back, both passing
 * UndoType.None.
 */
using Script.Services;
using System.Linq;

namespace Script.UndoRedo.Selectables
{
    public class AddReferenceImageAction : ReferenceImageUndoAction
    {
        public AddReferenceImageAction(ReferenceImage referenceImage, IReferenceImageService referenceImageService) 
            : base(Enumerable.Repeat(referenceImage, 1), referenceImageService) 
        { }
        

        public override void undo()
        {
            ReferenceImageService.RemoveReferenceImages(ReferenceImages, UndoType.None);
        }

        public override void redo()
        {
            ReferenceImageService.AddReferenceImage(ReferenceImages[0], UndoType.None);
        }
    }
}
