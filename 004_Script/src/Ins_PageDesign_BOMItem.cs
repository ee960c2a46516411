/*
 * Builds and lays out a parts-list panel on an instruction page. The panel's data comes from the
 * bound ItemMeta, and BOMManager supplies the part list. For each part, UpdateAll renders a
 * texture and sizes a cell to fit both the image and its count or label text. It then places the
 * cells in rows or in columns inside the padded widget, and creates or reuses child part items
 * through the injected factory. Events from the meta and from input only set dirty flags, and
 * Update turns those flags into UpdateAll, UpdateStyle, UpdateSelectionState or a depth refresh.
 * Drag, resize and context-menu input is forwarded to page-view selection, DepthController and
 * BelleMexWrapper.
 */
using System.Collections.Generic;
using Script.InstructionMaker;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem : MonoBehaviour, IDepthSetter
{
    [SerializeField, Tooltip("UI Prefab for BOM Item Part Item to be displayed on page view")]
    private GameObject bomItemPartItemPrefab;
    
    [SerializeField]
    private Transform m_Container;

    [SerializeField]
    private UIEventListener m_EventListener;

    [SerializeField]
    private GameObject m_GameObject_Controller;

    [SerializeField]
    private GameObject m_GameObject_ResizeBars;

    /// <summary>
    /// Threshold for IsLargePart: 16 studs at 20 LDU per stud gives 320 LDU along any one axis.
    /// </summary>
    private const int k_LargeBrickSizeStud = 16;
    private const float k_LargeBrickSizeLDU = 20f * k_LargeBrickSizeStud;

    private bool m_isForRendering = false;
    public bool IsForRendering
    {
        set => m_isForRendering = value; 
        get => m_isForRendering; 
    }

    /// <summary>
    /// Static, so it is shared by every BOM item; UpdateAll multiplies it by data.ItemScale to get
    /// the per-part render scale.
    /// </summary>
    public static float BOMItemScaleBase = 2.5f; // Standard scaling for BOM image (Can be exceeded if item is too large, whole image shown)

    public Ins_PageDesign_PageItem ParentPageItem { get; set; }

    /// <summary>
    /// Multiplier applied to every pixel size in the layout; the stored ContentRect is kept in
    /// unscaled units and multiplied back when the widget is sized.
    /// </summary>
    private int m_componentScale = 1;
    public int ComponentScale { get => m_componentScale; set => m_componentScale = value; }

    /// <summary>
    /// Dirty flags read in Update; event handlers only set them, so several changes within one
    /// frame lead to a single rebuild.
    /// </summary>
    private bool IsNeedUpdateAll { get; set; } = false;
    public bool IsNeedUpdateDepth { get; set; } = false;
    private bool IsNeedUpdateStyle { get; set; } = false;
    private bool IsNeedUpdateSelection { get; set; } = false;

    private bool IsHover { get; set; } = false;

    private Ins_PageDesign_BOMItemMeta m_ItemMeta;
    /// <summary>
    /// Handlers are moved from the old meta to the new one, so only the current meta can mark this
    /// item dirty; assigning the same reference returns early and avoids subscribing twice.
    /// </summary>
    public Ins_PageDesign_BOMItemMeta ItemMeta
    {
        get => m_ItemMeta;
        set {
            if (m_ItemMeta == value)
                return;
            if (m_ItemMeta != null)
                RemoveEventHandler();
            m_ItemMeta = value;
            if (m_ItemMeta != null)
                AddEventHandler();

            IsNeedUpdateAll = true;
        }
    }
    /// <summary>
    /// Write-only; it forwards straight to the data, so ItemMeta must already be set.
    /// </summary>
    public int Depth { set { ItemMeta.ItemData.Depth = value; } }

    [SerializeField]
    private UIWidget m_MainWidget;

    private void AddEventHandler() {
        m_ItemMeta.onChanged += HandleDataChanged;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onPartsListChanged += HandlePartsListChanged;
        m_ItemMeta.onStyleChanged += HandleStyleChanged;
    }
    private void RemoveEventHandler() {
        m_ItemMeta.onChanged -= HandleDataChanged;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onPartsListChanged -= HandlePartsListChanged;
        m_ItemMeta.onStyleChanged -= HandleStyleChanged;
    }

    private void HandleDataChanged() {
        IsNeedUpdateAll = true;
    }

    private void HandleDepthChanged() {
        IsNeedUpdateDepth = true;
    }

    private void HandlePartsListChanged() {
        IsNeedUpdateAll = true;
    }

    private void HandleStyleChanged() {
        IsNeedUpdateStyle = true;
    }

    private BOMManager _bomManager;
    private Ins_FontManager _insFontManager;
    private Ins_PageDesign_BOMItem_PartItem_Factory _bomItemPartItemPrefabFactory;

    /// <summary>
    /// A part counts as large if any one bounds axis reaches 320, so a long flat part also
    /// qualifies.
    /// </summary>
    public static bool IsLargePart(LDrawPart part)
    {
        var size = part.Model.Bounds.size;
        return size.x >= k_LargeBrickSizeLDU || size.y >= k_LargeBrickSizeLDU || size.z >= k_LargeBrickSizeLDU;
    }

    /// <summary>
    /// Rebuilds the whole panel: it places any newly synced follow-on BOM entries, sizes the
    /// widget, measures and places every part cell, rebuilds the children, then runs UpdateStyle
    /// and refreshes depth. It reads _bomManager and _insFontManager, so Init must have run first.
    /// </summary>
    public void UpdateAll()
    {
        IsNeedUpdateAll = false;

        var data = ItemMeta.ItemData;

        // In case data is from server data, there is added not added on local. Add those data in local.
        if(data.IsHasNewlyAddedFollowingBOMData)
        {
            // Cleared before the loop, and each placed entry is cleared as well, so no entry is
            // placed a second time on a later rebuild.
            data.IsHasNewlyAddedFollowingBOMData = false;

            // Entries after this item's Index go one per page after the parent page. The next page
            // is reused if it is empty or a BOM page; otherwise a new empty page is inserted.
            // Example: Index 0 in a list of 3 puts entries 1 and 2 on the two pages that follow.
            var following_bom_list = _bomManager.GetBomDataList(data.ID);
            var prev_page_meta = ParentPageItem.ItemMeta;
            for (int i=data.Index+1; i<following_bom_list.Count; ++i)
            {
                // The index is looked up again on every pass because AddEmptyPageAfter changes the
                // page list.
                int cur_page_index = Ins_PageDesign_PageCardList.Current.GetPageIndex(prev_page_meta);
                if (Ins_PageDesign_PageCardList.Current.PageItemMetaList.Count > cur_page_index+1 &&
                    Ins_PageDesign_PageCardList.Current.PageItemMetaList[cur_page_index+1].IsEmptyOrBOMPage())
                {
                    prev_page_meta = Ins_PageDesign_PageCardList.Current.PageItemMetaList[cur_page_index+1];
                }
                else
                {
                    prev_page_meta = Ins_PageDesign_PageCardList.Current.AddEmptyPageAfter(prev_page_meta, false, true);
                }

                prev_page_meta.SlotMetaList[0].AddContent(following_bom_list[i], true, false);
                following_bom_list[i].IsHasNewlyAddedFollowingBOMData = false;
            }
        }

        // Without a customized rect, the widget fills the page canvas and the content rect is
        // stored divided by ComponentScale. It is assigned through the property only at scale 1;
        // at other scales it is stored without notification.
        if (!data.IsUsingCustomizedContentRect) {
            m_MainWidget.width = ParentPageItem.PageCanvasWidth;
            m_MainWidget.height = ParentPageItem.PageCanvasHeight;
            
            Rect content_rect = new Rect(0f, 0f, (float)(ParentPageItem.PageCanvasWidth / ComponentScale), (float)(ParentPageItem.PageCanvasHeight / ComponentScale));
            if (data.ContentRect != content_rect) {
                if (ComponentScale == 1) {
                    data.ContentRect = content_rect;
                }
                else {
                    data.SetContentRectWithoutNotify(content_rect);
                }
            }
        }

        // The stored rect is unscaled, so each field is multiplied by ComponentScale before being
        // applied to the widget.
        m_MainWidget.SetRect(data.ContentRect.x * ComponentScale, data.ContentRect.y * ComponentScale, data.ContentRect.width * ComponentScale, data.ContentRect.height * ComponentScale);
        var parts = _bomManager.GetPartsList(data);

        // With no parts, the item removes itself from the parent page's first slot and destroys
        // its GameObject; the return stops the layout from running on the destroyed item.
        if (parts == null || parts.Count == 0)
        {
            ParentPageItem.ItemMeta.SlotMetaList[0].RemoveContent(ItemMeta);
            Destroy(gameObject);
            return;
        }

        // Compute screen and images region coordinates.
        int j = 0;

        // Parallel lists: entry i of each belongs to parts[i], and the child-building loop relies
        // on that order.
        List<Rect> partCountRects = new List<Rect>();
        List<Texture> partTextures = new List<Texture>();
        
        // top-left
        float posX = 0;
        float posY = 0;

        float currPartWidth = 0;
        float currPartHeight = 0;

        // Padding left, right, bottom, top
        var padding = Ins_StyleHelper.LengthUnit.ConvertUnits(data.PaddingInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        var paddingLeft = padding.x;
        var paddingRight = padding.y;
        var paddingBottom = padding.z;
        var paddingTop = padding.w;

        // Horizontal & Vertical Margin
        var margin = Ins_StyleHelper.LengthUnit.ConvertUnits(data.MarginInMili, Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) * ComponentScale;
        var marginX = margin.x;
        var marginY = margin.y;

        // Only the right and bottom padding are subtracted here because positions already start at
        // paddingLeft and -paddingTop. Both limits are measured from the widget origin, with y
        // growing more negative downward.
        float contentWidth = m_MainWidget.width - paddingRight;
        float contentHeight = m_MainWidget.height - paddingBottom;

        // Example: base 2.5 with ItemScale 1.2 gives 3.0; with EnableLargeBrickScale and
        // LargeBrickScale 0.5, large parts render at 1.5.
        var partSizeScale = BOMItemScaleBase * data.ItemScale;
        var largePartSizeScale = data.EnableLargeBrickScale ? partSizeScale * data.LargeBrickScale : partSizeScale;

        float rowWidth = 0;

        int partCountTextMaxLine = 1;

        // Sets how many text lines sit under each cell for the chosen id style; any style not
        // listed keeps 1.
        switch (data.IdStyle)
        {
            case Ins_BOMItemData.IdStyleT.DoNotShow:
                partCountTextMaxLine = 1;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorCode:
            case Ins_BOMItemData.IdStyleT.ElementID:
                partCountTextMaxLine = 2;
                break;
            case Ins_BOMItemData.IdStyleT.ItemNo_ColorName:
                partCountTextMaxLine = 3;
                break;
        }

        // Height of the text band reserved below each cell. Example: a font converting to 16 px,
        // with 2 lines at scale 1, reserves 32 px.
        var partCountTextHeight = Ins_FontManager.ConvertFontSizePointsToPixels(data.FontSize) * ComponentScale * partCountTextMaxLine;

        int maxFitPartNum = 0;

        if (data.IsShownAsRow) { // Show part images as row first

            // Row layout: y starts at -paddingTop because the layout grows downward in negative y.
            float initialPosX = paddingLeft;
            float initialPosY = -paddingTop;
            float maxRowHeight = 0f;
            posX = initialPosX;
            posY = initialPosY;
            rowWidth = posX;

            // First pass: it measures only the first row to find its tallest cell, stopping at the
            // first cell that would pass the right edge. Cell width is the largest of the image
            // width plus 8·scale, FontSize·(2+floor(log10 Quantity))·scale, and the label's text
            // width. Example: Quantity 12 with FontSize 10 gives 10·3 = 30.
            for (int i=0; i<parts.Count; ++i)
            {
                var part = parts[i].Part;
                Vector2 size;
                float partSizeScale_ = IsLargePart(part) ? largePartSizeScale : partSizeScale;
                var texture = TextureSizeManager.CreateTexture(part, partSizeScale_, ComponentScale, out size);

                // If (num of digits of quantity + len of label) > 2, part image width should be larger. (Should not exceed width of all numbers)
                int currPartCountWidth = Mathf.Max(
                    (int)size.x + 8 * ComponentScale,
                    data.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(parts[i].Quantity))) * ComponentScale);
                currPartCountWidth = Mathf.Max(currPartCountWidth, _insFontManager.GetTextWidth(
                    Ins_PageDesign_BOMItem_PartItem.GetLabel(data.IdStyle, part), 
                    data.FontFamilty, 
                    data.FontStyle, 
                    data.FontSize * ComponentScale));
                var size2 = new Vector2(currPartCountWidth, size.y + 8 * ComponentScale);
                // The cell width is added before the check and the margin after it, so a trailing
                // margin never pushes the row over the edge.
                rowWidth += (int)size2.x;
                if (rowWidth > contentWidth)
                    break;
                rowWidth += marginX;

                maxRowHeight = Mathf.Max(maxRowHeight, (int)size2.y);
            }

            // Second pass places every cell, measuring each one the same way as the first pass.
            for (; j<parts.Count; ++j)
            {
                var part = parts[j].Part;
                Vector2 size;
                float partSizeScale_ = IsLargePart(part) ? largePartSizeScale : partSizeScale;
                var texture = TextureSizeManager.CreateTexture(part, partSizeScale_, ComponentScale, out size);

                // If (num of digits of quantity + len of label) > 2, part image width should be larger. (Should not exceed width of all numbers)
                int currPartCountWidth = Mathf.Max(
                    (int)size.x + 8 * ComponentScale,
                    data.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(parts[j].Quantity))) * ComponentScale);
                currPartCountWidth = Mathf.Max(currPartCountWidth, _insFontManager.GetTextWidth(
                    Ins_PageDesign_BOMItem_PartItem.GetLabel(data.IdStyle, part), 
                    data.FontFamilty, 
                    data.FontStyle, 
                    data.FontSize * ComponentScale));
                var size2 = new Vector2(currPartCountWidth, size.y + 8 * ComponentScale);
                var currWidth = (int)size2.x;
                var currHeight = (int)size2.y;
                currPartWidth = size2.x;
                currPartHeight = size2.y;

                // When a cell would pass contentWidth, a new row starts. The new y is the old y
                // minus the previous row's height, marginY and the text band, and the scan below
                // measures the new row's height ahead of placement.
                if (posX + currWidth > contentWidth)
                { // If cannot fit in width, print in next row
                    posX = initialPosX;
                    posY = (int)(posY - maxRowHeight - marginY - partCountTextHeight);
                    maxRowHeight = 0.0f;
                    
                    // Calculate rows in maxRowHeight (to check if cannot fit in vertical)
                    rowWidth = posX;

                    for (int k=j; k<parts.Count; ++k)
                    {
                        var part_k = parts[k].Part;
                        Vector2 size_k;
                        float partSizeScale_k = IsLargePart(part_k) ? largePartSizeScale : partSizeScale;
                        var edture_k = TextureSizeManager.CreateTexture(part_k, partSizeScale_k, ComponentScale, out size_k);

                        currPartCountWidth = Mathf.Max(
                            (int)size_k.x + 8 * ComponentScale, 
                            data.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(parts[k].Quantity))) * ComponentScale);
                        currPartCountWidth = Mathf.Max(currPartCountWidth, _insFontManager.GetTextWidth(
                            Ins_PageDesign_BOMItem_PartItem.GetLabel(data.IdStyle, part_k), 
                            data.FontFamilty, 
                            data.FontStyle, 
                            data.FontSize * ComponentScale));
                        var size2_k = new Vector2(currPartCountWidth, size_k.y + 8 * ComponentScale);
                        rowWidth += (int)size2_k.x;

                        if (rowWidth > contentWidth)
                            break;

                        rowWidth += marginX;
                        maxRowHeight = Mathf.Max(maxRowHeight, size2_k.y);
                    }
                }

                // Every cell in a row gets the same y, posY - maxRowHeight, which is the row's
                // lower edge.
                var pos = new Rect(posX, posY - maxRowHeight, currWidth, currHeight);

                posX += currWidth + marginX;

                partTextures.Add(texture);
                partCountRects.Add(pos);
            }
        }
        else { // Show all part images in single column
            // In column mode this holds the widest cell width in the current column, and it is
            // used as the step to the next column.
            float knownMaxRowHeight = 0.0f;

            posX = paddingLeft;
            posY = 0 - paddingTop;

            for (int i=0; i<parts.Count; ++i)
            {
                var part = parts[i].Part;
                Vector2 size;
                float partSizeScale_ = IsLargePart(part) ? largePartSizeScale : partSizeScale;
                var texture = TextureSizeManager.CreateTexture(part, partSizeScale_, ComponentScale, out size);

                // If (num of digits of quantity + len of label) > 2, part image width should be larger. (Should not exceed width of all numbers)
                int currPartCountWidth = Mathf.Max(
                    (int)size.x + 8 * ComponentScale,
                    data.FontSize * (2 + Mathf.FloorToInt(Mathf.Log10(parts[i].Quantity))) * ComponentScale);
                currPartCountWidth = Mathf.Max(currPartCountWidth, _insFontManager.GetTextWidth(
                    Ins_PageDesign_BOMItem_PartItem.GetLabel(data.IdStyle, part), 
                    data.FontFamilty, 
                    data.FontStyle, 
                    data.FontSize * ComponentScale));
                var size2 = new Vector2(currPartCountWidth, size.y + 8 * ComponentScale);
                currPartWidth = (int)size2.x;
                currPartHeight = (int)size2.y;

                // A new column starts when the cell plus its text band would fall below
                // -contentHeight. Example: paddingTop 10, cells 100 tall, text band 20, marginY 10
                // and contentHeight 500 give y values of -10, -140 and -270. The fourth cell tests
                // -400-120 = -520 < -500, so it moves right.
                if (posY - currPartHeight - partCountTextHeight < - contentHeight)
                {
                    posX = (int)(posX + knownMaxRowHeight + marginX);
                    posY = 0 - paddingTop;
                    knownMaxRowHeight = 0f;
                }

                knownMaxRowHeight = Mathf.Max(knownMaxRowHeight, (int)size2.x);
                var pos = new Rect(posX, posY - currPartHeight, currPartWidth, currPartHeight);
                posY -= currPartHeight + partCountTextHeight + marginY;

                partTextures.Add(texture);
                partCountRects.Add(pos);
            }
        }

        NGUITools.DestroyChildren(m_Container);
        // One child per placed rect; rect i, texture i and parts[i] describe the same part.
        for (int i=0; i<partCountRects.Count; ++i)
        {
            var part_i = parts[i].Part;
            var rect_i = partCountRects[i];

            Transform child = null;
            // A child already at index i is reused; otherwise a new part item is made from the
            // prefab factory.
            if (i < m_Container.childCount)
                child = m_Container.GetChild(i);

            Ins_PageDesign_BOMItem_PartItem bomItemPart;
            if (child == null)
            {
                // Init BOM item's part item
                bomItemPart = _bomItemPartItemPrefabFactory.Create(bomItemPartItemPrefab);
                var bomItemPart_go = bomItemPart.gameObject;
                bomItemPart_go.SetActive(true);

                // If prefab copy is successful, set bom item part item's iten to m_container
                bomItemPart_go.transform.SetParent(m_Container);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the scale is reset to one afterwards.
                bomItemPart_go.transform.localScale = Vector3.one;

                // New part items follow this item's rendering mode.
                bomItemPart.IsForRendering = IsForRendering;
            }
            else
            {
                bomItemPart = child.GetComponent<Ins_PageDesign_BOMItem_PartItem>();
            }

            bomItemPart.TextureWidth = partTextures[i].width;
            bomItemPart.TextureHeight = partTextures[i].height;

            bomItemPart.m_texture.mainTexture = partTextures[i];

            var widget = bomItemPart.GetComponent<UIWidget>();
            widget.SetRect(rect_i.x, rect_i.y, rect_i.width, rect_i.height);

            bomItemPart.SetFontStyle(data.FontFamilty, data.FontStyle, data.FontSize, data.FontColor);
            bomItemPart.SetComponentScale(ComponentScale);
            bomItemPart.UpdateLayout();
            bomItemPart.IdStyle = m_ItemMeta.ItemData.IdStyle;
            bomItemPart.Count = parts[i].Quantity;
            bomItemPart.Part = part_i;
            bomItemPart.BomData = data;
            bomItemPart.IsNeedUpdateAll = true;
            bomItemPart.UpdateAll(false);
            bomItemPart.m_count.maxLineCount = partCountTextMaxLine;

            ++maxFitPartNum;
        }

        // UpdateStyle redraws the background at the new widget size and refreshes the fonts and
        // the selection. The DepthController refresh comes last so that the newly built children
        // are included.
        UpdateStyle();

        GetComponent<DepthController>().Refresh();
    }


    /// <summary>
    /// Turns the widget's local position into a rect whose y is the bottom edge (top y minus
    /// height) and sends it to BelleMexWrapper together with the data.
    /// </summary>
    private void HandleUpdateLayout(bool useUndo=true) {
        
        Rect rectLocal = default(Rect);
        rectLocal.x = m_MainWidget.transform.localPosition.x;
        rectLocal.y = m_MainWidget.transform.localPosition.y - m_MainWidget.height;
        rectLocal.width = m_MainWidget.width;
        rectLocal.height = m_MainWidget.height;

        var data = ItemMeta.ItemData;

        BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_Translate(data, rectLocal, true);
    }

    /// <summary>
    /// initEventHandler reads ItemMeta.ItemData, so the meta must be assigned before Start. Depth
    /// is flagged so that the first Update applies it, and selection is evaluated now rather than
    /// waiting for the next change event.
    /// </summary>
    private void Start() {
        initEventHandler();

        IsNeedUpdateDepth = true;

        HandleSelectingComponentChanged();
    }

    private void initEventHandler() {
        // Dragging selects this BOM item and registers its widget as the page's dragging
        // component. Drag end clears that and commits the new rect through HandleUpdateLayout.
        m_EventListener.onDragStart += (obj) => {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent((Ins_IPageDesign_ContentItemMeta)ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
                Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_MainWidget;
            }
        };
        m_EventListener.onDragEnd += (obj) => {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent((Ins_IPageDesign_ContentItemMeta)ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
                Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
            }

            HandleUpdateLayout();
        };
        m_EventListener.onClick += (obj) => {
            if (Ins_PageDesign_PageView.Current != null) {
                Ins_PageDesign_PageView.Current.SetSelectedComponent((Ins_IPageDesign_ContentItemMeta)ItemMeta, Ins_PageDesign_PageView.SelectingComponentT.None, null);
            }
        };
        m_EventListener.onHover += (obj, isOver) => {
            IsHover = isOver;
            IsNeedUpdateSelection = true;
        };

        // Menu items are matched on OriginalText: "Delete" and "Thumbnail angle" are handled
        // directly, and any other text is passed to DepthController as a depth command.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += (item) => {
            switch (item.OriginalText)
            {
                case "Delete":
                    if (Ins_MenuHandler.Current != null)
                        Ins_MenuHandler.Current.HandleDelete();
                    break;
                case "Thumbnail angle":
                    HandleThumbnailAngleContextMenu();
                    break;
                default:
                    var prevDepth = m_ItemMeta.ItemData.Depth;

                    GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);

                    var curDepth = m_ItemMeta.ItemData.Depth;

                    // Depth bounds are sent in the direction of the move. Example: moving from 3
                    // to 5 sends (2, 6), and moving from 5 to 3 sends (6, 2).
                    if (curDepth > prevDepth)
                        BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(m_ItemMeta.ItemData, prevDepth - 1, curDepth + 1, true);
                    else
                        BelleMexWrapper.Instance.Ins_PageDesign_BOMItem_ChangeDepth(m_ItemMeta.ItemData, prevDepth + 1, curDepth - 1, true);
                    break;
            }  
        };

        GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;

        // Every UIEventListener under the resize bars commits the layout when its drag ends.
        var bars = m_GameObject_ResizeBars.transform.GetComponentsInChildren<UIEventListener>();
        foreach (var eventListener in bars) {
            eventListener.onDragEnd += (obj) => {
                HandleUpdateLayout();
            };
        }

        // The event is static, which is why OnDestroy must remove this handler.
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
    }

    /// <summary>
    /// Collects the LDrawParts, loads their preview angles and opens the angle window. On save, the
    /// angles are stored and the cached textures of those parts are cleared, so the rebuild flagged
    /// next renders with the new angles.
    /// </summary>
    private void HandleThumbnailAngleContextMenu()
    {
        var parts = _bomManager.GetPartsList(ItemMeta.ItemData);
        var partList = new List<LDrawPart>();

        foreach(var part in parts)
        {
            partList.Add(part.Part);
        }

        var keyValueList = PartIdInfoManager.Instance.GetCustomPreviewAngleListFromLDrawPartsList(partList);
  
        var window = PartsThumbnailAngleSettingWindow.Instantiate(keyValueList, ModelLibrary.Instance);
        window.onClickSave += () => {
            PartIdInfoManager.Instance.SetCustomPreviewAngle(keyValueList);
            
            foreach (var part in parts)
            {
                RenderTextureGenerator.ClearTextureCache(part.Part);
            }
            IsNeedUpdateAll = true;
        };
    }

    /// <summary>
    /// Unhooks this item from the bound meta and from the static page-view event.
    /// </summary>
    private void OnDestroy()
    {
        RemoveEventHandler();
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    /// <summary>
    /// The item counts as selected only if the page view is selecting a BOM and its selected meta
    /// is this one. When the item is deselected, it clears the page view's depth-controller slot
    /// only if it still holds this item's controller, so another item's claim is kept. Nothing
    /// changes in rendering mode.
    /// </summary>
    private void HandleSelectingComponentChanged() {
        if (!IsForRendering) {
            ItemMeta.IsSelected = (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM 
                && Ins_PageDesign_PageView.Current.SelectingBOMItemMeta == ItemMeta);

            if (ItemMeta.IsSelected) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == GetComponent<DepthController>()) {
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
            }

            IsNeedUpdateSelection = true;
        }
    }

    [SerializeField]
    private SBRoundedRect m_RoundedRect_Background;
    [SerializeField]
    private SBPopupListRoot m_PopUpListRoot_ContextMenu;

    /// <summary>
    /// Turned-off options become a clear colour or a thickness of 0, and the background object is
    /// hidden when neither background nor border is used. Border thickness and radius scale with
    /// ComponentScale.
    /// </summary>
    private void UpdateBackgroundStyle() 
    {
        if (ItemMeta == null)
            return;

        var data = ItemMeta.ItemData;

        m_RoundedRect_Background.UpdateTexture(
            m_MainWidget.width,
            m_MainWidget.height,
            data.IsUseBackground ? data.BackgroundColor : Color.clear,
            data.IsUseBorder ? data.BorderThickness * ComponentScale : 0,
            data.IsUseBorder ? data.BorderColor : Color.clear,
            data.BorderRadius * ComponentScale);

        if (!data.IsUseBackground && !data.IsUseBorder) {
            m_RoundedRect_Background.gameObject.SetActive(false);
        }
        else {
            m_RoundedRect_Background.gameObject.SetActive(true);
        }
    }

    private void UpdatePartCountFont() 
    {
        if (ItemMeta == null)
            return;

        for (int i=0; i<m_Container.childCount; ++i)
        {
            var child = m_Container.GetChild(i);
            var bomPartItem = child.GetComponent<Ins_PageDesign_BOMItem_PartItem>();
            // Children without a part-item component are skipped.
            if(bomPartItem == null)
                continue;
            bomPartItem.IdStyle = m_ItemMeta.ItemData.IdStyle;
            bomPartItem.UpdateFontStyle();
            bomPartItem.UpdateAll(false);
        }
    }

    public void UpdateStyle() 
    {
        IsNeedUpdateStyle = false;

        UpdateBackgroundStyle();
        UpdatePartCountFont();
        UpdateSelectionState();
    }

    /// <summary>
    /// The controller shows on hover or selection, and the resize bars show only when the item is
    /// selected. In rendering mode, nothing is changed.
    /// </summary>
    private void UpdateSelectionState()
    {
        IsNeedUpdateSelection = false;

        if (!IsForRendering)
        {
            if (IsHover || ItemMeta.IsSelected)
            {
                m_GameObject_Controller.SetActive(true);
                m_GameObject_ResizeBars.SetActive(ItemMeta.IsSelected);
            }
            else
            {
                m_GameObject_Controller.SetActive(false);
            }
        }
    }


    /// <summary>
    /// UpdateAll calls UpdateStyle, which calls UpdateSelectionState, so the else-if chain runs
    /// only the widest pending update. Depth is handled separately after it.
    /// </summary>
    private void Update() {
        if (IsNeedUpdateAll) {
            UpdateAll();
        }
        else if (IsNeedUpdateStyle) {
            UpdateStyle();
        }
        else if (IsNeedUpdateSelection) {
            UpdateSelectionState();
        }

        if (IsNeedUpdateDepth) {
            IsNeedUpdateDepth = false;
            GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecalculateDepth();
        }
    }

    /// <summary>
    /// Zenject calls this at injection time to supply the managers and the part-item factory that
    /// UpdateAll needs.
    /// </summary>
    [Inject]
    public void Init(
        BOMManager bomManager, 
        Ins_FontManager insFontManager, 
        Ins_PageDesign_BOMItem_PartItem_Factory bomItemPartItemPrefabFactory) 
    {
        _bomManager = bomManager;
        _insFontManager = insFontManager;
        _bomItemPartItemPrefabFactory = bomItemPartItemPrefabFactory;
    }
}
