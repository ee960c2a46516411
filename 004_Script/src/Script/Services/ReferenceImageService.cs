/*
 * Keeps the loaded file's reference images. LoadReferenceImage reads an image from disk into a new
 * reference image, and the other methods add images to, remove them from, or change them in the
 * loaded file's list. Each change raises the matching event where one exists and passes an undo
 * action with the given UndoType to UndoRecording. The methods that take several images act only
 * on those that would actually change and return false when there are none, so nothing is recorded
 * for a no-op.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// The reference images of the loaded file: adds, removes and changes them, recording each
    /// change for undo as asked.
    /// </summary>
    public class ReferenceImageService : IReferenceImageService
    {
        public static ReferenceImageService Instance { get; private set; }

        private readonly ILoadedFileService _loadedFileService;

        public event Action<ReferenceImage> ReferenceImageAdded;
        public event Action<ReferenceImage> ReferenceImageRemoved;

        public ReferenceImageService(ILoadedFileService loadedFileService)
        {
            _loadedFileService = loadedFileService;
            Instance = this;
        }

        public ReferenceImage LoadReferenceImage(string imagePath)
        {
            // The image is not added to the file, so AddReferenceImage must follow for it to
            // appear. The whole file is read into memory, and the image starts with no rotation
            // and unit scale.
            var referenceImage = new ReferenceImage
            {
                ImageName = Path.GetFileName(imagePath),
                TextureData = File.ReadAllBytes(imagePath),
                Rotation = Quaternion.identity,
                Scale = Vector3.one,
            };
            referenceImage.LoadTexture();
            return referenceImage;
        }

        public void AddReferenceImage(ReferenceImage referenceImage, UndoType undoType)
        {
            // The image is added before the event fires, so handlers already see it in the file's
            // list.
            _loadedFileService.LoadedFile.ReferenceImages.Add(referenceImage);
            ReferenceImageAdded?.Invoke(referenceImage);
            UndoRecording.Record(new AddReferenceImageAction(referenceImage, this), undoType);
        }

        /// <summary>
        /// False when none of the images is in the loaded file.
        /// </summary>
        public bool RemoveReferenceImages(IEnumerable<ReferenceImage> referenceImages, UndoType undoType)
        {
            var fileImages = _loadedFileService.LoadedFile.ReferenceImages;
            // Images not in the file are ignored, and the rest keep the caller's order.
            var removed = referenceImages.Where(fileImages.Contains).ToList();
            if (removed.Count == 0)
                return false;
            foreach (var referenceImage in removed)
            {
                fileImages.Remove(referenceImage);
                // Deselected so that a removed image doesn't stay in the selection.
                referenceImage.IsSelected = false;
                ReferenceImageRemoved?.Invoke(referenceImage);
            }
            // All the removed images share one undo action.
            UndoRecording.Record(new RemoveReferenceImageAction(removed, this), undoType);
            return true;
        }

        public bool SetReferenceImageOverlay(IEnumerable<ReferenceImage> referenceImages, bool value, UndoType undoType)
        {
            var changed = referenceImages.Where(r => r.IsOverlay != value).ToList();
            if (changed.Count == 0)
                return false;
            var action = new ChangeReferenceImageOverlayAction(changed, value);
            // The action applies the change itself through redo, so the first change and any later
            // redo run the same code.
            action.redo();
            UndoRecording.Record(action, undoType);
            return true;
        }

        public bool SetReferenceImageOpacity(IEnumerable<ReferenceImage> referenceImages, float value, UndoType undoType)
        {
            // Mathf.Approximately skips images whose opacity is already within float tolerance of
            // the new value.
            var changed = referenceImages.Where(r => !Mathf.Approximately(r.Opacity, value)).ToList();
            if (changed.Count == 0)
                return false;
            var action = new ChangeReferenceImageOpacityAction(changed, value);
            action.redo();
            UndoRecording.Record(action, undoType);
            return true;
        }

        public IReadOnlyList<ReferenceImage> GetLoadedFileReferenceImages()
        {
            // With no loaded file, this returns an empty list rather than null.
            return _loadedFileService.LoadedFile?.ReferenceImages ?? (IReadOnlyList<ReferenceImage>)Array.Empty<ReferenceImage>();
        }
    }
}
