/*
 * Builds a controller through Zenject. The view comes from its PlaceholderFactory first. The
 * container then instantiates the controller with that view as an extra argument, and in the
 * second class with the parameter before it. Each Create makes a new view and a new controller.
 */
using Zenject;

namespace Studio.UI.Factories
{
    /// <summary>
    /// Creates a view through the view factory, then the controller that takes it.
    /// </summary>
    public class ControllerFactory<TView, TController, TViewFactory> : IFactory<TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create()
        {
            // The view is created before the controller, so it already exists when the
            // controller's constructor runs.
            return _container.Instantiate<TController>(new object[] { _viewFactory.Create() });
        }
    }

    public class ControllerFactory<TParam, TView, TController, TViewFactory> : IFactory<TParam, TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create(TParam param)
        {
            return _container.Instantiate<TController>(new object[] { param, _viewFactory.Create() });
        }
    }
}
