/*
 * My Studio tab that exposes a virtual list of its item views.
 */
namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public interface IHomeScreenMyStudioTabViewComponent
    {
        IVirtualListViewComponent<IMyStudioItemViewComponent> MyStudioItems { get; }
    }
}
