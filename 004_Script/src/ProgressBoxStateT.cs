/// <summary>
/// Four progress box states numbered 0 to 3, WaitToInstantiate through Completed.
/// </summary>
public enum ProgressBoxStateT
{
    WaitToInstantiate,
    Show,
    Abort,
    Completed
}
