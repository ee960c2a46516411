/*
 * Zenject factory that creates RecentWidget instances with no runtime arguments.
 */
using Zenject;

namespace Script.UI_Script.RecentWidget
{
    public class RecentWidget_Factory : PlaceholderFactory<RecentWidget>
    {
    }
}
