using System.Collections.Generic;

/// <summary>
/// A page in the page design: its data, metas of its slots, and its data's events passed on to the
/// page view and the page card. A change inside any slot is reported as a child state change.
/// </summary>
public class Ins_PageDesign_PageItemMeta
{
    public delegate void VoidDelegate();

    public VoidDelegate onLayoutChanged;
    public VoidDelegate onSlotSizeChanged;
    public VoidDelegate onBgChanged;
    public VoidDelegate onLockChanged;
    public VoidDelegate onSelectionStateChanged;
    public VoidDelegate onChildStateChanged;

    private Ins_PageItemData m_pageData;
    private bool m_isSelected;

    public List<Ins_PageDesign_SlotItemMeta> SlotMetaList { get; } = new List<Ins_PageDesign_SlotItemMeta>();

    /// <summary>
    /// Set by the page card list: false while the meta has no page in the current data.
    /// </summary>
    public bool IsValid { get; set; } = true;
    public int PageNum { get; set; }

    public Ins_PageItemData PageData
    {
        get => m_pageData;
        set
        {
            if (m_pageData == value)
                return;
            Hook(false);
            m_pageData = value;
            Hook(true);
            UpdateSlotMetaList();
        }
    }

    public bool IsSelected
    {
        get => m_isSelected;
        set
        {
            m_isSelected = value;
            if (onSelectionStateChanged != null)
                onSelectionStateChanged();
        }
    }

    public Ins_PageDesign_PageItemMeta(Ins_PageItemData pageData)
    {
        PageData = pageData;
    }

    private void Hook(bool add)
    {
        if (m_pageData == null)
            return;
        if (add)
        {
            m_pageData.onLayoutChanged += HandleLayoutChanged;
            m_pageData.onSlotSizeChanged += HandleSlotSizeChanged;
            m_pageData.onBgChanged += HandleBgChanged;
            m_pageData.onLockChanged += HandleLockChanged;
        }
        else
        {
            m_pageData.onLayoutChanged -= HandleLayoutChanged;
            m_pageData.onSlotSizeChanged -= HandleSlotSizeChanged;
            m_pageData.onBgChanged -= HandleBgChanged;
            m_pageData.onLockChanged -= HandleLockChanged;
        }
    }

    /// <summary>
    /// Keeps the metas of slots still on the page, so their selection survives, and makes metas for
    /// new slots.
    /// </summary>
    private void UpdateSlotMetaList()
    {
        var oldList = new List<Ins_PageDesign_SlotItemMeta>(SlotMetaList);
        SlotMetaList.Clear();
        if (m_pageData != null)
        {
            foreach (var slotData in m_pageData.SlotDataList)
            {
                var meta = oldList.Find(x => x.SlotData == slotData);
                if (meta == null)
                    meta = new Ins_PageDesign_SlotItemMeta(slotData);
                else
                    oldList.Remove(meta);
                meta.ParentPageMeta = this;
                SlotMetaList.Add(meta);
            }
        }
        oldList.ForEach(x => x.Destroy());
    }

    private void HandleLayoutChanged()
    {
        UpdateSlotMetaList();
        if (onLayoutChanged != null)
            onLayoutChanged();
        NotifyChildStateChanged();
    }

    private void HandleSlotSizeChanged()
    {
        if (onSlotSizeChanged != null)
            onSlotSizeChanged();
        NotifyChildStateChanged();
    }

    private void HandleBgChanged()
    {
        if (onBgChanged != null)
            onBgChanged();
        NotifyChildStateChanged();
    }

    private void HandleLockChanged()
    {
        if (onLockChanged != null)
            onLockChanged();
        NotifyChildStateChanged();
    }

    public void NotifyChildStateChanged()
    {
        if (onChildStateChanged != null)
            onChildStateChanged();
    }

    public bool IsEmptyPage()
    {
        return m_pageData.SlotDataList.TrueForAll(x => x.IsEmptySlot);
    }

    /// <summary>
    /// True when the page holds nothing but parts lists, so a parts list may flow onto it.
    /// </summary>
    public bool IsEmptyOrBOMPage()
    {
        return m_pageData.SlotDataList.TrueForAll(x => x.ContentDataList.TrueForAll(c => c is Ins_BOMItemData));
    }

    public void Destroy()
    {
        Hook(false);
        SlotMetaList.ForEach(x => x.Destroy());
    }
}
