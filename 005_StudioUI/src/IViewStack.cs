/*
 * Collects views; ViewFactoryBase adds every view it creates here.
 */
namespace Studio.UI
{
    public interface IViewStack
    {
        void AddView(IView view);
    }
}
