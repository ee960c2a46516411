/*
 * Signal with no data, marking that the home screen closed.
 */
namespace Script.StudioZenject.Signals
{
    public class HomeScreenClosedSignal
    {
        public HomeScreenClosedSignal()
        {
        }
    }
}
