/// <summary>
/// Six render statuses, from None at 0 to Canceled at 5.
/// </summary>
public enum RenderStatus
{
    None,
    Ready,
    DataExportStarted,
    RenderStarted,
    Finished,
    Canceled
}
