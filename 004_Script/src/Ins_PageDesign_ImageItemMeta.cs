/// <summary>
/// Meta of an image. All three data events (change, style and depth) are relayed to the matching
/// base notifications. Since no slot is set in the constructor, the first NotifyChanged stops
/// before the page.
/// </summary>
public class Ins_PageDesign_ImageItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_ImageItemData>
{
    public Ins_PageDesign_ImageItemMeta(Ins_ImageItemData data)
    {
        ItemData = data;
    }

    protected override void Hook(Ins_ImageItemData data, bool add)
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
