/// <summary>
/// Meta of a colour guide. It relays the data's change and depth events to the base notifications
/// and hooks no style event. Ins_PageDesign_ContentMetas.AddContent sets its slot after
/// construction.
/// </summary>
public class Ins_PageDesign_ColorGuideItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_ColorGuideItemData>
{
    public Ins_PageDesign_ColorGuideItemMeta(Ins_ColorGuideItemData data)
    {
        ItemData = data;
    }

    protected override void Hook(Ins_ColorGuideItemData data, bool add)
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
