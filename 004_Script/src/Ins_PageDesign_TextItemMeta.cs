/// <summary>
/// Wraps a text data item for the page design, forwarding its data, style and depth events to the
/// base meta's notifications and tracking whether the text is being edited.
/// </summary>
public class Ins_PageDesign_TextItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_TextItemData>
{
    private bool m_isEditing;

    /// <summary>
    /// Editing selects the text; it ends when the text is deselected.
    /// </summary>
    public bool IsEditing
    {
        // The stored flag is not cleared on deselection; it just reads false until the text is
        // selected again.
        get => m_isEditing && IsSelected;
        set
        {
            m_isEditing = value;
            if (value)
                IsSelected = true;
        }
    }

    public Ins_PageDesign_TextItemMeta(Ins_TextItemData data)
    {
        ItemData = data;
    }

    protected override void Hook(Ins_TextItemData data, bool add)
    {
        if (add)
        {
            data.onDataChanged += NotifyChanged;
            data.onStyleChanged += NotifyStyleChanged;
            data.onComponentDepthChanged += NotifyDepthChanged;
        }
        else
        {
            data.onDataChanged -= NotifyChanged;
            data.onStyleChanged -= NotifyStyleChanged;
            data.onComponentDepthChanged -= NotifyDepthChanged;
        }
    }
}
