using System;
using System.Collections.Generic;
using Script.UndoRedo;

namespace Script.Services
{
    /// <summary>
    /// Every scene-changing call takes an UndoType that decides how the change is recorded for
    /// undo.
    /// </summary>
    public interface IReferenceImageService
    {
        event Action<ReferenceImage> ReferenceImageAdded;
        event Action<ReferenceImage> ReferenceImageRemoved;

        /// <summary>
        /// Only loads the image. Pass the result to AddReferenceImage to place it in the scene.
        /// </summary>
        ReferenceImage LoadReferenceImage(string imagePath);

        /// <summary>
        /// Adds the reference image to the scene
        /// </summary>
        void AddReferenceImage(ReferenceImage referenceImage, UndoType undoType);

        /// <summary>
        /// Removes the reference image from the scene
        /// </summary>
        bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, UndoType undoType = UndoType.NewAction);

        /// <summary>
        /// Sets the IsOverlayed property of the reference image
        /// </summary>
        bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value, UndoType undoType = UndoType.NewAction);

        /// <summary>
        /// Sets the image opacity of the reference image
        /// </summary>
        bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value, UndoType undoType);

        /// <summary>
        /// Gets the reference images in the currently loaded file
        /// </summary>
        IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages();
    }
}
