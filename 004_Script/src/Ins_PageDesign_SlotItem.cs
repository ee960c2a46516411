/*
 * Shows one slot of an instruction page and keeps its spawned content objects in step with an
 * Ins_PageDesign_SlotItemMeta. Events from the meta and its step data only raise dirty flags, and
 * Update consumes them each frame: a full rebuild through UpdateContents, a forwarded step layout
 * change, or adding and destroying buffer-exchange arrows one at a time. AddContents builds each
 * kind of content through the factories injected by Zenject. A static reference keeps at most one
 * slot highlighted, and two helpers convert between widget positions and slot-relative fractions.
 */
using UnityEngine;
using Zenject;
using System.Collections.Generic;

public class Ins_PageDesign_SlotItem : MonoBehaviour
{
    #region members

    /// <summary>
    /// Shared by every slot so that turning on one highlight can turn off the previous one; null
    /// when no slot is highlighted.
    /// </summary>
    private static Ins_PageDesign_SlotItem LastHighlightSlot;
    [SerializeField, Tooltip ("Prefab for Arrow Item on Instruction Page Design")]
    GameObject _arrowItemPrefab;
    [SerializeField, Tooltip ("Prefab for BOM Item on Instruction Page Design")]
    GameObject _bomItemPrefab;
    [SerializeField, Tooltip ("Prefab for Color Guide Item on Instruction Page Design")]
    GameObject _colorGuideItemPrefab;
    [SerializeField, Tooltip ("Prefab for Image Item on Instruction Page Design")]
    GameObject _imageItemPrefab;
    [SerializeField, Tooltip ("Prefab for Size Guide Item on Instruction Page Design")]
    GameObject _sizeGuideItemPrefab;
    /// <summary>
    /// Context menu for the slot area; Start subscribes to its item selection to run the two align
    /// commands.
    /// </summary>
    [SerializeField]
    public SBPopupListRoot _slotAreaPopUpListRoot;
    [SerializeField, Tooltip ("Prefab for Step Item on Instruction Page Design")]
    GameObject _stepItemPrefab;
    [SerializeField, Tooltip ("Prefab for Text Item on Instruction Page Design")]
    GameObject _textItemPrefab;
    /// <summary>
    /// Parent of the step item only; UpdateContents clears it with NGUITools.DestroyChildren, so
    /// anything else placed here is lost on every rebuild.
    /// </summary>
    public GameObject m_Container;
    /// <summary>
    /// Object toggled by the Highlight setter.
    /// </summary>
    public GameObject m_HighlightGO;

    bool m_IsNeedUpdateBufferExchangeArrows = false;
    bool m_IsNeedUpdateStepLayout = false;

    Ins_PageDesign_SlotItemMeta m_slotMeta;
    /// <summary>
    /// Maps each shown buffer exchange to its arrow object so Update can tell whether an arrow
    /// already exists and destroy exactly that one when it should no longer show.
    /// </summary>
    Dictionary<Ins_BufferExchangeItemData, GameObject> m_BufferExchangeDataToGameObjectDic = new Dictionary<Ins_BufferExchangeItemData, GameObject> ();
    /// <summary>
    /// Items parented under the page's SlotContainer rather than m_Container, which DestroyChildren
    /// does not reach, so they are kept here to be destroyed by hand.
    /// </summary>
    HashSet<GameObject> m_insertedItemSet = new HashSet<GameObject>();

    Ins_PageDesign_StepItem_Factory _stepItemPrefabFactory;
    Ins_PageDesign_TextItem_Factory _textItemPrefabFactory;
    Ins_PageDesign_ImageItem_Factory _imageItemPrefabFactory;
    Ins_PageDesign_ArrowItem_Factory _arrowItemPrefabFactory;
    Ins_PageDesign_SizeGuideItem_Factory _sizeGuideItemPrefabFactory;
    Ins_PageDesign_ColorGuideItem_Factory _colorGuideItemPrefabFactory;
    Ins_PageDesign_BOMItem_Factory _bomItemPrefabFactory;

    BelleMexWrapper _belleMexWrapper;
    #endregion members
    #region properties

    /// <summary>
    /// Copied to every content item that AddContents creates.
    /// </summary>
    public bool IsForRendering { get; set; }

    /// <summary>
    /// Passed on to every created item, the step item through SetComponentScale and the others
    /// through their ComponentScale property.
    /// </summary>
    public int ComponentScale { get; set; }

