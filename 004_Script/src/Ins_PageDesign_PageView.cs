/*
 * Runs the page-design canvas: it owns the on-screen page item, tracks which page, slot and
 * content element are selected, inserts new content into the selected slot, and handles zoom and
 * hand-tool panning. Selection is a chain of property setters: choosing content selects its parent
 * step, callout or slot, a slot selects its parent page, and changing the page clears the slot and
 * content selection. Listeners learn of each change through the static VoidDelegate fields.
 * SetSelectedComponent is the central entry point; it maps a content meta to a SelectingComponentT
 * and clears the typed selections that no longer match. Zenject calls Init before Start; Start
 * builds the page item and subscribes to preference, page-card, zoom and scroll events, and
 * OnDestroy removes those subscriptions. Redraws and page resizes are only flagged by setters and
 * are carried out later in Update.
 */
using System.Collections.Generic;
using System.IO;
using Script.InstructionMaker;
using Script.Services;
using UnityEngine;
using Zenject;

public class Ins_PageDesign_PageView : MonoBehaviour
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Kind of element being edited. None together with a null content meta means nothing is
    /// selected, and Lock replaces any other value while the current page is locked. For step
    /// metas, SetSelectedComponent keeps the caller's value (for example StepPrview, PartList,
    /// StepNumber or SubmodelPreview). For the other content types it sets the value from the
    /// meta's runtime type.
    /// </summary>
    public enum SelectingComponentT
    {
        None = 0,
        StepPrview = 1,
        PartList = 2,
        StepNumber = 3,
        SubmodelPreview = 4,
        CallOut = 5,
        CallOutArrow = 6,
        CallOutStep = 7,
        Image = 8,
        Text = 9,
        Arrow = 10,
        SizeGuide = 11,
        ColorGuide = 12,
        BOM = 13,
        Lock = 14,
        BufferExchange = 15
    }

    /// <summary>
    /// Static change notifications shared by every listener. Each is invoked only after the
    /// matching field has been updated, so handlers can read the new selection from Current.
    /// </summary>
    public static VoidDelegate onChangedSelectingCalloutStep;

    public static VoidDelegate onChangedSelectingBufferExchange;

    public static VoidDelegate onChangedSelectingStep;

    public static VoidDelegate onChangedSelectingSlot;

    public static VoidDelegate onChangedCurrentPage;

    public static VoidDelegate onChangedSelectingComponent;

    /// <summary>
    /// Set at the end of Start. It stays null until this component has built its page item and
    /// wired its handlers.
    /// </summary>
    public static Ins_PageDesign_PageView Current;

    [SerializeField] private Camera _camera;

    [SerializeField] private UIDragObject _dragObjectForPanningFromPageViewArea;

    /// <summary>
    /// Not serialized: it is read from the page item instance that getComponents creates, so it is
    /// null before Start.
    /// </summary>
    private OverlayPanelForPanning _overlayPanelForPanningFromPageItem;

    [SerializeField] private OverlayPanelForPanning _overlayPanelForPanningFromPageViewArea;

    [SerializeField]
    [Tooltip("UI Prefab for items to be displayed on page view")]
    private GameObject _pageItemPrefab;

    [SerializeField] private GameObject _panelForPageItem;

    /// <summary>
    /// Backing field for SelectingComponentType. Code that compares against it sees the value after
    /// the Lock override has been applied.
    /// </summary>
    private SelectingComponentT m_SelectingComponentType;

    public Ins_IPageDesign_ContentItemMeta m_currentContentMeta;

    public Ins_PageDesign_PageItemMeta m_currentPageMeta;

    /// <summary>
    /// Public list that callers edit directly; they then call NotifySelectingBufferExchangeItemData
    /// so listeners react.
    /// </summary>
    public List<Ins_BufferExchangeItemData> m_selectedBufferExchangeItemDataList = new();

    public GameObject m_GameObject_Shadow;

    /// <summary>
    /// Set by the screen-size handler and cleared in Update, which then re-applies the page size
    /// from the loaded file's page setup.
    /// </summary>
    private bool m_isNeedHandleScreenSizeChange;

    /// <summary>
    /// Raised by CurrentPageMeta and SetPanelVisibility and consumed in Update, so several changes
    /// in one frame cost a single RedrawAll.
    /// </summary>
    private bool m_isNeedReDrawAll;

    /// <summary>
    /// Makes Update skip its first call after Start.
    /// </summary>
    private bool m_isStarted;

    [SerializeField] private UIWidget m_mainWidget;

    public Ins_PageDesign_ArrowItemMeta m_selectedArrowItemMeta;

    public Ins_PageDesign_BOMItemMeta m_selectedBOMItemMeta;

    public Ins_PageDesign_CalloutArrowItemMeta m_selectedCalloutArrowItemMeta;

    public Ins_PageDesign_CallOutItemMeta m_selectedCallOutItemMeta;

    public Ins_PageDesign_CalloutStepItemMeta m_selectedCalloutStepItemMeta;

    public Ins_PageDesign_ColorGuideItemMeta m_selectedColorGuideItemMeta;

    public Ins_PageDesign_ImageItemMeta m_selectedImageItemMeta;

    public Ins_PageDesign_SizeGuideItemMeta m_selectedSizeGuideItemMeta;

    public Ins_PageDesign_SlotItemMeta m_selectedSlotMeta;

    public Ins_PageDesign_StepItemMeta m_selectedStepItemMeta;

    public Ins_PageDesign_TextItemMeta m_selectedTextItemMeta;

    public Ins_PageDesign_PageItem PageItem;

    private Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;

    private BOMManager _bomManager;

    private ILoadedFileService _loadedFileService;

    private Ins_PageDesignZoomController _insPageDesignZoomController;

    private Preferences _preferences;

    /// <summary>
    /// Multiplier on the scroll delta in HandleMouseScroll: with the default 0.2, one scroll unit
    /// changes the zoom value by 0.2.
    /// </summary>
    [SerializeField] private float ZoomFactor = 0.2f;

    public SelectingComponentT SelectingComponentType
    {
        get => m_SelectingComponentType;
        // Whatever value is requested, a locked current page forces Lock, so a locked page never
        // reports an editable component.
        set
        {
            m_SelectingComponentType = value;
            if (CurrentPageMeta != null && CurrentPageMeta.PageData.IsLocked)
                m_SelectingComponentType = SelectingComponentT.Lock;
        }
    }

    public DepthController SelectingComponentDepthController { get; set; }

    public Ins_PageDesign_StepItemMeta SelectingStepItemMeta
    {
        get => m_selectedStepItemMeta;
        // An equality guard stops repeated sets and recursion. A non-null step also selects its
        // parent slot, which in turn selects that slot's page.
        set
        {
            if (m_selectedStepItemMeta == value) return;
            m_selectedStepItemMeta = value;
            if (m_selectedStepItemMeta != null) SelectingSlotMeta = m_selectedStepItemMeta.ParentSlotMeta;

            if (onChangedSelectingStep != null)
                onChangedSelectingStep();
        }
    }

    public Ins_PageDesign_CallOutItemMeta SelectingCallOutItemMeta
    {
        get => m_selectedCallOutItemMeta;
        // Selecting a callout also selects its parent step, and through it the slot and page.
        // Clearing (null) leaves the step selection as it is.
        set
        {
            if (m_selectedCallOutItemMeta == value) return;
            m_selectedCallOutItemMeta = value;
            if (m_selectedCallOutItemMeta != null) SelectingStepItemMeta = m_selectedCallOutItemMeta.ParentStepMeta;
        }
    }

    public Ins_PageDesign_CalloutArrowItemMeta SelectingCalloutArrowItemMeta
    {
        get => m_selectedCalloutArrowItemMeta;
        // Goes up one level to the parent callout, which then continues up to step, slot and page.
        set
        {
            if (m_selectedCalloutArrowItemMeta == value) return;
            m_selectedCalloutArrowItemMeta = value;
            if (m_selectedCalloutArrowItemMeta != null)
                SelectingCallOutItemMeta = m_selectedCalloutArrowItemMeta.ParentCalloutMeta;
        }
    }

    public Ins_PageDesign_CalloutStepItemMeta SelectingCalloutStepItemMeta
    {
        get => m_selectedCalloutStepItemMeta;
        // Like the callout-arrow setter it selects the parent callout. Unlike it, this setter also
        // raises onChangedSelectingCalloutStep, even when the value becomes null.
        set
        {
            if (m_selectedCalloutStepItemMeta == value) return;
            m_selectedCalloutStepItemMeta = value;
            if (m_selectedCalloutStepItemMeta != null)
                SelectingCallOutItemMeta = m_selectedCalloutStepItemMeta.ParentCalloutMeta;
            if (onChangedSelectingCalloutStep != null)
                onChangedSelectingCalloutStep();
        }
    }

    public List<Ins_BufferExchangeItemData> SelectingBufferExchangeItemDataList => m_selectedBufferExchangeItemDataList;

    public Ins_PageDesign_ImageItemMeta SelectingImageItemMeta
    {
        get => m_selectedImageItemMeta;
        // Image, text, arrow, size-guide and color-guide setters all follow this pattern: guard on
        // equality, store, and select the parent slot only when the value is non-null.
        set
        {
            if (m_selectedImageItemMeta == value) return;
            m_selectedImageItemMeta = value;
            if (m_selectedImageItemMeta != null) SelectingSlotMeta = m_selectedImageItemMeta.ParentSlotMeta;
        }
    }

    public Ins_PageDesign_TextItemMeta SelectingTextItemMeta
    {
        get => m_selectedTextItemMeta;
        set
        {
            if (m_selectedTextItemMeta == value) return;
            m_selectedTextItemMeta = value;
            if (m_selectedTextItemMeta != null) SelectingSlotMeta = m_selectedTextItemMeta.ParentSlotMeta;
        }
    }

    public Ins_PageDesign_ArrowItemMeta SelectingArrowItemMeta
    {
        get => m_selectedArrowItemMeta;
        set
        {
            if (m_selectedArrowItemMeta == value) return;
            m_selectedArrowItemMeta = value;
            if (m_selectedArrowItemMeta != null) SelectingSlotMeta = m_selectedArrowItemMeta.ParentSlotMeta;
        }
    }

    public Ins_PageDesign_SizeGuideItemMeta SelectingSizeGuideItemMeta
    {
        get => m_selectedSizeGuideItemMeta;
        set
        {
            if (m_selectedSizeGuideItemMeta == value) return;
            m_selectedSizeGuideItemMeta = value;
            if (m_selectedSizeGuideItemMeta != null) SelectingSlotMeta = m_selectedSizeGuideItemMeta.ParentSlotMeta;
        }
    }

    public Ins_PageDesign_ColorGuideItemMeta SelectingColorGuideItemMeta
    {
        get => m_selectedColorGuideItemMeta;
        set
        {
            if (m_selectedColorGuideItemMeta == value) return;
            m_selectedColorGuideItemMeta = value;
            if (m_selectedColorGuideItemMeta != null) SelectingSlotMeta = m_selectedColorGuideItemMeta.ParentSlotMeta;
        }
    }

    public Ins_PageDesign_BOMItemMeta SelectingBOMItemMeta
    {
        get => m_selectedBOMItemMeta;
        // Unlike the other content setters, this one does not touch the slot. It sets the
        // component type to BOM, which becomes Lock if the page is locked.
        set
        {
            if (m_selectedBOMItemMeta == value) return;
            m_selectedBOMItemMeta = value;
            if (m_selectedBOMItemMeta != null) SelectingComponentType = SelectingComponentT.BOM;
        }
    }

    public Ins_PageDesign_SlotItemMeta SelectingSlotMeta
    {
        // Lazily falls back to the first slot of the current page when none is chosen. A read can
        // therefore change the selection and raise onChangedSelectingSlot. It returns null only
        // when there is no page or the page has no slots.
        get
        {
            if (m_selectedSlotMeta == null && CurrentPageMeta != null && CurrentPageMeta.SlotMetaList.Count != 0)
                SelectingSlotMeta = CurrentPageMeta.SlotMetaList[0];
            return m_selectedSlotMeta;
        }
        set
        {
            // Moves the IsSelected flag from the old slot to the new one, then points
            // CurrentPageMeta at the new slot's page. That assignment does nothing when the page
            // is already current.
            if (m_selectedSlotMeta == value) return;
            if (m_selectedSlotMeta != null) m_selectedSlotMeta.IsSelected = false;
            m_selectedSlotMeta = value;
            if (m_selectedSlotMeta != null) m_selectedSlotMeta.IsSelected = true;
            if (m_selectedSlotMeta != null) CurrentPageMeta = m_selectedSlotMeta.ParentPageMeta;
            if (onChangedSelectingSlot != null)
                onChangedSelectingSlot();
        }
    }

    public Ins_PageDesign_PageItemMeta CurrentPageMeta
    {
        get => m_currentPageMeta;
        // Switching pages deselects the old page, clears the slot and every content selection, and
        // flags a full redraw for the next Update. Setting null clears the selection but flags no
        // redraw.
        set
        {
            if (m_currentPageMeta == value) return;
            if (m_currentPageMeta != null)
                m_currentPageMeta.IsSelected = false;
            m_currentPageMeta = value;
            SelectingSlotMeta = null;
            SetSelectedComponent(null);
            if (m_currentPageMeta != null)
            {
                m_currentPageMeta.IsSelected = true;
                m_isNeedReDrawAll = true;
            }

            if (onChangedCurrentPage != null)
                onChangedCurrentPage();
        }
    }

    /// <summary>
    /// The navigator and inspector panels are each given 300 units by insetting the widget's left
    /// and right anchors. For example, showing only the inspector gives left 0 and right -300. The
    /// page is then redrawn on the next Update.
    /// </summary>
    public void SetPanelVisibility(bool isShowNavigator, bool isShowInspector)
    {
        if (m_mainWidget == null) m_mainWidget = GetComponent<UIWidget>();
        m_mainWidget.leftAnchor.absolute = isShowNavigator ? 300 : 0;
        m_mainWidget.rightAnchor.absolute = isShowInspector ? -300 : 0;
        m_isNeedReDrawAll = true;
    }

    /// <summary>
    /// Re-applies a component type to the content meta already selected. This is used for steps,
    /// whose sub-part (preview, part list, number) is chosen by type rather than by meta.
    /// </summary>
    public void SetSelectedComponent(SelectingComponentT componentType)
    {
        SetSelectedComponent(m_currentContentMeta, componentType);
    }

    /// <summary>
    /// Central selection entry point. It ignores a repeat request and fully clears on (null, None).
    /// It selects the given meta through its typed setter, deriving the component type for non-step
    /// metas, and then nulls every typed selection whose type no longer matches.
    /// </summary>
    public void SetSelectedComponent(Ins_IPageDesign_ContentItemMeta meta,
        SelectingComponentT componentType = SelectingComponentT.None, DepthController depthController = null)
    {
        // Repeat guard. A step meta is ignored only when the type is also unchanged, so one step
        // can switch between its sub-parts. Any other meta is ignored while a real type (not None
        // or Lock) is active.
        if (m_currentContentMeta == meta)
        {
            if (meta is Ins_PageDesign_StepItemMeta)
            {
                if (m_SelectingComponentType == componentType)
                    return;
            }
            else if (m_SelectingComponentType != SelectingComponentT.Lock && m_SelectingComponentType != SelectingComponentT.None)
                return;
        }

        // Full reset. Each typed setter receives null, so each setter's own guards and
        // notifications run.
        if (meta == null && componentType == SelectingComponentT.None)
        {
            SelectingStepItemMeta = null;
            SelectingImageItemMeta = null;
            SelectingTextItemMeta = null;
            SelectingArrowItemMeta = null;
            SelectingSizeGuideItemMeta = null;
            SelectingColorGuideItemMeta = null;
            SelectingBOMItemMeta = null;
            SelectingCallOutItemMeta = null;
            SelectingCalloutArrowItemMeta = null;
            SelectingCalloutStepItemMeta = null;
            m_currentContentMeta = null;
            SelectingComponentType = SelectingComponentT.None;
            if (onChangedSelectingComponent != null)
                onChangedSelectingComponent();
            return;
        }

        // The dispatch runs only when the meta changes. For non-step metas it overwrites the
        // caller's componentType, so passing a mismatched type has no effect.
        if (m_currentContentMeta != meta)
        {
            m_currentContentMeta = meta;
            if (meta is Ins_PageDesign_StepItemMeta)
            {
                SelectingStepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            }
            else if (meta is Ins_PageDesign_CallOutItemMeta)
            {
                SelectingCallOutItemMeta = meta as Ins_PageDesign_CallOutItemMeta;
                componentType = SelectingComponentT.CallOut;
            }
            else if (meta is Ins_PageDesign_CalloutStepItemMeta)
            {
                SelectingCalloutStepItemMeta = meta as Ins_PageDesign_CalloutStepItemMeta;
                componentType = SelectingComponentT.CallOutStep;
            }
            else if (meta is Ins_PageDesign_CalloutArrowItemMeta)
            {
                SelectingCalloutArrowItemMeta = meta as Ins_PageDesign_CalloutArrowItemMeta;
                componentType = SelectingComponentT.CallOutArrow;
            }
            else if (meta is Ins_PageDesign_ImageItemMeta)
            {
                SelectingImageItemMeta = meta as Ins_PageDesign_ImageItemMeta;
                componentType = SelectingComponentT.Image;
            }
            else if (meta is Ins_PageDesign_TextItemMeta)
            {
                SelectingTextItemMeta = meta as Ins_PageDesign_TextItemMeta;
                componentType = SelectingComponentT.Text;
            }
            else if (meta is Ins_PageDesign_ArrowItemMeta)
            {
                SelectingArrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;
                componentType = SelectingComponentT.Arrow;
            }
            else if (meta is Ins_PageDesign_SizeGuideItemMeta)
            {
                SelectingSizeGuideItemMeta = meta as Ins_PageDesign_SizeGuideItemMeta;
                componentType = SelectingComponentT.SizeGuide;
            }
            else if (meta is Ins_PageDesign_ColorGuideItemMeta)
            {
                SelectingColorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
                componentType = SelectingComponentT.ColorGuide;
            }
            else if (meta is Ins_PageDesign_BOMItemMeta)
            {
                SelectingBOMItemMeta = meta as Ins_PageDesign_BOMItemMeta;
                componentType = SelectingComponentT.BOM;
            }
        }

        // Assigned through the property, so a locked page turns the type into Lock. The clean-up
        // below then drops every typed selection except the step.
        SelectingComponentType = componentType;
        // All three callout-related types keep the whole callout chain, so selecting a callout
        // arrow does not deselect its callout or callout step.
        if (m_SelectingComponentType != SelectingComponentT.CallOut &&
            m_SelectingComponentType != SelectingComponentT.CallOutArrow &&
            m_SelectingComponentType != SelectingComponentT.CallOutStep)
        {
            SelectingCallOutItemMeta = null;
            SelectingCalloutArrowItemMeta = null;
            SelectingCalloutStepItemMeta = null;
        }
        if (m_SelectingComponentType != SelectingComponentT.Image)
            SelectingImageItemMeta = null;
        if (m_SelectingComponentType != SelectingComponentT.Text)
            SelectingTextItemMeta = null;
        if (m_SelectingComponentType != SelectingComponentT.Arrow)
            SelectingArrowItemMeta = null;
        if (m_SelectingComponentType != SelectingComponentT.SizeGuide)
            SelectingSizeGuideItemMeta = null;
        if (m_SelectingComponentType != SelectingComponentT.ColorGuide)
            SelectingColorGuideItemMeta = null;
        if (m_SelectingComponentType != SelectingComponentT.BOM)
            SelectingBOMItemMeta = null;
        if (onChangedSelectingComponent != null)
            onChangedSelectingComponent();
    }

    /// <summary>
    /// Call after editing m_selectedBufferExchangeItemDataList directly, because the list itself
    /// raises no event.
    /// </summary>
    public void NotifySelectingBufferExchangeItemData()
    {
        if (onChangedSelectingBufferExchange != null)
            onChangedSelectingBufferExchange();
    }

    /// <summary>
    /// Lets other code raise onChangedSelectingStep without changing the step, for example after
    /// editing the selected step's data.
    /// </summary>
    public void NotifySelectingStepChanged()
    {
        if (onChangedSelectingStep != null)
            onChangedSelectingStep();
    }

    private void ClearSelection()
    {
        SelectingStepItemMeta = null;
    }

    /// <summary>
    /// The zoom value scales x and y equally, with z set to 0. The drag constraint is then
    /// re-applied so the resized page stays inside the visible region.
    /// </summary>
    private void HandleZoomScaleChanged()
    {
        var zoomValue = _insPageDesignZoomController.ZoomValue;
        PageItem.transform.localScale = new Vector3(zoomValue, zoomValue, 0);
        _dragObjectForPanningFromPageViewArea.ConstrainInVisibleRegion();
    }

    /// <summary>
    /// Resizes the page item and makes it visible. The page item starts hidden in getComponents, so
    /// this call is what first shows it.
    /// </summary>
    public void SetPageSize(Vector2 pageSize, Vector4 pageMargins)
    {
        PageItem.AdjustPageSize(pageSize, pageMargins);
        PageItem.gameObject.SetActive(true);
    }

    /// <summary>
    /// Only raises a flag. Update re-applies the page size on a later frame, so several size events
    /// in one frame cause a single resize.
    /// </summary>
    private void HandleScreenSizeChanged()
    {
        m_isNeedHandleScreenSizeChange = true;
    }

    /// <summary>
    /// A missing file is ignored without an error. The image bytes are stored unchanged, and no
    /// ContentRect is set here.
    /// </summary>
    public void AddImageToSelectingSlot(string filePath, bool selectAfterInsert = true)
    {
        if (!File.Exists(filePath))
            return;
        var bytes = File.ReadAllBytes(filePath);
        var itemData = new Ins_ImageItemData();
        itemData.CachedImageData = bytes;
        AddImageToSelectingSlot(itemData, selectAfterInsert);
    }

    /// <summary>
    /// Loads a texture from Resources under the InstructionMaker folder and stores it as PNG bytes.
    /// The rect keeps initialPosX and initialPosY as its position. Its size is the texture's pixel
    /// size times scale, run through ConvertUnitsFromPixelToMili. For example, a 200 by 100 pixel
    /// texture at scale 0.5 passes 100 and 50 to that converter.
    /// </summary>
    public void AddImageFromLibraryToSelectingSlot(string imageName, float scale = 1f, bool selectAfterInsert = true, float initialPosX = 0.5f, float initialPosY = 0.5f)
    {
        var itemTexture = Resources.Load<Texture2D>("InstructionMaker/" + imageName);
        byte[] bytes = itemTexture.EncodeToPNG();
        var itemData = new Ins_ImageItemData();
        itemData.CachedImageData = bytes;
        itemData.ContentRect = new Rect(initialPosX, initialPosY ,
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(itemTexture.width * scale), 
            Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(itemTexture.height * scale));
        AddImageToSelectingSlot(itemData, selectAfterInsert);
    }

    /// <summary>
    /// Inserts into SelectingSlotMeta, whose getter may fall back to the page's first slot. The
    /// depth is assigned after insertion and is one above the highest depth on the page. Callers
    /// such as batch inserts can skip selecting by passing selectAfterInsert as false.
    /// </summary>
    public void AddImageToSelectingSlot(Ins_ImageItemData imageData = null, bool selectAfterInsert = true)
    {
        if (imageData == null)
            imageData = new Ins_ImageItemData();

        var contentMeta = SelectingSlotMeta.AddContent(imageData, true);
        (contentMeta as Ins_PageDesign_ImageItemMeta).IsSelected = true;

        imageData.Depth = GetDepthForNewContent();
        if (selectAfterInsert)
            SetSelectedComponent(contentMeta, SelectingComponentT.Image);
    }

    /// <summary>
    /// Puts the new text item straight into editing mode and always selects it, so the user can
    /// start typing at once.
    /// </summary>
    public void AddTextToSelectingSlot(Ins_TextItemData textData = null)
    {
        if (textData == null)
            textData = new Ins_TextItemData();

        var contentMeta = SelectingSlotMeta.AddContent(textData, true);
        var textItemMeta = contentMeta as Ins_PageDesign_TextItemMeta;
        textItemMeta.IsEditing = true;

        textData.Depth = GetDepthForNewContent();
        SetSelectedComponent(contentMeta, SelectingComponentT.Text);
    }

    public void AddArrowToSelectingSlot(Ins_ArrowItemData arrowData = null)
    {
        if (arrowData == null)
            arrowData = new Ins_ArrowItemData();

        var contentMeta = SelectingSlotMeta.AddContent(arrowData, true);
        (contentMeta as Ins_PageDesign_ArrowItemMeta).IsSelected = true;

        arrowData.Depth = GetDepthForNewContent();
        SetSelectedComponent(contentMeta, SelectingComponentT.Arrow);
    }

    /// <summary>
    /// Opens a part-selection dialog. The size guide is created in its close callback, and only
    /// when at least one part was chosen; a null or empty result adds nothing.
    /// </summary>
    public void AddSizeGuideToSelectingPage()
    {
        Ins_PageDesign_SizeGuideSelectionDialog.Instantiate().onClose = delegate(List<LDrawPart> ret)
        {
            if (ret != null && ret.Count > 0)
            {
                var itemData = new Ins_SizeGuideItemData(ret);
                AddSizeGuideToSelectingPage(itemData);
            }
        };
    }

    /// <summary>
    /// Same insertion sequence as images: add to the selected slot, mark it selected, put it on top
    /// by depth, then select it as a SizeGuide.
    /// </summary>
    public void AddSizeGuideToSelectingPage(Ins_SizeGuideItemData itemData)
    {
        var contentMeta = SelectingSlotMeta.AddContent(itemData, true);
        (contentMeta as Ins_PageDesign_SizeGuideItemMeta).IsSelected = true;

        itemData.Depth = GetDepthForNewContent();
        SetSelectedComponent(contentMeta, SelectingComponentT.SizeGuide);
    }

    /// <summary>
    /// Same pattern as the size guide: a null or empty list from the dialog adds nothing.
    /// </summary>
    public void AddColorGuideToSelectingPage()
    {
        Ins_PageDesign_ColorGuideSelectionDialog.Instantiate().onClose =
            delegate(List<ColorGuidePartInfo> partInfoList)
            {
                if (partInfoList != null && partInfoList.Count > 0)
                {
                    var itemData = new Ins_ColorGuideItemData(partInfoList);
                    AddColorGuideToSelectingPage(itemData);
                }
            };
    }

    public void AddColorGuideToSelectingPage(Ins_ColorGuideItemData itemData)
    {
        var contentMeta = SelectingSlotMeta.AddContent(itemData, true);
        (contentMeta as Ins_PageDesign_ColorGuideItemMeta).IsSelected = true;

        itemData.Depth = GetDepthForNewContent();
        SetSelectedComponent(contentMeta, SelectingComponentT.ColorGuide);
    }

    /// <summary>
    /// The BOM data gets its ID and is registered with the BOM manager before it is added to the
    /// slot. The parts list is built after insertion, then the item is selected and placed on top.
    /// </summary>
    public void AddBOMToSelectingPage()
    {
        var itemData = new Ins_BOMItemData();
        itemData.ID = _bomManager.GenerateID;
        _bomManager.Register(itemData);
        var contentMeta = SelectingSlotMeta.AddContent(itemData, true);

        _bomManager.GetPartsList(itemData);
        var BOMItemMeta = contentMeta as Ins_PageDesign_BOMItemMeta;
        BOMItemMeta.IsSelected = true;
        
        itemData.Depth = GetDepthForNewContent();
        SetSelectedComponent(contentMeta, SelectingComponentT.BOM);
    }

    /// <summary>
    /// Scans every slot on the current page and returns one above the highest depth found among
    /// callout, image, text, arrow, size-guide, color-guide and BOM contents. Other content kinds
    /// are not matched by any branch. For example, depths 2, 5 and 3 give 6, and a page with no
    /// such content gives 1.
    /// </summary>
    private int GetDepthForNewContent()
    {
        var value = 0;
        var maxDepth = 0;
        foreach (var slot in CurrentPageMeta.SlotMetaList)
        foreach (var content in slot.Contents.ContentsList)
        {
            if (content is Ins_PageDesign_CallOutItemMeta)
            {
                value = (content as Ins_PageDesign_CallOutItemMeta).ItemData.Depth;
            }
            else if (content is Ins_PageDesign_ImageItemMeta)
            {
                value = (content as Ins_PageDesign_ImageItemMeta).ItemData.Depth;
            }
            else if (content is Ins_PageDesign_TextItemMeta)
            {
                value = (content as Ins_PageDesign_TextItemMeta).ItemData.Depth;
            }

            else if (content is Ins_PageDesign_ArrowItemMeta)
            {
                value = (content as Ins_PageDesign_ArrowItemMeta).ItemData.Depth;
            }
            else if (content is Ins_PageDesign_SizeGuideItemMeta)
            {
                value = (content as Ins_PageDesign_SizeGuideItemMeta).ItemData.Depth;
            }
            else if (content is Ins_PageDesign_ColorGuideItemMeta)
            {
                value = (content as Ins_PageDesign_ColorGuideItemMeta).ItemData.Depth;
            }
            else if (content is Ins_PageDesign_BOMItemMeta)
            {
                value = (content as Ins_PageDesign_BOMItemMeta).ItemData.Depth;
            }

            // maxDepth starts at 0, so negative depths never lower the result below 1.
            if (value > maxDepth)
                maxDepth = value;
        }

        maxDepth++;
        return maxDepth;
    }

    /// <summary>
    /// Does nothing until a page is selected. It sizes the page in pixels from the loaded file's
    /// page setup, binds the page item to the current page meta and shows its page number.
    /// </summary>
    private void RedrawAll()
    {
        if (m_currentPageMeta == null)
            return;

        var data = _loadedFileService.LoadedFile.InsData.PageSetupData;
        SetPageSize(data.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels),
            data.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels));
        PageItem.ItemMeta = m_currentPageMeta;

        PageItem.PageNumber(m_currentPageMeta.PageNum);
    }

    /// <summary>
    /// Moves the lock subscription from the old page to the page now chosen in the page-card list.
    /// It then applies the new page's lock state at once instead of waiting for a lock event.
    /// </summary>
    public void HandleCurrentPageChanged()
    {
        if (CurrentPageMeta != null)
            CurrentPageMeta.onLockChanged -= HandlePageLockStateChanged;
        // Reading CurrentPageMeta again after this assignment means the subscription below goes to
        // the new page.
        CurrentPageMeta = Ins_PageDesign_PageCardList.Current.CurrentPageCardMeta.PageItemMeta;
        SelectingStepItemMeta = null;
        if (CurrentPageMeta != null)
            CurrentPageMeta.onLockChanged += HandlePageLockStateChanged;
        HandlePageLockStateChanged();
    }

    /// <summary>
    /// A locked page selects Lock (clearing all content selection) and shows the shadow overlay. An
    /// unlocked page hides the overlay and clears the selection to None.
    /// </summary>
    private void HandlePageLockStateChanged()
    {
        if (CurrentPageMeta != null && CurrentPageMeta.PageData.IsLocked)
        {
            SetSelectedComponent(null, SelectingComponentT.Lock);
            m_GameObject_Shadow.SetActive(true);
        }
        else
        {
            m_GameObject_Shadow.SetActive(false);
            SetSelectedComponent(null, SelectingComponentT.None);
        }
    }

    /// <summary>
    /// Builds the page item through the injected factory under the page panel, centered on this
    /// widget at unit scale. It stays hidden until SetPageSize. The drag target and both panning
    /// overlays are wired to it here, so this must run before any zoom or scroll handling.
    /// </summary>
    private void getComponents()
    {
        var obj = _pageItemPrefabFactory.Create(_pageItemPrefab).gameObject;
        obj.transform.SetParent(_panelForPageItem.transform);
        obj.transform.localPosition = GetComponent<UIWidget>().localCenter;
        obj.transform.localScale = Vector3.one;

        PageItem = obj.GetComponent<Ins_PageDesign_PageItem>();
        _overlayPanelForPanningFromPageItem = PageItem.GetComponent<OverlayPanelForPanning>();
        PageItem.gameObject.SetActive(false);

        _dragObjectForPanningFromPageViewArea.target = obj.transform;

        _overlayPanelForPanningFromPageItem.onHover += HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageItem.onPress += HandlePressOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageViewArea.onHover += HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageViewArea.onPress += HandlePressOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageItem.PopupListRoot.onSelectMenuItem +=
            HandleSelectMenuItemForPanning;
        _overlayPanelForPanningFromPageViewArea.PopupListRoot.onSelectMenuItem +=
            HandleSelectMenuItemForPanning;
    }

    /// <summary>
    /// Matches the menu entry by its exact OriginalText, so renaming that entry stops it from
    /// resetting the zoom to 1.
    /// </summary>
    private void HandleSelectMenuItemForPanning(SBMenuItem item)
    {
        if (item.OriginalText == "Zoom to 100%")
        {
            _insPageDesignZoomController.TrySetZoomValue(1f);
        }
    }

    /// <summary>
    /// Both panning overlays are active only in Hand tool mode, so in other modes clicks reach the
    /// page content instead of starting a pan.
    /// </summary>
    private void HandleChangeToolMode()
    {
        _overlayPanelForPanningFromPageItem.SetActive(_preferences.BelleMexConfig.ToolMode == ToolModeT.Hand);
        _overlayPanelForPanningFromPageViewArea.SetActive(_preferences.BelleMexConfig.ToolMode == ToolModeT.Hand);
    }

    /// <summary>
    /// Each subscription here has a matching removal in OnDestroy; keep the two lists in step when
    /// adding handlers.
    /// </summary>
    private void initEventHandler()
    {
        _preferences.onScreenSizeChanged += HandleScreenSizeChanged;
        _preferences.BelleMexConfig.onChangedToolMode += HandleChangeToolMode;
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard += HandleCurrentPageChanged;
        Ins_PageDesign_PageCardList.onChangedMultipleSelection += UpdatePageStackedEffects;

        _insPageDesignZoomController.ZoomValueChanged += HandleZoomScaleChanged;
        UICamera.onScroll += HandleMouseScroll;
    }

    /// <summary>
    /// Zooms around the mouse cursor. The zoom changes only when the scrolled object lies under
    /// this view in the hierarchy. The page's screen offset from the cursor is then scaled by the
    /// zoom ratio, which keeps the point under the cursor fixed. For example, offset (100, -40) at
    /// zoom 1.0, one scroll unit with factor 0.2 gives zoom 1.2 and offset (120, -48).
    /// </summary>
    private void HandleMouseScroll(GameObject obj, float delta)
    {
        if (_camera == null)return;
        var offset = _camera.WorldToScreenPoint(PageItem.transform.position) - Input.mousePosition;
        var currentZoomValue = _insPageDesignZoomController.ZoomValue;
        
        // Walks up from the scrolled object and stops at the first match, so scrolling over other
        // panels leaves the zoom alone; the ratio is then 1 and the page keeps its place.
        for (var t = obj.transform; t.parent != null; t = t.parent)
            if (t == transform)
            {
                _insPageDesignZoomController.TrySetZoomValue(_insPageDesignZoomController.ZoomValue + (delta * ZoomFactor));
                break;
            }
        var newZoomValue = _insPageDesignZoomController.ZoomValue;
        var newOffset = offset * newZoomValue / currentZoomValue;
        var newPos = _camera.ScreenToWorldPoint(newOffset + Input.mousePosition);
        
        if(PageItem != null)
            PageItem.transform.position = newPos;

        _dragObjectForPanningFromPageViewArea.ConstrainInVisibleRegion();
    }

    /// <summary>
    /// While the cursor is over either panning overlay, this view asks for the dedicated cursor,
    /// and it releases it when the cursor leaves.
    /// </summary>
    private void HandleHoverOnOverlayPanelsForPanning(bool isOver)
    {
        MouseCursorManager.Current.SubscribeToUseDedicatedCursor(isOver, this);
    }

    /// <summary>
    /// Shows the grabbing hand while pressed and the open hand on release.
    /// </summary>
    private void HandlePressOnOverlayPanelsForPanning(bool isOver)
    {
        MouseCursorManager.Current.UpdateState(isOver
            ? MouseCursorManager.MouseState.Hand_Grab
            : MouseCursorManager.MouseState.Hand_Default);
    }

    /// <summary>
    /// A click that reaches this object itself, not a content item, clears the content selection.
    /// </summary>
    private void OnClick()
    {
        SetSelectedComponent(null, SelectingComponentT.None);
    }

    /// <summary>
    /// Removes the handlers added in initEventHandler and getComponents. The cursor manager is
    /// checked for null because it may already be gone during teardown.
    /// </summary>
    private void OnDestroy()
    {
        _preferences.onScreenSizeChanged -= HandleScreenSizeChanged;
        _preferences.BelleMexConfig.onChangedToolMode -= HandleChangeToolMode;
        Ins_PageDesign_PageCardList.onChangedCurrentPageCard -= HandleCurrentPageChanged;
        Ins_PageDesign_PageCardList.onChangedMultipleSelection -= UpdatePageStackedEffects;
        _insPageDesignZoomController.ZoomValueChanged -= HandleZoomScaleChanged;

        _overlayPanelForPanningFromPageItem.onHover -= HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageItem.onPress -= HandlePressOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageViewArea.onHover -= HandleHoverOnOverlayPanelsForPanning;
        _overlayPanelForPanningFromPageViewArea.onPress -= HandlePressOnOverlayPanelsForPanning;

        if (MouseCursorManager.Current != null)
            MouseCursorManager.Current.SubscribeToUseDedicatedCursor(false, this);

        UICamera.onScroll -= HandleMouseScroll;
    }

    /// <summary>
    /// Clears any selection first, then builds the page item, then subscribes. Current is published
    /// last, so other code sees a fully wired view.
    /// </summary>
    private void Start()
    {
        SetSelectedComponent(null);
        SelectionManager.Instance.clearSelection();

        // Set self-references
        getComponents();

        // Event Handlers
        initEventHandler();
        Current = this;
    }

    /// <summary>
    /// The first call after Start only sets m_isStarted. Flags are cleared before their work runs,
    /// so a flag raised during that work is handled on the next frame.
    /// </summary>
    private void Update()
    {
        if (!m_isStarted)
        {
            m_isStarted = true;
            return;
        }

        if (m_isNeedReDrawAll)
        {
            m_isNeedReDrawAll = false;
            RedrawAll();
        }

        if (m_isNeedHandleScreenSizeChange)
        {
            m_isNeedHandleScreenSizeChange = false;
            var data = _loadedFileService.LoadedFile.InsData.PageSetupData;
            SetPageSize(data.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels),
                data.GetMargins(Ins_StyleHelper.LengthUnitT.Pixels));
        }
    }

    /// <summary>
    /// Called by Zenject before Start, so the services are ready when Start wires the handlers. The
    /// BelleMex argument is accepted but not stored.
    /// </summary>
    [Inject]
    public void Init(Ins_PageDesign_PageItem_Factory pageItemFactory, BOMManager bomManager, BelleMex belleMex,
        Ins_PageDesignZoomController insPageDesignZoomController, Preferences preferences, ILoadedFileService loadedFileService)
    {
        // The BelleMex argument is not kept; only these five services are stored.
        _pageItemPrefabFactory = pageItemFactory;
        _bomManager = bomManager;
        _loadedFileService = loadedFileService;
        _insPageDesignZoomController = insPageDesignZoomController;
        _preferences = preferences;
    }

    /// <summary>
    /// Forwarded only while the page item is active. Before the first SetPageSize the page item is
    /// hidden, so stacked-page effects from multiple selection are skipped.
    /// </summary>
    public void UpdatePageStackedEffects(ref List<Ins_PageDesign_PageCardItemMeta> selectedPageCardItemMetas)
    {
        if (PageItem.gameObject.activeSelf)
            PageItem.UpdatePageStackedEffects(ref selectedPageCardItemMetas);
    }
}
