/// <summary>
/// What the content metas share: the item data they wrap, their slot, their selection, and the data's
/// events passed on to the view and, as a change of a child, to the page.
/// </summary>
public abstract class Ins_PageDesign_ContentItemMetaBase<T> : Ins_IPageDesign_ContentItemMeta where T : class, Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onDepthChanged;
    public VoidDelegate onSelectionStateChanged;

    private T m_itemData;
    private bool m_isSelected;

    public long ContentsKey => -1;
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public T ItemData
    {
        get => m_itemData;
        set
        {
            if (m_itemData == value)
                return;
            if (m_itemData != null)
                Hook(m_itemData, false);
            m_itemData = value;
            NotifyChanged();
            if (m_itemData != null)
                Hook(m_itemData, true);
        }
    }

    public Ins_IContentItemData ContentsItemData { get => m_itemData; set => ItemData = (T)value; }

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

    /// <summary>
    /// Adds (or removes) this meta's handlers on the data's events.
    /// </summary>
    protected abstract void Hook(T data, bool add);

    public void NotifyChanged()
    {
        if (onChanged != null)
            onChanged();
        NotifyPage();
    }

    public void NotifyStyleChanged()
    {
        if (onStyleChanged != null)
            onStyleChanged();
        NotifyPage();
    }

    public void NotifyDepthChanged()
    {
        if (onDepthChanged != null)
            onDepthChanged();
        NotifyPage();
    }

    private void NotifyPage()
    {
        if (ParentSlotMeta != null && ParentSlotMeta.ParentPageMeta != null)
            ParentSlotMeta.ParentPageMeta.NotifyChildStateChanged();
    }

    public virtual void Destroy()
    {
        if (m_itemData != null)
            Hook(m_itemData, false);
    }
}
