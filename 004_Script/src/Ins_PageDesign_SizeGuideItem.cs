/*
 * Draws one part size guide on a design page. For each part in the item data it renders a preview
 * texture of the part's model, stacks those previews vertically with optional circular length
 * indicators, places a text label beside them and sizes a background rectangle around the whole.
 * Events from the meta object only set dirty flags, and Update does the real work at most once per
 * frame in priority order: full rebuild, style only, or selection overlay only, with depth handled
 * separately. Clicks and drags select the item on the current page view. Ending a drag writes the
 * rect's new normalized position and millimeter size back through the injected wrapper. ItemMeta
 * must be assigned before Start runs, because Start reads its depth.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_SizeGuideItem : MonoBehaviour, Script.InstructionMaker.IDepthSetter
{
    public SBRoundedRect m_Background;
    public UIWidget m_Container;
    public UIEventListener m_EventListener;
    public GameObject m_GameObject_OverlayPanel;
    /// <summary>
    /// Backing field for ItemMeta; assign through the property so the event subscriptions move with
    /// it.
    /// </summary>
    private Ins_PageDesign_SizeGuideItemMeta m_ItemMeta;
    public GameObject m_ItemPrefab;
    public UILabel m_Label;
    public UIWidget m_MainWidget;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;
    public UIWidget m_Rect;

    /// <summary>
    /// Multiplier applied to every pixel size drawn here. Values written back into the item data
    /// (TextureSizeList, LabelSizeCached, the content rect size) are divided by it, so the stored
    /// data does not depend on the scale used.
    /// </summary>
    private int m_componentScale = 1;

    /// <summary>
    /// Starts true so the first Update after a meta is assigned performs a full rebuild, including
    /// textures.
    /// </summary>
    private bool m_IsNeedUpdateAll = true;

    private bool m_IsNeedUpdateStyle = true;
    private float prevFloatValue;

    private string prevStringValue;

    private Ins_FontManager _insFontManager;

    private BelleMexWrapper _belleMexWrapper;

    public Ins_PageDesign_SizeGuideItemMeta ItemMeta
    {
        get => m_ItemMeta;
        // Unsubscribes from the old meta before swapping, so the old meta's events no longer mark
        // this view dirty. Assigning the same instance does nothing and does not force a rebuild.
        set
        {
            if (m_ItemMeta == value)
                return;
            RemoveEventHander();
            m_ItemMeta = value;
            AddEventHandler();
            IsNeedUpdateAll = true;
        }
    }

    public Ins_PageDesign_SlotItem ParentSlot { get; set; }

    private bool IsHover { get; set; }

    /// <summary>
    /// When true, selection changes are ignored and UpdateSelectionState always hides the overlay.
    /// </summary>
    public bool IsForRendering { get; set; }

    public int ComponentScale
    {
        get => m_componentScale;

        set => m_componentScale = value;
    }

    public bool IsNeedUpdateAll
    {
        get => m_IsNeedUpdateAll;
        set => m_IsNeedUpdateAll = value;
    }

    public bool IsNeedUpdateStyle
    {
        get => m_IsNeedUpdateStyle;
        set => m_IsNeedUpdateStyle = value;
    }

    public bool IsNeedUpdateDepth { get; set; }

    public bool IsNeedUpdateSelectionState { get; set; }

    /// <summary>
    /// Write-only and stores into the item data, not into the DepthController; the controller takes
    /// the value the next time Update handles IsNeedUpdateDepth.
    /// </summary>
    public int Depth
    {
        set => ItemMeta.ItemData.Depth = value;
    }

    private void AddEventHandler()
    {
        if (m_ItemMeta == null)
            return;
        // Both general data changes and style changes only trigger a style refresh; textures are
        // re-rendered only through IsNeedUpdateAll, which is set when a new meta is assigned.
        m_ItemMeta.onChanged += HandleChangedStyle;
        m_ItemMeta.onStyleChanged += HandleChangedStyle;
        m_ItemMeta.onDepthChanged += HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged += HandleChangedSelectionState;
    }

    private void RemoveEventHander()
    {
        if (m_ItemMeta == null)
            return;
        m_ItemMeta.onChanged -= HandleChangedStyle;
        m_ItemMeta.onStyleChanged -= HandleChangedStyle;
        m_ItemMeta.onDepthChanged -= HandleDepthChanged;
        m_ItemMeta.onSelectionStateChanged -= HandleChangedSelectionState;
    }

    private void HandleChangedStyle()
    {
        IsNeedUpdateStyle = true;
    }

    private void HandleDepthChanged()
    {
        IsNeedUpdateDepth = true;
    }

    private void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    /// <summary>
    /// Pushes the stored depth to the DepthController at once and also flags it, so Update
    /// recalculates it. The final call lets an item that is created while already selected show its
    /// overlay.
    /// </summary>
    private void Start()
    {
        initEventListner();
        GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
        IsNeedUpdateDepth = true;
        HandleSelectingComponentChanged();
    }

    /// <summary>
    /// The page view event is static, so without this unsubscription it would keep calling into a
    /// destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        RemoveEventHander();
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    private void initEventListner()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;

        // A click and the start of a drag both select this item.
        m_EventListener.onClick += delegate
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
        };
        m_EventListener.onDragStart += delegate
        {
            Ins_PageDesign_PageView.Current.SetSelectedComponent(ItemMeta);
            // While a drag is in progress, the page item holds this rect as the dragged component;
            // it is cleared again when the drag ends.
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_Rect;
        };
        m_EventListener.onDragEnd += delegate
        {
            // The new layout is written back before the drag reference is cleared.
            HandleUpdateLayout();
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
        };
        m_EventListener.onHover += delegate(GameObject obj, bool isOver)
        {
            IsHover = isOver;
            IsNeedUpdateSelectionState = true;
        };

        // Menu items are matched by OriginalText. The four clipboard commands go to
        // Ins_MenuHandler only when one exists, and any other text is treated as a depth command
        // for the DepthController.
        m_PopUpListRoot_ContextMenu.onSelectMenuItem += delegate(SBMenuItem item)
        {
            switch (item.OriginalText)
            {
                case "Copy":
                    if (Ins_MenuHandler.Current) Ins_MenuHandler.Current.HandleCopy();

                    break;
                case "Cut":
                    if (Ins_MenuHandler.Current) Ins_MenuHandler.Current.HandleCut();

                    break;
                case "Paste":
                    if (Ins_MenuHandler.Current) Ins_MenuHandler.Current.HandlePaste();

                    break;
                case "Delete":
                    if (Ins_MenuHandler.Current) Ins_MenuHandler.Current.HandleDelete();
                    break;
                default:
                    // Reads the depth before and after the command and reports a range widened by
                    // one on each side. Moving up from 3 to 5 passes 2 and 6. Moving down from 5
                    // to 3 passes 6 and 2. An unchanged depth of 4 takes the else branch and
                    // passes 5 and 3.
                    var currentDepth = m_ItemMeta.ItemData.Depth;
                    GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                    var newDepth = m_ItemMeta.ItemData.Depth;
                    if (newDepth > currentDepth)
                        _belleMexWrapper.Ins_PageDesign_SizeGuide_ChangeDepth(m_ItemMeta.ItemData, currentDepth - 1,
                            newDepth + 1, true);
                    else
                        _belleMexWrapper.Ins_PageDesign_SizeGuide_ChangeDepth(m_ItemMeta.ItemData, currentDepth + 1,
                            newDepth - 1, true);
                    break;
            }
        };
    }

    /// <summary>
    /// At most one of the three visual updates runs per frame. UpdateAll and UpdateStyle both end
    /// in UpdateSelectionState, which clears the selection flag as well. Depth is handled
    /// independently of them.
    /// </summary>
    private void Update()
    {
        if (m_ItemMeta == null)
            return;

        if (IsNeedUpdateAll)
            UpdateAll();
        else if (IsNeedUpdateStyle)
            UpdateStyle();
        else if (IsNeedUpdateSelectionState)
            UpdateSelectionState();

        if (IsNeedUpdateDepth)
        {
            // The flag is cleared before the work is done, so a depth event raised during
            // recalculation is picked up on the next frame.
            IsNeedUpdateDepth = false;
            GetComponent<DepthController>().Depth = ItemMeta.ItemData.Depth;
            GetComponent<DepthController>().RecalculateDepth();
        }
    }

    /// <summary>
    /// Selection is recomputed by comparing this meta with the page view's
    /// SelectingSizeGuideItemMeta. A selected item claims the shared
    /// SelectingComponentDepthController. A deselected item releases it only if it still holds it,
    /// so another item's claim is not cleared.
    /// </summary>
    private void HandleSelectingComponentChanged()
    {
        if (!IsForRendering)
        {
            ItemMeta.IsSelected = ItemMeta == Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta;
            if (ItemMeta.IsSelected)
                Ins_PageDesign_PageView.Current.SelectingComponentDepthController = GetComponent<DepthController>();
            else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController ==
                     GetComponent<DepthController>()) Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;

            IsNeedUpdateSelectionState = true;
        }
    }

    /// <summary>
    /// The overlay is shown when the item is selected or hovered, except on rendering copies.
    /// </summary>
    private void UpdateSelectionState()
    {
        IsNeedUpdateSelectionState = false;
        if (!IsForRendering)
        {
            if (ItemMeta.IsSelected || IsHover)
            {
                m_GameObject_OverlayPanel.SetActive(true);
                return;
            }
        }

        m_GameObject_OverlayPanel.SetActive(false);
    }

    /// <summary>
    /// Only the rect is newly computed. Every style argument is passed back unchanged from the
    /// current data.
    /// </summary>
    private void HandleUpdateLayout()
    {
        var data = ItemMeta.ItemData;
        var rect = CalcuateContentRect();
        _belleMexWrapper.Ins_PageDesign_StepItem_ChangePartSizeGuide(data, data.IsPartSizeGuideUseGlobalStyle, rect,
            data.IsPartSizeGuideUseBackground, data.PartSizeGuideBgColor,
            data.IsPartSizeGuideUseBorder, data.PartSizeGuideBorderColor, data.PartSizeGuideBorderThickness,
            data.PartSizeGuideBorderRadius, data.PartSizeGuideFontFamily, data.PartSizeGuideFontStyle,
            data.PartSizeGuideFontSize, data.PartSizeGuideFontColor, data.PartSizeGuidePaddingInMili,
            data.PartSizeGuideAssemblyMarginInMili, data.PaddingUnit,
            data.IsPartSizeGuideUseLengthIndicator, data.IsPartSizeGuideUseLengthBackground,
            data.PartSizeGuideLengthBgColor, data.IsPartSizeGuideUseLengthBorder, data.PartSizeGuideLengthBorderColor,
            data.PartSizeGuideLengthBorderThickness, data.PartSizeGuideLengthFontFamily,
            data.PartSizeGuideLengthFontStyle, data.PartSizeGuideLengthFontSize, data.PartSizeGuideLengthFontColor);
    }

    /// <summary>
    /// Textures are built first because the layout in UpdateStyle measures the child objects they
    /// create.
    /// </summary>
    private void UpdateAll()
    {
        IsNeedUpdateAll = false;
        UpdateTextures();
        UpdateStyle();
    }

    /// <summary>
    /// The font is set first because the label's size feeds the layout. UpdateLengthIndicator
    /// refreshes TextureSizeList before UpdateSize reads it.
    /// </summary>
    private void UpdateStyle()
    {
        IsNeedUpdateStyle = false;
        UpdateFont();
        UpdateLengthIndicator();
        UpdateSize();
        UpdateSelectionState();

        var data = m_ItemMeta.ItemData;
        // A content rect with zero width or height is treated as not yet placed. The rect is
        // aligned to the main widget's right edge at y 0 and stored. For example, with a main
        // width of 1000 and a rect width of 200, x is stored as 0.8.
        if (Vertex.FastApproximately(data.ContentRect.height, 0, 0.001f) ||
            Vertex.FastApproximately(data.ContentRect.width, 0, 0.001f))
        {
            m_Rect.transform.localPosition = new Vector2(m_MainWidget.width - m_Rect.width * (1 - m_Rect.pivotOffset.x),
                m_Rect.height * m_Rect.pivotOffset.y);
            data.ContentRect = CalcuateContentRect();
        }

        // Converts the normalized position back to local pixels: fraction × main size + pivot
        // offset. An x of 0.8 with a main width of 1000 and a rect width of 200 at pivot 0 gives
        // 800.
        m_Rect.transform.localPosition = new Vector2(data.ContentRect.x * m_MainWidget.width + m_Rect.width * m_Rect.pivotOffset.x,
            data.ContentRect.y * m_MainWidget.height + m_Rect.height * m_Rect.pivotOffset.y);
        GetComponent<DepthController>().Refresh();
    }

    /// <summary>
    /// Position is the inverse of the placement above, normalized to the main widget: (800 − 0) /
    /// 1000 = 0.8. Width and height are instead the rect's size in millimeters divided by
    /// ComponentScale.
    /// </summary>
    private Rect CalcuateContentRect()
    {
        return new Rect((m_Rect.transform.localPosition.x - m_Rect.width * m_Rect.pivotOffset.x) / m_MainWidget.width,
            (m_Rect.transform.localPosition.y - m_Rect.height * m_Rect.pivotOffset.y) / m_MainWidget.height,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.width) / ComponentScale,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(m_Rect.height) / ComponentScale);
    }

    /// <summary>
    /// Destroys the old previews, then creates one child per part in Parts order. That order is the
    /// index used for TextureSizeList.
    /// </summary>
    private void UpdateTextures()
    {
        NGUITools.DestroyChildren(m_Container.transform);
        if (m_ItemMeta == null)
            return;

        var partSizeGuideItemData = m_ItemMeta.ItemData;

        var t = new CameraControlInfo();
        t.isOrthographicMode = true;
        // The render scale is 4 × ComponentScale, and half of it is passed to makeTexture.
        var renderTextureScale = 4f * ComponentScale;
        foreach (var item in partSizeGuideItemData.Parts)
        {
            var info2 = item.Model.Bounds.size;
            t.rotationForModel_z = 0;
            // Chooses the view by the longest bounding axis. If X is longest, the model is not
            // rotated. If Z is longest, the model is rotated −90° about Y. Otherwise the model is
            // rotated about Z. The size vector is reordered each time so that info2.x holds the
            // longest extent. On ties, X wins over Z, and Z wins over Y.
            if (info2.x >= Mathf.Max(info2.y, info2.z))
            {
                t.fai = -Mathf.PI / 2;
                t.theta = 0;
                t.rotationForModel_y = 0;
                t.rotationForModel_z = 0;
            }
            else if (info2.z >= Mathf.Max(info2.x, info2.y))
            {
                t.fai = -Mathf.PI / 2;
                t.theta = 0;
                t.rotationForModel_y = -Mathf.PI / 2;
                t.rotationForModel_z = 0;
                info2 = new Vector3(info2.z, info2.y, info2.x);
            }
            else
            {
                t.fai = 0;
                t.theta = 0;
                t.rotationForModel_y = 0;
                t.rotationForModel_z = -Mathf.PI / 2;
                info2 = new Vector3(info2.y, info2.z, info2.x);
            }

            var sizeForRenderTexture = Ins_StyleHelper.PreviewTexture.CalculateTextureSize(info2, renderTextureScale);
            var tmpTexture = RenderTextureGenerator
                .makeTexture(item, (int)sizeForRenderTexture.x, (int)sizeForRenderTexture.y, false, true,
                    renderTextureScale / 2f, t);
            // The trimmed copy replaces the raw render, which is destroyed at once so only one
            // texture is kept per part.
            var texture = RenderTextureGenerator.TrimTexture((Texture2D)tmpTexture, out _);
            Object.DestroyImmediate(tmpTexture, true);
            tmpTexture = texture;

            // Scales the preview so its displayed width equals 0.4 × the longest extent, converted
            // from millimeters to pixels and multiplied by ComponentScale, divided by the trimmed
            // texture width.
            var textureScale = Ins_StyleHelper.LengthUnit.ConvertUnits(info2.x * 0.4f,
                                   Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels) *
                               ComponentScale / tmpTexture.width;
            var obj = Instantiate(m_ItemPrefab);
            obj.SetActive(true);

            var t2 = obj.transform;
            t2.SetParent(m_Container.transform);
            t2.localScale = Vector3.one;
            t2.localPosition = Vector3.zero;

            // The prefab must have a child named "Texture" with a UITexture. UpdateLengthIndicator
            // also expects a "LengthIndicator" child with an SBCircle and a "Label" inside it.
            var rawImage = t2.Find("Texture").GetComponent<UITexture>();
            rawImage.mainTexture = tmpTexture;
            rawImage.width = tmpTexture.width;
            rawImage.height = tmpTexture.height;
            rawImage.transform.localScale = new Vector2(textureScale, textureScale);
        }
    }

    /// <summary>
    /// The background is drawn with transparent colors for any part that is switched off, then the
    /// object is hidden when neither background nor border is used. Border thickness and radius are
    /// scaled by ComponentScale.
    /// </summary>
    private void UpdateBackground()
    {
        if (m_ItemMeta == null)
            return;

        var partSizeGuideItemData = m_ItemMeta.ItemData;
        m_Background.UpdateTexture(m_Rect.width, m_Rect.height,
            partSizeGuideItemData.IsPartSizeGuideUseBackground
                ? partSizeGuideItemData.PartSizeGuideBgColor
                : Color.clear,
            partSizeGuideItemData.IsPartSizeGuideUseBorder
                ? partSizeGuideItemData.PartSizeGuideBorderThickness * ComponentScale
                : 0,
            partSizeGuideItemData.IsPartSizeGuideUseBorder
                ? partSizeGuideItemData.PartSizeGuideBorderColor
                : Color.clear,
            partSizeGuideItemData.PartSizeGuideBorderRadius * ComponentScale);
        if (!partSizeGuideItemData.IsPartSizeGuideUseBackground &&
            !partSizeGuideItemData.IsPartSizeGuideUseBorder)
        {
            m_Background.gameObject.SetActive(false);
            return;
        }

        m_Background.gameObject.SetActive(true);
    }

    /// <summary>
    /// The font size in points is converted to pixels and scaled. ChangeFontForLabel is called only
    /// when the family, style or size differs, and the size is then enforced directly.
    /// </summary>
    private void UpdateFont()
    {
        if (m_ItemMeta == null)
            return;

        var partSizeGuideItemData = m_ItemMeta.ItemData;
        var fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(partSizeGuideItemData.PartSizeGuideFontSize) *
                       ComponentScale;
        if (!m_Label.ambigiousFont.name.Equals(partSizeGuideItemData.PartSizeGuideFontFamily) ||
            m_Label.fontStyle != partSizeGuideItemData.PartSizeGuideFontStyle || m_Label.fontSize != fontSize)
            _insFontManager.ChangeFontForLabel(m_Label, partSizeGuideItemData.PartSizeGuideFontFamily,
                partSizeGuideItemData.PartSizeGuideFontStyle, fontSize);
        if (m_Label.fontSize != fontSize) m_Label.fontSize = fontSize;
        m_Label.color = partSizeGuideItemData.PartSizeGuideFontColor;
    }

    /// <summary>
    /// Runs over the children built by UpdateTextures. For each one it records the displayed
    /// preview size, rounded up and divided by ComponentScale, growing the list as needed. For
    /// example, a texture width of 300 at a local scale of 0.5 gives 150, stored as 75 when
    /// ComponentScale is 2.
    /// </summary>
    private void UpdateLengthIndicator()
    {
        var partSizeGuideItemData = m_ItemMeta.ItemData;
        var childCount = m_Container.transform.childCount;

        for (var i = 0; i < childCount; i++)
        {
            var child = m_Container.transform.GetChild(i);
            var childWidget = child.GetComponent<UIWidget>();
            if (partSizeGuideItemData.TextureSizeList.Count <= i)
                partSizeGuideItemData.TextureSizeList.Add(Vector2.zero);
            var tex = child.Find("Texture").GetComponent<UITexture>();
            var texWidth = (int)(Mathf.CeilToInt(tex.width * tex.transform.localScale.x));
            var texHeight = (int)(Mathf.CeilToInt(tex.height * tex.transform.localScale.y));
            partSizeGuideItemData.TextureSizeList[i] = new Vector2(texWidth, texHeight) / ComponentScale;
            var originalSize = partSizeGuideItemData.TextureSizeList[i] * ComponentScale;

            var lengthIndicator = child.Find("LengthIndicator").gameObject;
            lengthIndicator.SetActive(partSizeGuideItemData.IsPartSizeGuideUseLengthIndicator);
            var lenghthIndicatorWidget = lengthIndicator.GetComponent<UIWidget>();
            // The circle's diameter is the length font size + 8, scaled; a size of 12 gives 20
            // pixels at scale 1.
            lenghthIndicatorWidget.width = (partSizeGuideItemData.PartSizeGuideLengthFontSize + 8) * ComponentScale;
            lenghthIndicatorWidget.height = (partSizeGuideItemData.PartSizeGuideLengthFontSize + 8) * ComponentScale;
            lengthIndicator.GetComponent<SBCircle>().UpdateTexture(
                lenghthIndicatorWidget.width,
                lenghthIndicatorWidget.height,
                partSizeGuideItemData.IsPartSizeGuideUseLengthBackground
                    ? partSizeGuideItemData.PartSizeGuideLengthBgColor
                    : Color.clear,
                partSizeGuideItemData.PartSizeGuideLengthBorderThickness * ComponentScale,
                partSizeGuideItemData.IsPartSizeGuideUseLengthBorder
                    ? partSizeGuideItemData.PartSizeGuideLengthBorderColor
                    : Color.clear,
                0);
            var lengthIndicatorLabel = lengthIndicator.transform.Find("Label").GetComponent<UILabel>();
            // The label shows the preview's width in millimeters divided by 8 and by
            // ComponentScale, rounded. A width equal to 80 mm at scale 1 shows "10".
            var pixelLength = tex.transform.localScale.x * tex.width;
            var milimeterLength = Ins_StyleHelper.LengthUnit.ConvertUnits(pixelLength,
                Ins_StyleHelper.LengthUnitT.Pixels, Ins_StyleHelper.LengthUnitT.Millimeters);
            lengthIndicatorLabel.text = Mathf.RoundToInt(milimeterLength / 8 / ComponentScale).ToString();

            var fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(
                               partSizeGuideItemData.PartSizeGuideLengthFontSize) * ComponentScale;
            if (!lengthIndicatorLabel.ambigiousFont.name.Equals(
                    partSizeGuideItemData.PartSizeGuideLengthFontFamily) ||
                lengthIndicatorLabel.fontStyle != partSizeGuideItemData.PartSizeGuideLengthFontStyle ||
                lengthIndicatorLabel.fontSize != fontSize)
                _insFontManager.ChangeFontForLabel(lengthIndicatorLabel,
                    partSizeGuideItemData.PartSizeGuideLengthFontFamily,
                    partSizeGuideItemData.PartSizeGuideLengthFontStyle, fontSize);
            if (lengthIndicatorLabel.fontSize != fontSize) lengthIndicatorLabel.fontSize = fontSize;

            lengthIndicatorLabel.color = partSizeGuideItemData.PartSizeGuideLengthFontColor;

            // Only for Arial, the label's bottom anchor is lowered by 20% of the font size; a 20
            // pixel font gives −4.
            if (partSizeGuideItemData.PartSizeGuideLengthFontFamily == "Arial")
                lengthIndicatorLabel.bottomAnchor.absolute = -(int)(fontSize * 0.2f);
            lengthIndicator.transform.localScale = Vector3.one;
            // Places the indicator right of the preview at width + half the circle + 8 × scale; a
            // 150 pixel preview with a 20 pixel circle gives 168.
            lengthIndicator.transform.localPosition =
                new Vector2(pixelLength + lenghthIndicatorWidget.width / 2 + 8 * ComponentScale, 0);
        }
    }

    /// <summary>
    /// Stacks the previews downward from y 0, so h grows more negative while w tracks the widest
    /// row. The padding vector holds left, right, bottom and top in x, y, z and w.
    /// </summary>
    private void UpdateSize()
    {
        if (m_ItemMeta == null)
            return;

        var partSizeGuideItemData = m_ItemMeta.ItemData;
        var childCount = m_Container.transform.childCount;
        Vector4 paddingUnitInMili = partSizeGuideItemData.PartSizeGuidePaddingInMili;
        var paddingUnitInPixel = Ins_StyleHelper.LengthUnit.ConvertUnits(paddingUnitInMili,
            Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;
        var paddingLeft = paddingUnitInPixel.x;
        var paddingRight = paddingUnitInPixel.y;
        var paddingBottom = paddingUnitInPixel.z;
        var paddingTop = paddingUnitInPixel.w;

        var assemblyMarginInMili = partSizeGuideItemData.PartSizeGuideAssemblyMarginInMili;
        var marginPixel = Ins_StyleHelper.LengthUnit.ConvertUnits(assemblyMarginInMili,
            Ins_StyleHelper.LengthUnitT.Millimeters, Ins_StyleHelper.LengthUnitT.Pixels, 3) * ComponentScale;

        var w = 0f;
        var h = 0f;
        for (var i1 = 0; i1 < childCount; i1++)
        {
            var child = m_Container.transform.GetChild(i1);
            var childWidget = child.GetComponent<UIWidget>();
            if (partSizeGuideItemData.TextureSizeList.Count <= i1)
                partSizeGuideItemData.TextureSizeList.Add(Vector2.zero);
            // Fills only entries that are still zero, so sizes already recorded by
            // UpdateLengthIndicator or loaded with the data are kept.
            if (partSizeGuideItemData.TextureSizeList[i1].Equals(Vector2.zero))
            {
                var tex = child.Find("Texture").GetComponent<UITexture>();
                var texWidth = (int)(Mathf.CeilToInt(tex.width * tex.transform.localScale.x));
                var texHeight = (int)(Mathf.CeilToInt(tex.height * tex.transform.localScale.y));
                partSizeGuideItemData.TextureSizeList[i1] = new Vector2(texWidth, texHeight) / ComponentScale;
            }

            var originalSize = partSizeGuideItemData.TextureSizeList[i1] * ComponentScale;
            // With the indicator on, each row is widened by (length font size + 18) × scale, and
            // its height is raised to at least the font size, plus 4 when a border is used, times
            // scale.
            if (partSizeGuideItemData.IsPartSizeGuideUseLengthIndicator)
                originalSize += new Vector2((partSizeGuideItemData.PartSizeGuideLengthFontSize + 10 + 8) *
                                            ComponentScale, 0);
            var h1 = (int)originalSize.y;
            if (partSizeGuideItemData.IsPartSizeGuideUseLengthIndicator)
                h1 = Mathf.Max(h1, (partSizeGuideItemData.PartSizeGuideLengthFontSize +
                                    (partSizeGuideItemData.IsPartSizeGuideUseLengthBorder ? 4 : 0)) * ComponentScale);
            childWidget.width = (int)originalSize.x;
            childWidget.height = h1;
            // Each row is centered in its slot. A first row 40 pixels high sits at −20, leaving h
            // at −40; with a 5 pixel margin, a following 30 pixel row sits at −60.
            childWidget.transform.localPosition = new Vector2(0, h - Mathf.CeilToInt(h1 / 2f));
            h -= h1;

            // The vertical margin is added only between rows, not after the last one.
            if (i1 < childCount - 1) h -= marginPixel.y;

            w = Mathf.Max(w, childWidget.width);
        }

        // With a single row, the label's right edge goes at padding + width + margin + label
        // width, centered on the row. If the row is not taller than the label, the row is moved
        // down to the label's center instead.
        if (childCount == 1)
        {
            m_Label.pivot = UIWidget.Pivot.Right;
            var childWidget = m_Container.transform.GetChild(0).GetComponent<UIWidget>();
            var halfHeight = m_Label.height / 2f;
            var halfWidgetHeight = childWidget.height / 2f;
            if (childWidget.height > m_Label.height)
            {
                m_Label.transform.localPosition = new Vector2(paddingLeft + w + marginPixel.x + m_Label.width,
                    -paddingTop - halfWidgetHeight);
            }
            else
            {
                childWidget.transform.localPosition = new Vector2(0, -halfHeight);
                m_Label.transform.localPosition = new Vector2(paddingLeft + w + marginPixel.x + m_Label.width,
                    -paddingTop - halfHeight);
            }
        }
        else
        {
            // With several rows, the label's bottom-right corner is pinned to the bottom of the
            // stack.
            m_Label.pivot = UIWidget.Pivot.BottomRight;
            m_Label.transform.localPosition =
                new Vector2(paddingLeft + w + marginPixel.x + m_Label.width, -paddingTop + h);
        }

        // The label size is measured only while the cached value is zero, with the scale removed,
        // plus one pixel and rounded up. Later layouts reuse the stored value.
        if (partSizeGuideItemData.LabelSizeCached.Equals(Vector2.zero))
            partSizeGuideItemData.LabelSizeCached = new Vector2(
                Mathf.CeilToInt(m_Label.localSize.x / ComponentScale + 1),
                Mathf.CeilToInt(m_Label.localSize.y / ComponentScale + 1));
        // The total width adds the margin and the cached label width, and the height is at least
        // the label height.
        w += marginPixel.x + partSizeGuideItemData.LabelSizeCached.x * ComponentScale;
        h = Mathf.Min(h, -m_Label.height);
        // The container is inset by the padding through its anchors.
        m_Container.leftAnchor.absolute = Mathf.CeilToInt(paddingLeft);
        m_Container.rightAnchor.absolute = Mathf.CeilToInt(-paddingRight);
        m_Container.bottomAnchor.absolute = Mathf.CeilToInt(paddingBottom);
        m_Container.topAnchor.absolute = Mathf.CeilToInt(-paddingTop);

        // The rect is sized to content plus padding, rounded up, and the background is redrawn at
        // that size.
        m_Rect.width = Mathf.CeilToInt(w + paddingLeft + paddingRight);
        m_Rect.height = Mathf.CeilToInt(-h + paddingBottom + paddingTop);
        UpdateBackground();
    }

    /// <summary>
    /// Receives the font manager used by the font updates and the wrapper used for the depth and
    /// layout write-backs.
    /// </summary>
    [Inject]
    public void Init(Ins_FontManager insFontManager, BelleMexWrapper belleMexWrapper)
    {
        _insFontManager = insFontManager;
        _belleMexWrapper = belleMexWrapper;
    }
}
