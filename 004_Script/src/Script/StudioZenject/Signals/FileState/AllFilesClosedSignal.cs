/*
 * Empty signal type with no data; subscribers react to its firing alone.
 */
namespace Script.StudioZenject.Signals.FileState
{
    public class AllFilesClosedSignal
    {
    }
}
