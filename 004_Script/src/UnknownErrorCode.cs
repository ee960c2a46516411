/// <summary>
/// The codes the progress box shows for tasks that can fail without a known cause.
/// </summary>
public enum UnknownErrorCode
{
    Ins_Export = 14,
}