    public Ins_PageDesign_PageItem ParentPageItem { get; set; }

    public Ins_PageDesign_SlotItemMeta SlotMeta {
        get{ return m_slotMeta; }
        set
        {
            // Reassigning the same meta is ignored, so handlers are never attached twice.
            // Otherwise the old meta's handlers come off before the new ones go on, and a full
            // rebuild is queued.
            if (m_slotMeta == value) return;
            RemoveEventHander ();
            m_slotMeta = value;
            AddEventHandler ();
            IsNeedUpdateAll = true;
        }
    }

    /// <summary>
    /// Starts true so the first Start or Update after a meta is assigned builds the contents.
    /// </summary>
    bool m_IsNeedUpdateAll = true;
    public bool IsNeedUpdateAll{
        get{ return m_IsNeedUpdateAll;}
        set{ m_IsNeedUpdateAll = value;}
    }

    public bool IsNeedUpdateStepLayout{
        get{ return m_IsNeedUpdateStepLayout;}
        set{ m_IsNeedUpdateStepLayout = value;}
    }

    public bool IsNeedUpdateBufferExchangeArrows{
        get{ return m_IsNeedUpdateBufferExchangeArrows;}
        set{ m_IsNeedUpdateBufferExchangeArrows = value;}
    }

    /// <summary>
    /// Cleared by UpdateContents; the selection handler raises it.
    /// </summary>
    public bool IsNeedUpdateSelectionState{ get; set;}

    /// <summary>
    /// Set only when AddContents handles step content, and kept until another step item is added;
    /// the align menu and the step layout forwarding in Update read it.
    /// </summary>
    private Ins_PageDesign_StepItemMeta StepItemMeta { get; set; }

    #endregion properties
    #region public methods

    /// <summary>
    /// Add this eventHandler to SlotItemMeta class.
    /// </summary>
    void AddEventHandler()
    {
        // A slot with no meta has nothing to listen to, which also lets the SlotMeta setter call
        // this right after setting null.
        if (m_slotMeta == null)
        {
            return;
        }
        m_slotMeta.onChanged += HandleChanged;
        m_slotMeta.onStepLayoutChanged += HandleStepLayoutChanged;
        m_slotMeta.onSelectionStateChanged += HandleChangedSelectionState;

        // Subscribes to the step data that is current at this moment; if the slot data's
        // StepItemData is later replaced, this handler stays on the old object.
        if (m_slotMeta.SlotData.StepItemData != null)
        {
            m_slotMeta.SlotData.StepItemData.onBufferExchangeStateChanged += HandleBufferExchangeStateChanged;
        }
    }

    void RemoveEventHander()
    {
        if (m_slotMeta == null) return;
        m_slotMeta.onChanged -= HandleChanged;
        m_slotMeta.onStepLayoutChanged -= HandleStepLayoutChanged;
        m_slotMeta.onSelectionStateChanged -= HandleChangedSelectionState;

        if (m_slotMeta.SlotData.StepItemData != null)
        {
            m_slotMeta.SlotData.StepItemData.onBufferExchangeStateChanged -= HandleBufferExchangeStateChanged;
        }
    }

    /// <summary>
    /// These handlers do no work themselves; they only raise flags for the next Update, so several
    /// events in one frame cause one rebuild.
    /// </summary>
    void HandleChanged()
    {
        IsNeedUpdateAll = true;
    }

    void HandleStepLayoutChanged()
    {
        IsNeedUpdateStepLayout = true;
    }

    void HandleChangedSelectionState()
    {
        IsNeedUpdateSelectionState = true;
    }

    void HandleBufferExchangeStateChanged()
    {
        IsNeedUpdateBufferExchangeArrows = true;
    }

    /// <summary>
    /// Full rebuild: clears the flags and the arrow map, destroys both groups of spawned objects,
    /// then adds one item per content meta in list order. Step items add their own arrows, so the
    /// arrow map is refilled as a side effect.
    /// </summary>
    public void UpdateContents()
    {
        IsNeedUpdateAll = false;
        IsNeedUpdateSelectionState = false;

        m_BufferExchangeDataToGameObjectDic.Clear();

        // Destroy is deferred until the end of the frame, so old and new children briefly exist
        // together.
        NGUITools.DestroyChildren(m_Container.transform);
        DestroyInsertedItems();    
        // SlotMeta must be set here; Start and Update only call this after checking it.
        foreach (var contentMeta in SlotMeta.Contents.ContentsList)
        {
            AddContents (contentMeta);
        }
    }

