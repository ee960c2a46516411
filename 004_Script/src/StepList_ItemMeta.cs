/// <summary>
/// The data behind one row of a step list (a step, a part or submodel, or a reference image). Rows
/// raise the flags; the list calls UpdateState and ApplyChanges for rows that raised them.
/// </summary>
public abstract class StepList_ItemMeta
{
    public enum MetaTypeT
    {
        EmptyStep,
        StepItem,
        SubModelItem,
        ReferenceImageItem
    }

    public delegate void VoidDelegate();

    protected StepList_ItemMeta(MetaTypeT metaType)
    {
        MetaType = metaType;
    }

    public MetaTypeT MetaType { get; set; }
    public string Title { get; set; }
    public int Depth { get; set; }
    public bool IsNeedUpdateState { get; set; } = true;
    public bool IsNeedApplyChanges { get; set; }

    /// <summary>
    /// Refreshes the row's look; clears IsNeedUpdateState once done.
    /// </summary>
    public abstract void UpdateState();

    /// <summary>
    /// Writes what the row changed back to the model; clears IsNeedApplyChanges once done.
    /// </summary>
    public abstract void ApplyChanges();
}
