using System.Collections.Generic;

/// <summary>
/// The content metas of one slot.
/// </summary>
public class Ins_PageDesign_ContentMetas
{
    public List<Ins_IPageDesign_ContentItemMeta> ContentsList { get; } = new List<Ins_IPageDesign_ContentItemMeta>();
    public Ins_PageDesign_SlotItemMeta ParentSlotMeta { get; set; }

    public Ins_PageDesign_StepItemMeta StepMeta => ContentsList.Find(x => x is Ins_PageDesign_StepItemMeta) as Ins_PageDesign_StepItemMeta;

    /// <summary>
    /// Clearing it takes the step out of the slot.
    /// </summary>
    public bool IsForStep
    {
        get => StepMeta != null;
        set
        {
            if (!value && StepMeta != null)
                RemoveContent(StepMeta);
        }
    }

    /// <summary>
    /// Makes the meta for the item data and adds it; null for data that is not a slot item.
    /// </summary>
    public Ins_IPageDesign_ContentItemMeta AddContent(Ins_IContentItemData contentData)
    {
        Ins_IPageDesign_ContentItemMeta meta = contentData switch
        {
            Ins_StepItemData step => new Ins_PageDesign_StepItemMeta(step),
            Ins_ImageItemData image => new Ins_PageDesign_ImageItemMeta(image),
            Ins_TextItemData text => new Ins_PageDesign_TextItemMeta(text),
            Ins_ArrowItemData arrow => new Ins_PageDesign_ArrowItemMeta(arrow, ParentSlotMeta),
            Ins_SizeGuideItemData sizeGuide => new Ins_PageDesign_SizeGuideItemMeta(sizeGuide),
            Ins_ColorGuideItemData colorGuide => new Ins_PageDesign_ColorGuideItemMeta(colorGuide),
            Ins_BOMItemData bom => new Ins_PageDesign_BOMItemMeta(bom),
            _ => null
        };
        if (meta != null)
            AddContent(meta);
        return meta;
    }

    public void AddContent(Ins_IPageDesign_ContentItemMeta contentMeta)
    {
        contentMeta.ParentSlotMeta = ParentSlotMeta;
        ContentsList.Add(contentMeta);
    }

    public void RemoveContent(Ins_IPageDesign_ContentItemMeta contentMeta)
    {
        ContentsList.Remove(contentMeta);
    }
}
