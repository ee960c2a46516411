/*
 * Builds the category list shown in a building-palette side panel from the current brick palette's
 * buckets, using one of three layouts chosen by the preferences' palette mode: shape, type or
 * colour. Event handlers never rebuild directly; they only set dirty flags, and Update then
 * performs the rebuild and, once the panel is at least 10 units wide, re-applies the child
 * anchors. Clicking an entry asks the gallery panel to scroll to that bucket. The class also keeps
 * the drag-and-drop highlight sprites and works out an auto-scroll direction from a pointer height
 * near the clip edges. Start must run before any of this works, because it wires the events,
 * schedules the first rebuild and collects the highlight sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Each entry is a child of flowlayout whose UIWidget is anchored left and right to uiPanel, so
/// entries stretch to the panel's width. Favourites come first, then a separator, then the mode's
/// categories.
/// </summary>
public class BuildingPalette_Category : MonoBehaviour, IBucketLibraryInstance
{
    public const int ItemHeight = 28;

    /// <summary>
    /// Set in OnEnable, so it refers to the most recently enabled instance.
    /// </summary>
    public static BuildingPalette_Category current;

    private IBuildingPalettePanel _buildingPalettePanel;
    private LoadedModelPartManager _loadedModelPartManager;
    /// <summary>
    /// Decides whether the next rebuild also resets the bottom panel's scroll bar. Which request
    /// handler scheduled the rebuild sets its value.
    /// </summary>
    private bool _resetScrollBarPosition;

    public MonoBehaviour BuildingPalettePanel_Mono;
    public UIFlow flowlayout;
    public MonoBehaviour GalleryPanel_Mono;
    /// <summary>
    /// Dirty flag read in Update, where one rebuild serves any number of requests made in the same
    /// frame.
    /// </summary>
    private bool isNeedUpdateCategories;
    /// <summary>
    /// Written by CheckAutoScrollMove: 1 near the top clip edge, -1 near the bottom edge, 0
    /// elsewhere or after a forced stop.
    /// </summary>
    private int m_autoScrollDirection;
    private float m_scrollPosition;
    private int m_scrollViewHeight;

    public UIScrollView scrollView;

    public UIWidget scrollViewWidget;

    public UIPanel uiPanel;

    /// <summary>
    /// Resolves the panel interface from BuildingPalettePanel_Mono on first use and caches it.
    /// While the field is unassigned it stays null, and the lookup is retried on each access.
    /// </summary>
    private IBuildingPalettePanel BuildingPalettePanelInstance
    {
        get
        {
            if (_buildingPalettePanel == null && BuildingPalettePanel_Mono != null)
                _buildingPalettePanel = BuildingPalettePanel_Mono.GetComponent<IBuildingPalettePanel>();
            return _buildingPalettePanel;
        }
    }

    public BrickPalette BrickPaletteInstance
    {
        get
        {
            return BuildingPalettePanelInstance.BrickPaletteInstance;
        }
        set { }
    }

    private event FloatInpuDelegate onAutoScrollMove;

    /// <summary>
    /// Clears the list and rebuilds it for the current palette mode. The old children are destroyed
    /// immediately rather than at the end of the frame, so the following Reposition does not lay
    /// them out again.
    /// </summary>
    private void updateCategories()
    {
        foreach (var child in flowlayout.GetChildList())
            DestroyImmediate(child.gameObject);

        // If the mode matches none of the three branches, the list stays empty and only the layout
        // and scroll bar are refreshed.
        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
        {
            updateCateogories_XPCategory();
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Type)
        {
            updateCateogories_BLCategory();
        }
        else if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Color)
        {
            updateCateogories_colorMode();
        }

        OnUpdateChildSize();

        // The scroll bar returns to its start only when the rebuild came through
        // HandleNeedUpdateCategories. Brick-count refreshes keep the user's position.
        if (BottomPanel_Category.Current && _resetScrollBarPosition)
            BottomPanel_Category.Current.resetScrollBarPos();
    }

    /// <summary>
    /// Type-mode builder. Favourites with items come first, then a separator if any favourite was
    /// added, then main categories with their sub-categories nested inside. The custom-parts
    /// palette gets its root bucket appended at the end.
    /// </summary>
    private void updateCateogories_BLCategory()
    {
        BuildingPalette_CategoryItem item;
        string searchingText = null;

        var favoriteCategoryWidth
            = Mathf.Max((int)GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);

        var favCategoryCount = 0;
        foreach (var favoriteCategoryOriginal in BrickPaletteInstance.FavoriteCategories_BL)
        {
            // Favourites whose cached item list is empty are hidden. This makes favCategoryCount
            // the number of visible favourites.
            if (favoriteCategoryOriginal.CachedBucketItemList.Count == 0)
                continue;

            favCategoryCount++;
            item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
            item.onClick = HandleOnClickCategoryItem;
            var newobj = item.gameObject;
            newobj.name = favoriteCategoryOriginal.BucketName;
            newobj.transform.SetParent(flowlayout.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.transform.localPosition = Vector3.zero;

            var widget = newobj.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;
            // Favourite entries lose their drag-drop component, so only regular category entries
            // keep it. Destroy takes effect at the end of the frame.
            Destroy(newobj.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());


            item.Text = searchingText;
            item.Bucket = favoriteCategoryOriginal;
        }

        // The separator appears only when at least one favourite was shown. Its right edge is
        // inset by 4 and it is drawn at depth 7.
        if (favCategoryCount != 0)
        {
            var separatorObject =
                Instantiate(Resources.Load("UI Elements/PopUpList/Separator_Primary") as GameObject);
            separatorObject.transform.SetParent(flowlayout.transform);
            separatorObject.transform.localScale = Vector3.one;
            separatorObject.transform.localPosition = Vector3.zero;

            var widget = separatorObject.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;
            widget.rightAnchor.absolute = -4;
            separatorObject.GetComponent<UIWidget>().depth = 7;
        }

        // Keyed by bucket Index. Holds the first SubIndex 0 entry seen for each Index, which later
        // receives every bucket sharing that Index with SubIndex above 0.
        var mainCategoryDictionary = new Dictionary<int, BuildingPalette_CategoryItem>();

        foreach (var bucket in BrickPaletteInstance.CategoriesForBLMode)
            try
            {
                // Meta categories stay even when their own cached list is empty, because their
                // content is in the sub-categories. Other empty buckets are skipped.
                if (!bucket.IsMetaCategory && bucket.CachedBucketItemList.Count == 0)
                    continue;

                item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
                item.onClick = HandleOnClickCategoryItem;
                item.Text = bucket.BucketName;
                item.Bucket = bucket;

                // SubIndex 0 or below puts the entry directly in the top-level list. Only SubIndex
                // 0 registers it as a main category that can take sub-categories and report size
                // changes.
                if (bucket.SubIndex <= 0)
                {
                    var newobj = item.gameObject;
                    newobj.name = bucket.BucketName;
                    newobj.transform.SetParent(flowlayout.transform);
                    newobj.transform.localScale = Vector3.one;
                    newobj.transform.localPosition = Vector3.zero;

                    var widget = newobj.GetComponent<UIWidget>();
                    widget.leftAnchor.target = uiPanel.transform;
                    widget.leftAnchor.relative = 0.0f;
                    widget.rightAnchor.target = uiPanel.transform;
                    widget.rightAnchor.relative = 1.0f;

                    if (bucket.SubIndex == 0)
                        if (!mainCategoryDictionary.ContainsKey(bucket.Index))
                        {
                            mainCategoryDictionary.Add(bucket.Index, item);
                            item.onUpdateSize = OnUpdateChildSize;
                        }
                }
                else
                {
                    // Needs the main category with the same Index to appear earlier in
                    // CategoriesForBLMode. If none was registered, the dictionary lookup throws,
                    // the catch below logs it, and the loop moves on to the next bucket.
                    mainCategoryDictionary[bucket.Index].addSubCategory(item);
                    var newobj = item.gameObject.GetComponent<UIWidget>();
                    newobj.leftAnchor.target = uiPanel.transform;
                    newobj.leftAnchor.relative = 0.0f;
                    newobj.rightAnchor.target = uiPanel.transform;
                    newobj.rightAnchor.relative = 1.0f;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        // Main categories that gained no sub-categories are removed immediately, so they take no
        // space in the next Reposition. Meta categories start collapsed unless their bucket is
        // marked as expanding.
        foreach (var mainCategory in mainCategoryDictionary.Values)
            if (mainCategory.SubCategoryCount == 0)
            {
                DestroyImmediate(mainCategory.gameObject);
            }
            else
            {
                if (mainCategory.Bucket.IsMetaCategory)
                {
                    var comp = mainCategory.GetComponent<CollapsableWidget>();
                    comp.isCollapsed = !mainCategory.Bucket.IsExpanding;
                }

                mainCategory.updateLayout(false);
            }

        // Applies only when the palette shown is the shared custom-parts palette itself, and only
        // when its root bucket has cached items.
        if (ReferenceEquals(BrickPaletteInstance, PaletteDataBase.Instance.CustomParts))
        {
            var bucket = BrickPaletteInstance.RootBucket;
            if (bucket.CachedBucketItemList.Count > 0)
            {
                item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
                item.onClick = HandleOnClickCategoryItem;
                item.Text = bucket.BucketName;
                item.Bucket = bucket;
                var newobj = item.gameObject;
                newobj.name = bucket.BucketName;
                newobj.transform.SetParent(flowlayout.transform);
                newobj.transform.localScale = Vector3.one;
                newobj.transform.localPosition = Vector3.zero;

                var widget = newobj.GetComponent<UIWidget>();
                widget.leftAnchor.target = uiPanel.transform;
                widget.leftAnchor.relative = 0.0f;
                widget.rightAnchor.target = uiPanel.transform;
                widget.rightAnchor.relative = 1.0f;
            }
        }
    }

    /// <summary>
    /// A null bucket does nothing. A meta category scrolls the gallery to the first sub-category
    /// with the same Index, because that is where its content begins. The gallery interface is
    /// looked up on each click.
    /// </summary>
    private void HandleOnClickCategoryItem(Bucket bucket)
    {
        if (bucket != null)
        {
            var galleryPanel = GalleryPanel_Mono.GetComponent<IGalleryPanel>();
            if (galleryPanel != null)
            {
                if (bucket.IsMetaCategory)
                    galleryPanel.ScrollToCategory(
                        BrickPaletteInstance.getFirstSubCategory(bucket.Index));
                else
                    galleryPanel.ScrollToCategory(bucket);
            }
        }
    }

    /// <summary>
    /// Shape-mode builder. It follows the same favourites, separator and main/sub-category steps as
    /// the type-mode builder, using the XP lists. It ends by appending the palette's custom-parts
    /// bucket when the palette reports having one.
    /// </summary>
    private void updateCateogories_XPCategory()
    {
        BuildingPalette_CategoryItem item;
        string searchingText = null;

        var favoriteCategoryWidth
            = Mathf.Max((int)GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);

        var favCategoryCount = 0;
        foreach (var favoriteCategoryOriginal in BrickPaletteInstance.FavoriteCategories_XP)
        {
            if (favoriteCategoryOriginal.CachedBucketItemList.Count == 0)
                continue;

            favCategoryCount++;
            item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
            item.onClick = HandleOnClickCategoryItem;
            var newobj = item.gameObject;
            newobj.name = favoriteCategoryOriginal.BucketName;
            newobj.transform.SetParent(flowlayout.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.transform.localPosition = Vector3.zero;

            var widget = newobj.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;
            Destroy(newobj.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>());


            item.Text = searchingText;
            item.Bucket = favoriteCategoryOriginal;
        }

        if (favCategoryCount != 0)
        {
            var separatorObject =
                Instantiate(Resources.Load("UI Elements/PopUpList/Separator_Primary") as GameObject);
            separatorObject.transform.SetParent(flowlayout.transform);
            separatorObject.transform.localScale = Vector3.one;
            separatorObject.transform.localPosition = Vector3.zero;

            var widget = separatorObject.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;
            widget.rightAnchor.absolute = -4;
            widget.depth = 7;
        }

        var mainCategoryDictionary = new Dictionary<int, BuildingPalette_CategoryItem>();

        // As in type mode, a SubIndex above 0 relies on an earlier SubIndex 0 bucket with the same
        // Index. A missing one is logged and that bucket is skipped.
        foreach (var bucket in BrickPaletteInstance.CategoriesForXPMode)
            try
            {
                if (!bucket.IsMetaCategory && bucket.CachedBucketItemList.Count == 0)
                    continue;

                item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
                item.onClick = HandleOnClickCategoryItem;
                item.Text = bucket.BucketName;
                item.Bucket = bucket;

                if (bucket.SubIndex <= 0)
                {
                    var newobj = item.gameObject;
                    newobj.name = bucket.BucketName;
                    newobj.transform.SetParent(flowlayout.transform);
                    newobj.transform.localScale = Vector3.one;
                    newobj.transform.localPosition = Vector3.zero;

                    var widget = newobj.GetComponent<UIWidget>();
                    widget.leftAnchor.target = uiPanel.transform;
                    widget.leftAnchor.relative = 0.0f;
                    widget.rightAnchor.target = uiPanel.transform;
                    widget.rightAnchor.relative = 1.0f;

                    if (bucket.SubIndex == 0)
                        if (!mainCategoryDictionary.ContainsKey(bucket.Index))
                        {
                            mainCategoryDictionary.Add(bucket.Index, item);
                            item.onUpdateSize = OnUpdateChildSize;
                        }
                }
                else
                {
                    mainCategoryDictionary[bucket.Index].addSubCategory(item);
                    var newobj = item.gameObject.GetComponent<UIWidget>();
                    newobj.leftAnchor.target = uiPanel.transform;
                    newobj.leftAnchor.relative = 0.0f;
                    newobj.rightAnchor.target = uiPanel.transform;
                    newobj.rightAnchor.relative = 1.0f;
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

        foreach (var mainCategory in mainCategoryDictionary.Values)
            if (mainCategory.SubCategoryCount == 0)
            {
                DestroyImmediate(mainCategory.gameObject);
            }
            else
            {
                if (mainCategory.Bucket.IsMetaCategory)
                {
                    var comp = mainCategory.GetComponent<CollapsableWidget>();
                    comp.isCollapsed = !mainCategory.Bucket.IsExpanding;
                }

                mainCategory.updateLayout(false);
            }

        // Unlike type mode, this checks the palette's own flag, so any palette with custom parts
        // gets the extra entry, provided its bucket has cached items.
        if (BrickPaletteInstance.HasCustomParts)
        {
            var bucket = BrickPaletteInstance.CustomPartsBucket;
            if (bucket.CachedBucketItemList.Count > 0)
            {
                item = BuildingPalette_CategoryItem.Instantiate(BrickPaletteInstance);
                item.onClick = HandleOnClickCategoryItem;
                item.Text = bucket.BucketName;
                item.Bucket = bucket;
                var newobj = item.gameObject;
                newobj.name = bucket.BucketName;
                newobj.transform.SetParent(flowlayout.transform);
                newobj.transform.localScale = Vector3.one;
                newobj.transform.localPosition = Vector3.zero;

                var widget = newobj.GetComponent<UIWidget>();
                widget.leftAnchor.target = uiPanel.transform;
                widget.leftAnchor.relative = 0.0f;
                widget.rightAnchor.target = uiPanel.transform;
                widget.rightAnchor.relative = 1.0f;
            }
        }
    }

    /// <summary>
    /// Colour-mode builder: a flat list of colour entries with no sub-categories. Each entry shows
    /// the colour found for the bucket's LDraw code.
    /// </summary>
    private void updateCateogories_colorMode()
    {
        var favoriteCategoryWidth
            = Mathf.Max((int)GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);

        var favCategoryCount = 0;
        foreach (var favoriteCategoryOriginal in BrickPaletteInstance.FavoriteCategories_Color)
        {
            // Favourites are filtered on DefaultBucketItemList here, whereas the regular colour
            // categories below are filtered on CachedBucketItemList.
            if (favoriteCategoryOriginal.DefaultBucketItemList.Count == 0)
                continue;

            favCategoryCount++;

            // A bucket without a StudioColor falls back to LDraw code 0 when its colour is looked
            // up.
            var color = 0;
            if (favoriteCategoryOriginal.StudioColor != null)
                color = favoriteCategoryOriginal.StudioColor.LDrawColorCode;

            var item = BuildingPalette_CategoryItem_ByColor.Instantiate(BrickPaletteInstance);
            item.onClick = HandleOnClickCategoryItem;
            var newobj = item.gameObject;
            newobj.name = favoriteCategoryOriginal.BucketName;
            newobj.transform.SetParent(flowlayout.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.transform.localPosition = Vector3.zero;

            var widget = newobj.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;

            item.Text = favoriteCategoryOriginal.BucketName;
            item.Bucket = favoriteCategoryOriginal;
            item.Color = ColorLibrary.Instance.GetColorForLDrawCode(color);
        }

        if (favCategoryCount != 0)
        {
            var separatorObject =
                Instantiate(Resources.Load("UI Elements/PopUpList/Separator_Primary") as GameObject);
            separatorObject.transform.SetParent(flowlayout.transform);
            separatorObject.transform.localScale = Vector3.one;
            separatorObject.transform.localPosition = Vector3.zero;

            var widget = separatorObject.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;
            widget.rightAnchor.absolute = -4;
            separatorObject.GetComponent<UIWidget>().depth = 7;
        }

        foreach (var bucket in BrickPaletteInstance.CategoriesForColorMode)
        {
            if (bucket.CachedBucketItemList.Count == 0)
                continue;

            var color = 0;
            if (bucket.StudioColor != null)
                color = bucket.StudioColor.LDrawColorCode;

            var item = BuildingPalette_CategoryItem_ByColor.Instantiate(BrickPaletteInstance);
            item.onClick = HandleOnClickCategoryItem;
            var newobj = item.gameObject;
            newobj.name = bucket.BucketName;
            newobj.transform.SetParent(flowlayout.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.transform.localPosition = Vector3.zero;

            var widget = newobj.GetComponent<UIWidget>();
            widget.leftAnchor.target = uiPanel.transform;
            widget.leftAnchor.relative = 0.0f;
            widget.rightAnchor.target = uiPanel.transform;
            widget.rightAnchor.relative = 1.0f;

            item.Text = bucket.BucketName;
            item.Bucket = bucket;
            item.Color = ColorLibrary.Instance.GetColorForLDrawCode(color);
        }
    }

    /// <summary>
    /// Re-applies anchors after the panel's size changes. In type and shape modes it also covers
    /// the entries in each category's own flow layout.
    /// </summary>
    private void UpdateChildWidth()
    {
        var targetSize = Mathf.Max((int)GetComponent<UIPanel>().width, Preferences.Instance.LayoutInfo.LeftWidth);

        var categorys = flowlayout.GetChildList();

        for (int i = 0; i < categorys.Count; i++)
        {
            var child = categorys[i];
            var widget = child.GetComponent<UIWidget>();
            if (widget == null)
                continue;

            // BroadcastMessage calls UpdateAnchors on every component of the child and its
            // descendants. DontRequireReceiver keeps objects without that method from raising
            // errors.
            widget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
        }

        if (Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Type
            || Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape)
            for (int i = 0; i < categorys.Count; i++)
            {
                var child = categorys[i];
                var category = child.GetComponent<BuildingPalette_CategoryItem>();
                if (category == null)
                    continue;

                var subChildren = category.flowLayout.GetChildList();

                for (int j = 0; j < subChildren.Count; j++)
                {
                    var child2 = subChildren[j];
                    var widget = child2.GetComponent<UIWidget>();
                    if (widget == null)
                        continue;

                    widget.BroadcastMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);
                }
            }
    }

    /// <summary>
    /// If the first Reposition reports zero height, a second pass is run. The bottom panel's scroll
    /// bar is then updated to match the new content size.
    /// </summary>
    private void OnUpdateChildSize()
    {
        flowlayout.Reposition();
        if (flowlayout.height == 0)
            flowlayout.Reposition();

        if (BottomPanel_Category.Current != null)
            BottomPanel_Category.Current.updateScrollBar();
    }

    /// <summary>
    /// Sets the auto-scroll direction from a pointer height in the panel's clip space. The top edge
    /// is clipOffset.y + 16 and the bottom edge lies one panel height below it. For example, with
    /// clipOffset.y 300 and height 400, the edges are 316 and -84. An input y of 290 becomes 276
    /// after the 14 offset, which is 40 below the top edge, so the direction becomes 1. An input of
    /// 200 gives 186, more than 42 from both edges, so the direction becomes 0.
    /// </summary>
    public void CheckAutoScrollMove(float y, bool forceStop = false)
    {
        if (forceStop)
        {
            m_autoScrollDirection = 0;
            return;
        }

        y -= 14f;
        var clipTop = uiPanel.clipOffset.y + 16f;
        var clipBottom = clipTop - uiPanel.height;

        const float edgeHeight = 42;
        if (Mathf.Abs(clipTop - y) < edgeHeight)
        {
            m_autoScrollDirection = 1;
        }
        else if (Mathf.Abs(clipBottom - y) < edgeHeight)
        {
            m_autoScrollDirection = -1;
        }
        else
        {
            m_autoScrollDirection = 0;
        }
    }


    /// <summary>
    /// Records the scroll view's current local y each time a listener is added, and again in the
    /// matching remove method.
    /// </summary>
    public void AddOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        m_scrollPosition = scrollView.gameObject.transform.localPosition.y;
        onAutoScrollMove += func;
    }

    public void RemoveOnAutoScrollMoveEvent(FloatInpuDelegate func)
    {
        m_scrollPosition = scrollView.gameObject.transform.localPosition.y;
        onAutoScrollMove -= func;
    }

    /// <summary>
    /// Shows the sprite for the given type at y + 3. The list is indexed by the enum's value, so
    /// None (-1) must be rejected first. The previous highlight is hidden before the new one is
    /// shown, so at most one is visible at a time.
    /// </summary>
    public void highlightItem(DragDropHighlightType type, float y)
    {
        if (type == DragDropHighlightType.None)
            return;

        var sprite = dragDropHighlightItemList[(int)type];
        if (sprite == null)
            return;

        unhighlightItem();

        dragDropHighlightType = type;
        var localpos = sprite.transform.localPosition;
        localpos.y = y + 3;
        sprite.transform.localPosition = localpos;
        sprite.transform.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the sprite of the highlight currently tracked and resets the tracked type to None. It
    /// returns at once when nothing is highlighted.
    /// </summary>
    public void unhighlightItem()
    {
        if (dragDropHighlightType == DragDropHighlightType.None)
            return;

        dragDropHighlightItemList[(int)dragDropHighlightType].transform.gameObject.SetActive(
            false);
        dragDropHighlightType = DragDropHighlightType.None;
    }

    /// <summary>
    /// Changes to loaded model parts matter only when the palette counts bricks. They rebuild the
    /// list without moving the scroll bar.
    /// </summary>
    private void HandleLoadedModelPartChanged()
    {
        if (BuildingPalettePanelInstance.BrickPaletteInstance.IsUsingBrickCounting)
            HandleNeedUpdateCategoriesWithoutResettingScrollView();
    }

    private void HandleNeedUpdateCategories()
    {
        _resetScrollBarPosition = true;
        isNeedUpdateCategories = true;
    }

    private void HandleNeedUpdateCategoriesWithoutResettingScrollView()
    {
        _resetScrollBarPosition = false;
        isNeedUpdateCategories = true;
    }

    /// <summary>
    /// The colour code is not used. Only the preference for hiding unavailable colours decides
    /// whether the list is rebuilt, with the scroll position reset.
    /// </summary>
    private void HandleChangedBuildingPaletteColor(int colorCode)
    {
        if (Preferences.Instance.BelleMexConfig.IsHideUnavailableColorInBuildingPalette)
            HandleNeedUpdateCategories();
    }

    private void HandleNeedUpdateChildWidth()
    {
        isNeedUpdateChildWidth = true;
    }

    /// <summary>
    /// Called before the panel switches palettes, while BrickPaletteInstance still returns the old
    /// palette, so the handlers come off the palette they were added to.
    /// </summary>
    private void UnSubscribeCurrentPaletteEvents()
    {
        if (BrickPaletteInstance != null)
        {
            BrickPaletteInstance.onCachedSearchResultUpdated -= HandleNeedUpdateCategories;
            BrickPaletteInstance.onCategoryChanged -= HandleNeedUpdateCategories;
        }
    }

    private void SubscribeCurrentPaletteEvents()
    {
        BrickPaletteInstance.onCachedSearchResultUpdated += HandleNeedUpdateCategories;
        BrickPaletteInstance.onCategoryChanged += HandleNeedUpdateCategories;
    }

    /// <summary>
    /// Runs after the switch, when BrickPaletteInstance returns the new palette. It subscribes to
    /// that palette and schedules a rebuild with the scroll position reset.
    /// </summary>
    private void HandleCurrentBrickPaletteChanged()
    {
        SubscribeCurrentPaletteEvents();
        HandleNeedUpdateCategories();
    }

    /// <summary>
    /// Needs _loadedModelPartManager to be set, so Start assigns it before calling this method.
    /// </summary>
    private void initEventHandler()
    {
        SubscribeCurrentPaletteEvents();
        Preferences.Instance.BelleMexConfig.onChangedCategoryMode += HandleNeedUpdateCategories;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption +=
            HandleNeedUpdateCategories;
        BuildingPalettePanelInstance.onPreCurrentBrickPaletteChanged += UnSubscribeCurrentPaletteEvents;
        BuildingPalettePanelInstance.onCurrentBrickPaletteChanged += HandleCurrentBrickPaletteChanged;
        _loadedModelPartManager.OnChanged += HandleLoadedModelPartChanged;

        BelleMex.Instance.onChangedBuildingPaletteColor += HandleChangedBuildingPaletteColor;
    }

    /// <summary>
    /// The pre-change handler is removed first, and the current palette's events are then detached
    /// directly. BelleMex and the part manager may already be gone during teardown, hence the null
    /// checks.
    /// </summary>
    private void OnDestroy()
    {
        BuildingPalettePanelInstance.onPreCurrentBrickPaletteChanged -= UnSubscribeCurrentPaletteEvents;
        UnSubscribeCurrentPaletteEvents();
        Preferences.Instance.BelleMexConfig.onChangedCategoryMode -= HandleNeedUpdateCategories;
        Preferences.Instance.BelleMexConfig.onChangedBuildingPaletteFilterOption -=
            HandleNeedUpdateCategories;
        BuildingPalettePanelInstance.onCurrentBrickPaletteChanged -= HandleCurrentBrickPaletteChanged;
        if (_loadedModelPartManager != null)
            _loadedModelPartManager.OnChanged -= HandleLoadedModelPartChanged;

        if (BelleMex.Instance != null)
            BelleMex.Instance.onChangedBuildingPaletteColor -=
                HandleChangedBuildingPaletteColor;
    }

    /// <summary>
    /// Each enable schedules an anchor refresh, because the panel width may have changed while the
    /// object was disabled.
    /// </summary>
    private void OnEnable()
    {
        current = this;
        isNeedUpdateChildWidth = true;
    }

    /// <summary>
    /// Subscribes to the panel's parent-anchor updates and fills the highlight list so that
    /// positions 0, 1 and 2 hold the Box, LineMainCategory and LineSubCategory sprites, found as
    /// children of the scroll view. Each sprite starts hidden.
    /// </summary>
    private void GetComponent()
    {
        GetComponent<UIPanel>().onUpdateParentAnchors += HandleNeedUpdateChildWidth;

        dragDropHighlightItemList.Clear();
        for (int i = 0, iend = 3; i < iend; i++)
        {
            UISprite sprite = null;
            switch ((DragDropHighlightType)i)
            {
                case DragDropHighlightType.Box:
                    sprite = scrollView.transform.Find("HighlightBox").GetComponent<UISprite>();
                    break;
                case DragDropHighlightType.LineMainCategory:
                    sprite = scrollView.transform.Find("HighlightLineCategory").GetComponent<UISprite>();
                    break;
                case DragDropHighlightType.LineSubCategory:
                    sprite = scrollView.transform.Find("HighlightLineSubCategory").GetComponent<UISprite>();
                    break;
            }

            if (sprite != null)
            {
                sprite.transform.gameObject.SetActive(false);
                dragDropHighlightItemList.Insert(i, sprite);
            }
        }
    }

    /// <summary>
    /// Runs at most one rebuild and one anchor refresh per frame. When a rebuild happens while the
    /// panel is wider than 10, the separate refresh is dropped, because the new entries were just
    /// anchored. At a width of exactly 10, the flag survives the rebuild and the refresh below runs
    /// in the same frame.
    /// </summary>
    private void Update()
    {
        if (isNeedUpdateCategories)
        {
            updateCategories();
            isNeedUpdateCategories = false;
            if ((int)GetComponent<UIPanel>().width > 10)
                isNeedUpdateChildWidth = false;
        }

        if (isNeedUpdateChildWidth)
        {
            // A panel narrower than 10 is treated as not laid out yet. The flag stays set, so the
            // refresh is retried on later frames.
            if ((int)GetComponent<UIPanel>().width < 10)
                return;

            isNeedUpdateChildWidth = false;
            UpdateChildWidth();
        }
    }

    /// <summary>
    /// The part manager is cached before the events are wired. The first rebuild is only scheduled
    /// here and runs in the next Update.
    /// </summary>
    private void Start()
    {
        _loadedModelPartManager = LoadedModelPartManager.Instance;
        initEventHandler();
        HandleNeedUpdateCategories();
        GetComponent();
    }


    /// <summary>
    /// Filled by GetComponent() at positions equal to the enum values of the highlight types.
    /// </summary>
    private readonly List<UISprite> dragDropHighlightItemList = new List<UISprite>();
    private DragDropHighlightType dragDropHighlightType = DragDropHighlightType.None;
    private bool isNeedUpdateChildWidth = true;

    /// <summary>
    /// None is -1 so that it can never index the highlight list. The other values, 0 to 2, are list
    /// positions.
    /// </summary>
    public enum DragDropHighlightType
    {
        None = -1,
        Box,
        LineMainCategory,
        LineSubCategory
    }

    public delegate void FloatInpuDelegate(float y);
}
