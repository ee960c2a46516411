/// <summary>
/// List entry for a part in the step editor: it follows the part's selection and its model's meta
/// info, and hands both to the part's row.
/// </summary>
public class Ins_StepEditor_PartItemMeta : StepList_ItemMeta
{
    /// <summary>
    /// Handlers come off the old part and its model before the swap, so only the new part updates
    /// this entry.
    /// </summary>
    protected LDrawPart m_part;

    public Ins_IStepEditor_PartItem PartItem { get; set; }

    public LDrawPart Part
    {
        get => m_part;
        set
        {
            if (m_part == value)
                return;
            Hook(false);
            m_part = value;
            Hook(true);
            // UpdateState, run later because of this flag, asks the row to redraw for the new
            // part.
            IsNeedUpdateState = true;
        }
    }

    public Ins_StepEditor_PartItemMeta()
        : base(MetaTypeT.EmptyStep)
    {
    }

    private void Hook(bool add)
    {
        // A null part is never hooked, and the meta info handler is attached only if the part has
        // a model at this moment.
        if (m_part == null)
            return;
        if (add)
        {
            m_part.onSelectionStateChanged += OnHandleSelectionStateChanged;
            if (m_part.Model != null)
                EventDelegate.Add(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
        }
        else
        {
            m_part.onSelectionStateChanged -= OnHandleSelectionStateChanged;
            if (m_part.Model != null)
                EventDelegate.Remove(m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
        }
    }

    protected void OnHandleSelectionStateChanged(LDrawPart part)
    {
        // With no row attached, the selection change is dropped.
        if (PartItem != null)
            PartItem.IsSelected = part.IsSelected;
    }

    protected void OnHandleMetaInfoModified()
    {
        if (PartItem != null)
            PartItem.IsNeedUpdate = true;
    }

    public override void UpdateState()
    {
        // The row redraws itself; this only raises its flag.
        if (PartItem != null)
            PartItem.IsNeedUpdate = true;
        IsNeedUpdateState = false;
    }

    public override void ApplyChanges()
    {
        IsNeedApplyChanges = false;
    }
}
