/// <summary>
/// The page design's wrapper of one content item of a slot, which the item's view listens to.
/// </summary>
public interface Ins_IPageDesign_ContentItemMeta
{
    long ContentsKey { get; }
    Ins_IContentItemData ContentsItemData { get; set; }
    Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }
    bool IsSelected { get; set; }

    void Destroy();
}
