/*
 * Signal with no data, marking a change in the viewport layout.
 */
namespace Script.StudioZenject.Signals
{
    public class ViewportLayoutChangedSignal
    {
    }
}
