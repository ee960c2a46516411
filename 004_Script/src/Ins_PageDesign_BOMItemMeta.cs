/// <summary>
/// Wraps an Ins_BOMItemData and relays its four change events through its own delegates, and in
/// most cases also notifies the parent page meta that a child changed. The ItemData setter moves
/// the subscriptions so that only the current data drives notifications, and it raises onChanged on
/// every real replacement. Destroy unhooks from the data.
/// </summary>
public class Ins_PageDesign_BOMItemMeta : Ins_IPageDesign_ContentItemMeta
{
    public VoidDelegate onChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onPartsListChanged;

    private Ins_BOMItemData m_ItemData;
    public Ins_BOMItemData ItemData
    {
        get => m_ItemData;
        set {
            // The same reference is ignored. NotifyChanged fires before the new data is
            // subscribed, and it also fires when the data is set to null.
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
    /// <summary>
    /// BOM contents always report -1 as their key.
    /// </summary>
    public long ContentsKey => -1;
    public Ins_IContentItemData ContentsItemData { get => m_ItemData; set => ItemData = (Ins_BOMItemData)value; }
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; } = null;
    public bool IsSelected { get; set; } = false;

    /// <summary>
    /// The field is set directly, so no notification fires and the new data's events are not
    /// subscribed.
    /// </summary>
    public Ins_PageDesign_BOMItemMeta() {
        m_ItemData = new Ins_BOMItemData();
    }
    public Ins_PageDesign_BOMItemMeta(Ins_BOMItemData data) {
        ItemData = data;
    }

    private void AddEventHandler() {
        if (m_ItemData == null)
            return;
        m_ItemData.onDataChanged += NotifyChanged;
        m_ItemData.onComponentDepthChanged += NotifyDepthChanged;
        m_ItemData.onPartsListChanged += NotifyPartsListChanged;
        m_ItemData.onStyleChanged += NotifyStyleChanged;
    }
    private void RemoveEventHandler() {
        if (m_ItemData == null)
            return;
        m_ItemData.onDataChanged -= NotifyChanged;
        m_ItemData.onComponentDepthChanged -= NotifyDepthChanged;
        m_ItemData.onPartsListChanged -= NotifyPartsListChanged;
        m_ItemData.onStyleChanged -= NotifyStyleChanged;
    }

    public void NotifyDepthChanged() {
        if (onDepthChanged != null)
            onDepthChanged();

        // This call forwards only when both the parent slot and its page are set, while the three
        // notifiers below check only the slot.
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }
    public void NotifyChanged() {
        if (onChanged != null)
            onChanged();

        if (ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }
    public void NotifyStyleChanged() {
        if (onStyleChanged != null)
            onStyleChanged();

        if (ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }
    public void NotifyPartsListChanged() {
        if (onPartsListChanged != null)
            onPartsListChanged();

        if (ParentSlotMeta != null) {
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
        }
    }

    public void Destroy() {
        RemoveEventHandler();
    }

    /// <summary>
    /// The parameterless signature used by all four change events.
    /// </summary>
    public delegate void VoidDelegate();
}
