/*
 * Signal with no data, marking an attempt to quit.
 */
namespace Script.StudioZenject.Signals
{
    public class TryingToQuitSignal
    {
    }
}
