/*
 * Signal with no data, marking that new parts were downloaded.
 */
namespace Script.StudioZenject.Signals
{
    public class NewPartsDownloadedSignal
    {
    }
}
