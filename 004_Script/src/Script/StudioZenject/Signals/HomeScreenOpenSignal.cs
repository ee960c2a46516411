/*
 * Signal with no data, marking that the home screen opened.
 */
namespace Script.StudioZenject.Signals
{
    public class HomeScreenOpenSignal
    {
        public HomeScreenOpenSignal()
        {
        }
    }
}
