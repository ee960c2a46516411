/// <summary>
/// Meta of one step inside a callout. Its slot is copied from the parent callout meta before
/// ItemData is set, so the NotifyChanged that the ItemData setter raises already reaches that
/// slot's page. Data and style events are relayed; depth events are not hooked.
/// </summary>
public class Ins_PageDesign_CalloutStepItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_CalloutStepItemData>
{
    public Ins_PageDesign_CallOutItemMeta ParentCalloutMeta { get; }

    public Ins_PageDesign_CalloutStepItemMeta(Ins_CalloutStepItemData data, Ins_PageDesign_CallOutItemMeta parentCalloutMeta)
    {
        ParentCalloutMeta = parentCalloutMeta;
        ParentSlotMeta = parentCalloutMeta.ParentSlotMeta;
        ItemData = data;
    }

    protected override void Hook(Ins_CalloutStepItemData data, bool add)
    {
        if (add)
        {
            data.onDataChanged += NotifyChanged;
            data.onStyleChanged += NotifyStyleChanged;
        }
        else
        {
            data.onDataChanged -= NotifyChanged;
            data.onStyleChanged -= NotifyStyleChanged;
        }
    }
}
