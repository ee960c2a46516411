/// <summary>
/// Wraps a callout arrow's data; its slot is taken from the parent callout meta at construction.
/// Only the data's onDataChanged is forwarded, to NotifyChanged, because no depth event is hooked.
/// </summary>
public class Ins_PageDesign_CalloutArrowItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_CalloutArrowItemData>
{
    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta { get; }

    public Ins_PageDesign_CalloutArrowItemMeta(Ins_CalloutArrowItemData data, Ins_PageDesign_CallOutItemMeta parentCalloutMeta)
    {
        ParentCalloutMeta = parentCalloutMeta;
        ParentSlotMeta = parentCalloutMeta.ParentSlotMeta;
        ItemData = data;
    }

    protected override void Hook(Ins_CalloutArrowItemData data, bool add)
    {
        if (add)
            data.onDataChanged += NotifyChanged;
        else
            data.onDataChanged -= NotifyChanged;
    }
}
