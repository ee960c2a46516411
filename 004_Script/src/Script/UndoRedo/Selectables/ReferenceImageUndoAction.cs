/*
 * Base for reference image add and remove steps. It enumerates the given images once into its own
 * list, so later changes to the source sequence do not change which images undo and redo pass to
 * the service.
 */
using Script.Services;
using System.Collections.Generic;
using System.Linq;

namespace Script.UndoRedo.Selectables
{
    public abstract class ReferenceImageUndoAction : UndoAction
    {
        protected readonly List<ReferenceImage> ReferenceImages;

        protected readonly IReferenceImageService ReferenceImageService;

        protected ReferenceImageUndoAction(IEnumerable<ReferenceImage> referenceImages, IReferenceImageService referenceImageService)
        {
            ReferenceImages = referenceImages.ToList();
            ReferenceImageService = referenceImageService;
        }
    }
}
