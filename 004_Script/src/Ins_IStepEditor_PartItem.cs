/// <summary>
/// A row of the step editor's parts list, as its part's meta drives it.
/// </summary>
public interface Ins_IStepEditor_PartItem
{
    bool IsSelected { get; set; }
    bool IsNeedUpdate { set; }
}
