/*
 * Adds views, finds one by type T, and returns the view at the top.
 */
namespace Script.UI_Script.Toolkit
{
    public interface IViewStack
    {
        void AddView(IView view);
        bool GetView<T>(out T view);
        IView GetViewAtTop();
    }
}
