/// <summary>
/// Wraps an arrow's data for the page design. Hook attaches or detaches this meta's NotifyChanged
/// and NotifyDepthChanged on the data's onDataChanged and onComponentDepthChanged, with matching
/// add and remove paths.
/// </summary>
public class Ins_PageDesign_ArrowItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_ArrowItemData>
{
    /// <summary>
    /// The point of the arrow being edited; -1 for none.
    /// </summary>
    public int SelectedPointIndex { get; set; } = -1;

    public Ins_PageDesign_ArrowItemMeta(Ins_ArrowItemData data, Ins_PageDesign_SlotItemMeta parentSlotMeta)
    {
        ParentSlotMeta = parentSlotMeta;
        ItemData = data;
    }

    protected override void Hook(Ins_ArrowItemData data, bool add)
    {
        if (add)
        {
            data.onDataChanged += NotifyChanged;
            data.onComponentDepthChanged += NotifyDepthChanged;
        }
        else
        {
            data.onDataChanged -= NotifyChanged;
            data.onComponentDepthChanged -= NotifyDepthChanged;
        }
    }
}
