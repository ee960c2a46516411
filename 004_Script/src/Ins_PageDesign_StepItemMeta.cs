using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A step in a slot: the step data, the step's rendered preview while it is valid, and metas of the
/// step's callouts, made when first asked for.
/// </summary>
public class Ins_PageDesign_StepItemMeta : Ins_PageDesign_ContentItemMetaBase<Ins_StepItemData>
{
    public VoidDelegate onStepLayoutChanged;

    private List<Ins_PageDesign_CallOutItemMeta> m_calloutMetaList;

    public Texture CachedTexture { get; set; }
    public Ins_StepItemData CachedStepItemData => ItemData;
    public LDrawStep LDrawStep => ItemData.SerializedStep?.LDrawStep;

    /// <summary>
    /// The parts the step adds; placed submodels are left out, their preview shows them.
    /// </summary>
    public List<LDrawPart> PartList => LDrawStep == null ? new List<LDrawPart>() : LDrawStep.SubParts.FindAll(p => p.Model == null || !p.Model.IsUserLevelSubModel);

    public List<Ins_PageDesign_CallOutItemMeta> CalloutMetaList
    {
        get
        {
            if (m_calloutMetaList == null)
                m_calloutMetaList = ItemData.GetCallouts().ConvertAll(x => new Ins_PageDesign_CallOutItemMeta(x, this));
            return m_calloutMetaList;
        }
    }

    public Ins_PageDesign_StepItemMeta(Ins_StepItemData data)
    {
        ItemData = data;
    }

    protected override void Hook(Ins_StepItemData data, bool add)
    {
        if (add)
        {
            data.onDataChanged += ClearCachedTexture;
            data.onStepLayoutChanged += NotifyChangedStepLayout;
        }
        else
        {
            data.onDataChanged -= ClearCachedTexture;
            data.onStepLayoutChanged -= NotifyChangedStepLayout;
        }
    }

    public void NotifyChangedStepLayout()
    {
        DestroyCalloutMetas();
        if (onStepLayoutChanged != null)
            onStepLayoutChanged();
        NotifyStyleChanged();
    }

    public void ClearCachedTexture()
    {
        CachedTexture = null;
        NotifyChanged();
    }

    private void DestroyCalloutMetas()
    {
        if (m_calloutMetaList != null)
            m_calloutMetaList.ForEach(x => x.Destroy());
        m_calloutMetaList = null;
    }

    public override void Destroy()
    {
        base.Destroy();
        DestroyCalloutMetas();
    }
}
