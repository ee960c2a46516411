using Script.InstructionMaker;
using UnityEngine;

/// <summary>
/// What the views of an item placed on the page share (image, text, arrow, colour guide): it is
/// selected by a click, moved by a drag, layered by its DepthController, and redrawn once per frame
/// after its meta changed. m_Rect is the item's box; position is kept as fractions of the page canvas.
/// </summary>
public abstract class Ins_PageDesign_ContentItemBase<T> : MonoBehaviour, IDepthSetter where T : class, Ins_IContentItemData
{
    public UIWidget m_MainWidget;
    public UIWidget m_Rect;
    public UIEventListener m_EventListener;
    public GameObject m_GameObject_OverlayPanel;
    public SBPopupListRoot m_PopUpListRoot_ContextMenu;

    private Ins_PageDesign_ContentItemMetaBase<T> m_itemMeta;
    private bool m_isNeedUpdate = true;
    private bool m_isHover;

    public Ins_PageDesign_SlotItem ParentSlot { get; set; }
    public bool IsForRendering { get; set; }
    public int ComponentScale { get; set; } = 1;

    public Ins_PageDesign_ContentItemMetaBase<T> ItemMeta
    {
        get => m_itemMeta;
        set
        {
            if (m_itemMeta == value)
                return;
            Hook(false);
            m_itemMeta = value;
            Hook(true);
            m_isNeedUpdate = true;
        }
    }

    public abstract int Depth { set; }
    protected abstract int DataDepth { get; }

    /// <summary>
    /// Applies the item data to the widgets.
    /// </summary>
    protected abstract void UpdateContents();

    /// <summary>
    /// Keeps the position the item was dragged to.
    /// </summary>
    protected abstract void CommitPosition(Vector2 canvasFraction);

    private void Hook(bool add)
    {
        if (m_itemMeta == null)
            return;
        if (add)
        {
            m_itemMeta.onChanged += MarkDirty;
            m_itemMeta.onStyleChanged += MarkDirty;
            m_itemMeta.onDepthChanged += MarkDirty;
            m_itemMeta.onSelectionStateChanged += UpdateSelectionState;
        }
        else
        {
            m_itemMeta.onChanged -= MarkDirty;
            m_itemMeta.onStyleChanged -= MarkDirty;
            m_itemMeta.onDepthChanged -= MarkDirty;
            m_itemMeta.onSelectionStateChanged -= UpdateSelectionState;
        }
    }

    protected void MarkDirty()
    {
        m_isNeedUpdate = true;
    }

    protected virtual void Start()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleSelectingComponentChanged;
        m_EventListener.onClick += go => Select();
        m_EventListener.onDragStart += go =>
        {
            Select();
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = m_Rect;
        };
        m_EventListener.onDragEnd += go =>
        {
            CommitPosition(GetCanvasFraction());
            Ins_PageDesign_PageView.Current.PageItem.DraggingComponents = null;
        };
        m_EventListener.onHover += (go, isOver) =>
        {
            m_isHover = isOver;
            UpdateSelectionState();
        };
        if (m_PopUpListRoot_ContextMenu != null)
            m_PopUpListRoot_ContextMenu.onSelectMenuItem += HandleContextMenu;
        HandleSelectingComponentChanged();
    }

    protected virtual void OnDestroy()
    {
        Hook(false);
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleSelectingComponentChanged;
    }

    private void Update()
    {
        if (m_itemMeta == null || !m_isNeedUpdate)
            return;
        m_isNeedUpdate = false;
        UpdateContents();
        var depthController = GetComponent<DepthController>();
        depthController.Depth = DataDepth;
        depthController.RecalculateDepth();
        UpdateSelectionState();
    }

    private void Select()
    {
        if (!IsForRendering)
            Ins_PageDesign_PageView.Current.SetSelectedComponent(m_itemMeta);
    }

    private void HandleSelectingComponentChanged()
    {
        if (IsForRendering || m_itemMeta == null || Ins_PageDesign_PageView.Current == null)
            return;
        var depthController = GetComponent<DepthController>();
        m_itemMeta.IsSelected = Ins_PageDesign_PageView.Current.m_currentContentMeta == m_itemMeta;
        if (m_itemMeta.IsSelected)
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = depthController;
        else if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == depthController)
            Ins_PageDesign_PageView.Current.SelectingComponentDepthController = null;
    }

    private void UpdateSelectionState()
    {
        if (m_GameObject_OverlayPanel != null)
            m_GameObject_OverlayPanel.SetActive(!IsForRendering && m_itemMeta != null && (m_itemMeta.IsSelected || m_isHover));
    }

    /// <summary>
    /// Clipboard entries go to the menu handler; the others are arrange commands.
    /// </summary>
    private void HandleContextMenu(SBMenuItem item)
    {
        var menuHandler = Ins_MenuHandler.Current;
        switch (item.OriginalText)
        {
            case "Copy":
                if (menuHandler) menuHandler.HandleCopy();
                break;
            case "Cut":
                if (menuHandler) menuHandler.HandleCut();
                break;
            case "Paste":
                if (menuHandler) menuHandler.HandlePaste();
                break;
            case "Delete":
                if (menuHandler) menuHandler.HandleDelete();
                break;
            default:
                GetComponent<DepthController>().HandleDepthControlCmd(item.OriginalText);
                break;
        }
    }

    /// <summary>
    /// The top-left corner of m_Rect as fractions of the main widget (the page canvas).
    /// </summary>
    private Vector2 GetCanvasFraction()
    {
        var topLeft = m_Rect.transform.localPosition + new Vector3(-m_Rect.width * m_Rect.pivotOffset.x, m_Rect.height * (1 - m_Rect.pivotOffset.y));
        return new Vector2(topLeft.x / m_MainWidget.width, topLeft.y / m_MainWidget.height);
    }

    /// <summary>
    /// Places m_Rect with its top-left corner at the given fractions of the main widget.
    /// </summary>
    protected void PlaceRect(Vector2 canvasFraction)
    {
        m_Rect.transform.localPosition = new Vector3(canvasFraction.x * m_MainWidget.width + m_Rect.width * m_Rect.pivotOffset.x,
            canvasFraction.y * m_MainWidget.height - m_Rect.height * (1 - m_Rect.pivotOffset.y));
    }
}
