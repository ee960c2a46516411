/*
 * Wraps a callout's data for the page design. At construction it builds one meta for each callout
 * step and arrow, and it forwards the data's change and depth events. Its slot is the parent step
 * meta's slot. Destroy calls the base Destroy and then destroys each step and arrow meta.
 */
using System.Collections.Generic;

/// <summary>
/// A callout of a step, with metas for its steps and arrows.
/// </summary>
public class Ins_PageDesign_CallOutItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_CallOutItemData>
{
    public Ins_PageDesign_StepItemMeta ParentStepMeta { get; }
    public List<Ins_PageDesign_CalloutStepItemMeta> CalloutStepMetaList { get; } = new List<Ins_PageDesign_CalloutStepItemMeta>();
    public List<Ins_PageDesign_CalloutArrowItemMeta> CalloutArrowMetaList { get; } = new List<Ins_PageDesign_CalloutArrowItemMeta>();

    public Ins_PageDesign_CallOutItemMeta(Ins_CallOutItemData data, Ins_PageDesign_StepItemMeta parentStepMeta)
    {
        ParentStepMeta = parentStepMeta;
        // The slot meta is copied once at construction.
        ParentSlotMeta = parentStepMeta.ParentSlotMeta;
        ItemData = data;
        // The lists are filled only here, so arrows added to the data later get no meta from this
        // object.
        foreach (var step in data.GetCalloutStepDataList())
            CalloutStepMetaList.Add(new Ins_PageDesign_CalloutStepItemMeta(step, this));
        foreach (var arrow in data.GetCalloutArrowDataList())
            CalloutArrowMetaList.Add(new Ins_PageDesign_CalloutArrowItemMeta(arrow, this));
    }

    protected override void Hook(Ins_CallOutItemData data, bool add)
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

    public override void Destroy()
    {
        base.Destroy();
        CalloutStepMetaList.ForEach(x => x.Destroy());
        CalloutArrowMetaList.ForEach(x => x.Destroy());
    }
}
