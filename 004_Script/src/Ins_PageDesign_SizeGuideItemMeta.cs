/// <summary>
/// Wraps size guide item data for the page designer and relays its events. Data, style and depth
/// changes from the item data, plus the global part size guide style event, each raise this meta's
/// own delegate. They then notify the parent page meta when both a slot and a page are set.
/// Selection changes raise only the selection delegate.
/// </summary>
public class Ins_PageDesign_SizeGuideItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public delegate void VoidDelegate();

    public VoidDelegate onChanged;
    public VoidDelegate onStyleChanged;

    private bool m_isSelected;
    private bool m_isEditing;
    public VoidDelegate onDepthChanged;

    public VoidDelegate onSelectionStateChanged;

    private Ins_SizeGuideItemData m_ItemData;

    public Ins_SizeGuideItemData ItemData
    {
        get => m_ItemData;
        // Unhooks the old data before the swap and raises NotifyChanged even when the new value is
        // null, then hooks the new data. Assigning the same instance does nothing.
        set
        {
            if (m_ItemData == value)
                return;

            if (m_ItemData != null)
                RemoveEventHandler();

            m_ItemData = value;
            NotifyChanged();

            if (m_ItemData != null)
                AddEventHandler();
        }
    }

    public long ContentsKey => -1;

    public Ins_IContentItemData ContentsItemData
    {
        get => m_ItemData;
        set => ItemData = (Ins_SizeGuideItemData)value;
    }

    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public bool IsSelected
    {
        get => m_isSelected;
        // Clearing selection also ends editing. Every assignment notifies, even an unchanged
        // value.
        set
        {
            m_isSelected = value;
            if (!m_isSelected)
                m_isEditing = false;
            NotifyChangedSelectionState();
        }
    }

    public bool IsEditing
    {
        get => m_isEditing;
        set
        {
            // Starting to edit also selects the item.
            m_isEditing = value;
            if (m_isEditing)
                IsSelected = true;
        }
    }

    private void AddEventHandler()
    {
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
        EventDelegate.Add(Ins_StyleData.onChangedPartSizeGuide,
            NotifyStyleChanged);
    }

    private void RemoveEventHandler()
    {
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
        EventDelegate.Remove(Ins_StyleData.onChangedPartSizeGuide,
            NotifyStyleChanged);
    }

    public void NotifyChanged()
    {
        if (onChanged != null)
            onChanged();
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
            onStyleChanged();
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
            onDepthChanged();
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public void NotifyChangedSelectionState()
    {
        if (onSelectionStateChanged != null)
            onSelectionStateChanged();
    }

    #region Constructors
    
    /// <summary>
    /// Assigns the field directly, so no handlers are attached and no notification is sent, unlike
    /// the constructor that takes data.
    /// </summary>
    public Ins_PageDesign_SizeGuideItemMeta()
    {
        m_ItemData = new Ins_SizeGuideItemData();
    }

    public Ins_PageDesign_SizeGuideItemMeta(Ins_SizeGuideItemData data)
    {
        ItemData = data;
    }
    
    /// <summary>
    /// Detaches from the data and from the static style event.
    /// </summary>
    public void Destroy()
    {
        if (m_ItemData != null)
            RemoveEventHandler();
    }
    
    #endregion
}
