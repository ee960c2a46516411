using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The building palette's gallery of part thumbnails: a tile (texturePrefab) for each part the insert palette shows, which
/// can be dragged into a viewport.
/// </summary>
public class GalleryPanel : MonoBehaviour
{
    public static GalleryPanel current;

    public GameObject texturePrefab;

    private BrickPalette mShownPalette;
    private string mShownKeyword;
    private int mShownCount;
    private bool mIsWaitingForModels;

    void Awake()
    {
        current = this;
    }

    // The gallery shows the insert palette's parts that match the search keyword.
    void Start()
    {
        if (BuildingPalettePanel_Insert.Current != null) BuildingPalettePanel_Insert.Current.onSearchKeywordChanged += HandleSearchKeywordChanged;
    }

    // The tiles follow the palette's search result: each part its categories hold, once.
    void Update()
    {
        BrickPalette palette = BuildingPalettePanel_Insert.Current != null ? BuildingPalettePanel_Insert.Current.BrickPaletteInstance : null;
        if (palette == null || !palette.IsPaletteReady || texturePrefab == null) return;
        if (mIsWaitingForModels) UpdateDragDropBricks();
        int count = palette.Buckets.Sum(bucket => bucket.CachedBucketItemList.Count);
        if (palette == mShownPalette && palette.LastSearchKeyword == mShownKeyword && count == mShownCount) return;
        mShownPalette = palette;
        mShownKeyword = palette.LastSearchKeyword;
        mShownCount = count;
        List<BucketItem> items = palette.Buckets.SelectMany(bucket => bucket.CachedBucketItemList).Distinct().ToList();
        for (int i = 0; i < Mathf.Max(items.Count, transform.childCount); i++)
        {
            if (i == transform.childCount) Instantiate(texturePrefab, transform).name = i.ToString();
            GameObject tile = transform.GetChild(i).gameObject;
            tile.SetActive(i < items.Count);
            if (i >= items.Count) continue;
            BrickTexture texture = tile.GetComponent<BrickTexture>();
            texture.CurrentPalette = palette;
            texture.BucketItem = items[i];
            tile.GetComponent<DragDropBrick>().BucketItem = null;
        }
        UpdateDragDropBricks();
    }

    // As in the recent widget, a tile can be dragged once its part's model is ready; asking starts loading it.
    void UpdateDragDropBricks()
    {
        mIsWaitingForModels = false;
        foreach (BrickTexture texture in GetComponentsInChildren<BrickTexture>())
        {
            DragDropBrick dragDropBrick = texture.GetComponent<DragDropBrick>();
            if (dragDropBrick.BucketItem != null || texture.BucketItem == null) continue;
            if (ModelLibrary.Instance.IsModelOptimized(texture.BucketItem.ModelFileName)) dragDropBrick.BucketItem = texture.BucketItem;
            else mIsWaitingForModels = true;
        }
    }

    void HandleSearchKeywordChanged()
    {
        BuildingPalettePanel_Insert.Current.BrickPaletteInstance.updateCachedSearchResult(BuildingPalettePanel_Insert.Current.SearchKeyword);
    }

    void OnDestroy()
    {
        if (BuildingPalettePanel_Insert.Current != null) BuildingPalettePanel_Insert.Current.onSearchKeywordChanged -= HandleSearchKeywordChanged;
        if (current == this) current = null;
    }

    /// <summary>
    /// Every thumbnail renders again, e.g. after the parts' preview angles were reloaded.
    /// </summary>
    public void ReDraw()
    {
        foreach (BrickTexture texture in GetComponentsInChildren<BrickTexture>(true))
            texture.IsNeedReDraw = true;
    }
}
