using UnityEngine;

/// <summary>
/// The building palette's gallery of part thumbnails.
/// </summary>
public class GalleryPanel : MonoBehaviour
{
    public static GalleryPanel current;

    void Awake()
    {
        current = this;
    }

    // The gallery shows the insert palette's parts that match the search keyword.
    void Start()
    {
        if (BuildingPalettePanel_Insert.Current != null) BuildingPalettePanel_Insert.Current.onSearchKeywordChanged += HandleSearchKeywordChanged;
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