    void DestroyInsertedItems()
    {
        foreach (var item in m_insertedItemSet)
        {
            Destroy(item);
        }
    }

    /// <summary>
    /// Clicking the slot makes its meta the selected slot of the current page view and clears any
    /// selected component.
    /// </summary>
    void OnClick()
    {
        Ins_PageDesign_PageView.Current.SelectingSlotMeta = this.SlotMeta;

        Ins_PageDesign_PageView.Current.SetSelectedComponent (null, Ins_PageDesign_PageView.SelectingComponentT.None, null);
    }

    /// <summary>
    /// Creates, parents, sizes and wires the object for one content meta and returns it, or null
    /// when the meta matches none of the branches. The step branch calls this again for each arrow
    /// it needs.
    /// </summary>
    public GameObject AddContents(Ins_IPageDesign_ContentItemMeta meta)
    {
        GameObject insertedItem = null;
        if (meta is Ins_PageDesign_StepItemMeta)
        {
            var stepItem = _stepItemPrefabFactory.Create (_stepItemPrefab);
            insertedItem = stepItem.gameObject;
            insertedItem.transform.SetParent(m_Container.transform);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);

            var stepItemComponent = stepItem;
            stepItemComponent.ParentSlot = this;
            stepItemComponent.StepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            stepItemComponent.IsForRendering = IsForRendering;
            stepItemComponent.SetComponentScale(ComponentScale);
            this.StepItemMeta = meta as Ins_PageDesign_StepItemMeta;
            var insertedItemWidget = insertedItem.GetComponent<UIWidget> ();
            // Rect offsets are fractions of the slot. With a slot 400 wide, xMin 0.1 and xMax 0.2,
            // the item starts at x = 40 and is 400 × 0.7 = 280 wide; the y offsets work the same
            // way against SlotHeight.
            insertedItemWidget.SetRect (StepItemMeta.CachedStepItemData.m_rectOffset.xMin * SlotWidth, StepItemMeta.CachedStepItemData.m_rectOffset.yMin * SlotHeight, 
                SlotWidth * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.xMin - StepItemMeta.CachedStepItemData.m_rectOffset.xMax), 
                SlotHeight * (1 - StepItemMeta.CachedStepItemData.m_rectOffset.yMin - StepItemMeta.CachedStepItemData.m_rectOffset.yMax));

            // Only exchanges that are both activated and set to show an arrow get an arrow item;
            // the returned object is recorded so Update can remove it later.
            foreach (var item in (meta as Ins_PageDesign_StepItemMeta).CachedStepItemData.m_BufferExchanges)
            {
                if (item.IsActivated && item.IsShowArrow)
                {
                    // Dictionary.Add throws if the same exchange data is already a key, so one
                    // exchange must not appear twice among the step and its callouts.
                    this.m_BufferExchangeDataToGameObjectDic.Add(item, 
                        AddContents(new Ins_PageDesign_ArrowItemMeta(item.ArrowItemData, this.SlotMeta)  ));
                }
            }

