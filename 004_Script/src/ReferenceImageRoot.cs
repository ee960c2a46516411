/*
 * Keeps one ReferenceImageView for each reference image reported by the service. It creates views
 * through the factory on add events and destroys them on remove events, tracking them in a
 * dictionary keyed by image. LoadReferenceImagesFromOpenFile rebuilds every view from the open
 * file's image list.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using Script.Services;

public class ReferenceImageRoot : MonoBehaviour
{
    private IReferenceImageService _referenceImageService;
    private ReferenceImageView_Factory _referenceImageViewFactory;
    private Dictionary<ReferenceImage, ReferenceImageView> _referenceImageToElementDic;

    private void Awake()
    {
        // Created in Awake, so it exists before Start subscribes to the service events.
        _referenceImageToElementDic = new Dictionary<ReferenceImage, ReferenceImageView>();
    }

    private void Start()
    {
        _referenceImageService.ReferenceImageAdded += OnAddReferenceImage;
        _referenceImageService.ReferenceImageRemoved += OnRemoveReferenceImage;
    }

    private void OnDestroy()
    {
        _referenceImageService.ReferenceImageAdded -= OnAddReferenceImage;
        _referenceImageService.ReferenceImageRemoved -= OnRemoveReferenceImage;
    }

    private void OnAddReferenceImage(ReferenceImage image)
    {
        if (image.Texture == null)
        {
            // Loads the texture before Initialize reads it for the materials.
            image.LoadTexture();
        }

        ReferenceImageView element = _referenceImageViewFactory.Create();
        // Passing false keeps the prefab's local transform under this root.
        element.transform.SetParent(transform, false);
        element.Initialize(image);
        // Indexer assignment replaces any existing entry for the same image.
        _referenceImageToElementDic[image] = element;
    }

    private void OnRemoveReferenceImage(ReferenceImage image)
    {
        if (!_referenceImageToElementDic.TryGetValue(image, out ReferenceImageView element))
        {
            return;
        }

        // Unity's bool check is false for a view that has already been destroyed.
        if (element)
        {
            Destroy(element.gameObject);
        }

        _referenceImageToElementDic.Remove(image);
    }

    public void LoadReferenceImagesFromOpenFile()
    {
        // Clears first so that reloading does not stack duplicate views.
        ClearAllReferenceImages();
        foreach (ReferenceImage referenceImage in _referenceImageService.GetLoadedFileReferenceImages())
        {
            OnAddReferenceImage(referenceImage);
        }
    }

    public void ClearAllReferenceImages()
    {
        // Destroys every tracked view, then drops the map.
        foreach (ReferenceImageView element in _referenceImageToElementDic.Values)
        {
            if (element)
            {
                Destroy(element.gameObject);
            }
        }
        _referenceImageToElementDic.Clear();
    }

    [Inject]
    public void Init(IReferenceImageService referenceImageService, ReferenceImageView_Factory referenceImageViewFactory)
    {
        _referenceImageService = referenceImageService;
        _referenceImageViewFactory = referenceImageViewFactory;
    }
}