            // Exchanges of steps nested inside callouts get arrows in this slot too, and land in
            // the same map as the top-level ones.
            foreach (var callout in (meta as Ins_PageDesign_StepItemMeta).CachedStepItemData.GetCallouts())
            {                
                foreach (var item in callout.GetCalloutStepDataList())
                {
                    foreach (Ins_BufferExchangeItemData itemNested in item.StepItemData.m_BufferExchanges)
                    {
                        if (itemNested.IsActivated && itemNested.IsShowArrow)
                        {
                            this.m_BufferExchangeDataToGameObjectDic.Add (itemNested, 
                                AddContents (new Ins_PageDesign_ArrowItemMeta (itemNested.ArrowItemData, this.SlotMeta))); 
                        }
                    }
                }
            }
        }
        else if (meta is Ins_PageDesign_ImageItemMeta)
        {
            insertedItem = _imageItemPrefabFactory.Create (_imageItemPrefab).gameObject;
            // Unlike the step item, this is placed on the page's slot container and stretched over
            // the whole page canvas, so positions inside it are page-wide.
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            insertedItem.GetComponent<UIWidget>().SetRect(
                0, 0,
                ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            var imageItem = insertedItem.GetComponent<Ins_PageDesign_ImageItem>();
            imageItem.ParentSlot = this;
            imageItem.ItemMeta = meta as Ins_PageDesign_ImageItemMeta;
            imageItem.IsForRendering = IsForRendering;
            imageItem.ComponentScale = ComponentScale;
            // Tracked so DestroyInsertedItems can reach it, because DestroyChildren on m_Container
            // does not.
            this.m_insertedItemSet.Add(insertedItem);
            // Links the item's depth ordering to the parent page's depth root.
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;

        }
        else if (meta is Ins_PageDesign_TextItemMeta)
        {
            Ins_PageDesign_TextItemMeta textItemMeta = meta as Ins_PageDesign_TextItemMeta;
            insertedItem = _textItemPrefabFactory.Create (_textItemPrefab).gameObject;
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            insertedItem.GetComponent<UIWidget>().SetRect(
                0, 0,
                ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            var textItem = insertedItem.GetComponent<Ins_PageDesign_TextItem>();
            textItem.ParentSlot = this;
            textItem.ItemMeta = textItemMeta;
            textItem.IsForRendering = IsForRendering;
            textItem.ComponentScale = ComponentScale;
            // Only the text item is told to refresh right after setup.
            textItem.UpdateAll();
            this.m_insertedItemSet.Add(insertedItem);
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if (meta is Ins_PageDesign_ArrowItemMeta)
        {
            Ins_PageDesign_ArrowItemMeta arrowItemMeta = meta as Ins_PageDesign_ArrowItemMeta;

            insertedItem = _arrowItemPrefabFactory.Create (_arrowItemPrefab).gameObject;
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            insertedItem.GetComponent<UIWidget>().SetRect(
                0, 0,
                ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            var arrowItem = insertedItem.GetComponent<Ins_PageDesign_ArrowItem>();
            arrowItem.ParentSlot = this;
            arrowItem.ItemMeta = arrowItemMeta;
            arrowItem.IsForRendering = IsForRendering;
            arrowItem.ComponentScale = ComponentScale;
            this.m_insertedItemSet.Add(insertedItem);
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if (meta is Ins_PageDesign_SizeGuideItemMeta)
        {
            Ins_PageDesign_SizeGuideItemMeta sizeGuideItemMeta = meta as Ins_PageDesign_SizeGuideItemMeta;
            insertedItem = _sizeGuideItemPrefabFactory.Create (_sizeGuideItemPrefab).gameObject;
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            insertedItem.GetComponent<UIWidget>().SetRect(
                0, 0,
                ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            var sizeGuideItem = insertedItem.GetComponent<Ins_PageDesign_SizeGuideItem>();
            sizeGuideItem.ParentSlot = this;
            sizeGuideItem.ItemMeta = sizeGuideItemMeta;
            sizeGuideItem.IsForRendering = IsForRendering;
            sizeGuideItem.ComponentScale = ComponentScale;
            this.m_insertedItemSet.Add(insertedItem);
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if (meta is  Ins_PageDesign_ColorGuideItemMeta)
        {
            Ins_PageDesign_ColorGuideItemMeta colorGuideItemMeta = meta as Ins_PageDesign_ColorGuideItemMeta;
            insertedItem = _colorGuideItemPrefabFactory.Create (_colorGuideItemPrefab).gameObject;
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            insertedItem.GetComponent<UIWidget>().SetRect(
                0, 0,
                ParentPageItem.PageCanvasWidth, ParentPageItem.PageCanvasHeight);
            var colorGuideItem = insertedItem.GetComponent<Ins_PageDesign_ColorGuideItem>();
            colorGuideItem.ParentSlot = this;
            colorGuideItem.ItemMeta = colorGuideItemMeta;
            colorGuideItem.IsForRendering = IsForRendering;
            colorGuideItem.ComponentScale = ComponentScale;
            this.m_insertedItemSet.Add(insertedItem);
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }
        else if(meta is Ins_PageDesign_BOMItemMeta)
        {
            insertedItem = _bomItemPrefabFactory.Create (_bomItemPrefab).gameObject;
            insertedItem.transform.SetParent(ParentPageItem.SlotContainer);
            insertedItem.transform.localScale = Vector3.one;
            insertedItem.SetActive(true);
            // The BOM item gets the parent page instead of a parent slot and is not given the
            // full-canvas rect the other kinds get.
            var bomItem = insertedItem.GetComponent<Ins_PageDesign_BOMItem>();
            
            bomItem.ItemMeta = meta as Ins_PageDesign_BOMItemMeta;
            bomItem.IsForRendering = IsForRendering;
            bomItem.ParentPageItem = this.ParentPageItem;
            bomItem.ComponentScale = this.ComponentScale;
            var uiDragObj = insertedItem.GetComponent<UIDragObject>();
            // Clears the drag bounds so the item can be dragged without being clamped to a
            // rectangle.
            uiDragObj.contentRect = null;
            this.m_insertedItemSet.Add(insertedItem);
            insertedItem.GetComponent<DepthController>().DepthControlRoot = this.ParentPageItem.DepthRoot;
        }

        // Callers that store the result, such as the arrow map, must cope with null for an unknown
        // meta type.
        return insertedItem;
    }

    /// <summary>
    /// Builds the contents once if a meta was assigned before the object started, then wires the
    /// context menu.
    /// </summary>
    void Start()
    {
        if (SlotMeta != null && IsNeedUpdateAll)
        {
            UpdateContents();
        }


        // The handler captures this slot and reads StepItemMeta when the menu item is picked, so
        // it only works once a step item has been added.
        _slotAreaPopUpListRoot.onSelectMenuItem += delegate (SBMenuItem item) 
        {
            string text =  item.OriginalText;
            // Matches the menu item's original text exactly; any other label does nothing.
            switch (text)
            {
            case "Align to Previous Step Image": 
                {

                    // Moves the step preview by an offset that snaps it to the previous step's
                    // image position.
                    _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview(this.StepItemMeta.CachedStepItemData, 
                        Script.InstructionMaker.Ins_PageDesign_StepPreviewUtility.GetSnapToPrevStepTargetPosOffset(StepItemMeta, null), true, true);
                    break;
                }
            case "Align to Current Step Center" :
                {
                    // Same move, with an offset that centres the preview in the current step using
                    // the slot's ComponentScale.
                    _belleMexWrapper.Ins_PageDesign_StepItem_MoveStepPreview (this.StepItemMeta.CachedStepItemData, 
                        Script.InstructionMaker.Ins_PageDesign_StepPreviewUtility.GetSnapToCenterTargetPosOffset (StepItemMeta, ComponentScale, null), true, true);
                    break;
                }

            }
        };
    }

    /// <summary>
    /// Detaches from the meta so its events no longer reach a destroyed object, and removes the
    /// items that live outside this object's hierarchy.
    /// </summary>
    void OnDestroy()
    {
        RemoveEventHander();

        DestroyInsertedItems();
    }

    /// <summary>
    /// Runs the queued work in a fixed order: full rebuild, then step layout, then arrows. A
    /// rebuild also drops a pending layout flag, because the rebuilt contents are laid out from
    /// scratch.
    /// </summary>
    void Update()
    {
        if (SlotMeta == null)
        {
            return;
        }

        if (IsNeedUpdateAll)
        {
            m_IsNeedUpdateStepLayout = false;
            UpdateContents();
        }

        // Forwards the layout change to the step meta, which is null when the slot holds no step
        // content.
        if (IsNeedUpdateStepLayout)
        {
            m_IsNeedUpdateStepLayout = false;
            if (StepItemMeta != null)
            {
                StepItemMeta.NotifyChangedStepLayout();
            }
        }

        // Reconciles arrows one by one instead of rebuilding everything. Only the slot's own step
        // exchanges are checked here; callout arrows are handled only during a full rebuild.
        if (IsNeedUpdateBufferExchangeArrows)
        {
            IsNeedUpdateBufferExchangeArrows = false;
            if (m_slotMeta.SlotData.StepItemData != null)
            {

                GameObject insertedArrowItem = null;

                foreach (Ins_BufferExchangeItemData taskExchandeItemData in m_slotMeta.SlotData.StepItemData.m_BufferExchanges)
                {
                    // TryGetValue sets the out value to null when the exchange has no arrow yet,
                    // which the checks below depend on.
                    m_BufferExchangeDataToGameObjectDic.TryGetValue (taskExchandeItemData, out insertedArrowItem);

                    // Shown but without an arrow: create one and record it.
                    if (taskExchandeItemData.IsActivated && taskExchandeItemData.IsShowArrow && insertedArrowItem == null)
                    {
                        this.m_BufferExchangeDataToGameObjectDic.Add(taskExchandeItemData, 
                            AddContents (new Ins_PageDesign_ArrowItemMeta(taskExchandeItemData.ArrowItemData, this.SlotMeta)));
                    }
                    else if(!taskExchandeItemData.IsActivated || !taskExchandeItemData.IsShowArrow)
                    {
                        // Hidden or deactivated while an arrow exists: destroy it at once and
                        // forget it, so a later toggle back creates a fresh one.
                        if (insertedArrowItem != null){
                            DestroyImmediate(insertedArrowItem);
                            m_BufferExchangeDataToGameObjectDic.Remove (taskExchandeItemData);
                        }
                    }
                }
            }
        }

        
    }

    /// <summary>
    /// Converts a widget's local position to its top-left corner as a fraction of the slot. A
    /// 100×50 widget with pivot offset (0.5, 0.5) at (200, -100) has its corner at (150, -75); in a
    /// 400×300 slot that gives (0.375, -0.25).
    /// </summary>
    public Vector2 GetComponentSlotPosition(UIWidget widget)
    {
        Vector3 componentLocalPosInSlot = widget.transform.localPosition + new Vector3(-widget.width * widget.pivotOffset.x, widget.height * (1 - widget.pivotOffset.y), 0);
        Vector2 slotPosition = new Vector2(componentLocalPosInSlot.x / SlotWidth, componentLocalPosInSlot.y / SlotHeight);
        return slotPosition;
    }

    /// <summary>
    /// Inverse of GetComponentSlotPosition. With the same widget, (0.375, -0.25) gives x = 150 + 50
    /// = 200 and y = -75 - 25 = -100.
    /// </summary>
    public Vector2 GetComponentLocalPosition(UIWidget widget, Vector2 slotPosition)
    {
        Vector2 pivotOffset = widget.pivotOffset;
        Vector2 localPosition = new Vector2(slotPosition.x * SlotWidth + widget.width * pivotOffset.x, slotPosition.y * SlotHeight - widget.height * (1-pivotOffset.y) );
        return localPosition;
    }

    /// <summary>
    /// Zenject calls this with the factories and the wrapper; AddContents and the menu handler
    /// cannot run before it.
    /// </summary>
    [Inject]
    public void Init(
        Ins_PageDesign_StepItem_Factory stepItemPrefabFactory,
        Ins_PageDesign_TextItem_Factory textItemPrefabFactory,
        Ins_PageDesign_ImageItem_Factory imageItemPrefabFactory,
        Ins_PageDesign_ArrowItem_Factory arrowItemPrefabFactory,
        Ins_PageDesign_SizeGuideItem_Factory sizeGuideItemPrefabFactory,
        Ins_PageDesign_ColorGuideItem_Factory colorGuideItemPrefabFactory,
        Ins_PageDesign_BOMItem_Factory bomItemPrefabFactory,
        BelleMexWrapper belleMexWrapper
    )
    {
        _stepItemPrefabFactory = stepItemPrefabFactory;
        _textItemPrefabFactory = textItemPrefabFactory;
        _imageItemPrefabFactory = imageItemPrefabFactory;
        _arrowItemPrefabFactory = arrowItemPrefabFactory;
        _sizeGuideItemPrefabFactory = sizeGuideItemPrefabFactory;
        _colorGuideItemPrefabFactory = colorGuideItemPrefabFactory;
        _bomItemPrefabFactory = bomItemPrefabFactory;
        _belleMexWrapper = belleMexWrapper;
    }

    /// <summary>
    /// Write-only; at most one slot is highlighted at a time.
    /// </summary>
    public bool Highlight
    {
        set
        {
            if (value)
            {
                // Turning on the slot that is already highlighted does nothing.
                if (LastHighlightSlot == this) return;
                if (LastHighlightSlot != null)
                {
                    // In this nested call the other slot is LastHighlightSlot, so it just hides
                    // its own highlight and clears the static before this slot takes over.
                    LastHighlightSlot.Highlight = false;
                }
                m_HighlightGO.SetActive(value);
                LastHighlightSlot = this;

            }
            else
            {
                // Turning off a slot that is not the highlighted one also turns off the one that
                // is, so false always leaves no slot highlighted.
                if (LastHighlightSlot != null && LastHighlightSlot != this)
                {
                    LastHighlightSlot.Highlight = false;
                }
                m_HighlightGO.SetActive(value);
                LastHighlightSlot = null;

            }
          
        }
    }

    /// <summary>
    /// Reads the slot's UIWidget on every access, so sizes follow any resize of the widget.
    /// </summary>
    public int SlotWidth { get { return GetComponent<UIWidget>().width; } }

    public int SlotHeight { get { return GetComponent<UIWidget>().height; } }
    #endregion public methods
}
