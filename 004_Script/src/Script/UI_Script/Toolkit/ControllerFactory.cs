using Zenject;

namespace Script.UI_Script.Toolkit {
    /// <summary>
    /// Generates the controller which will register and make use of a view.
    /// 
    /// <para>Google Zenject factories to understand the usage.</para>
    /// </summary>
    /// <typeparam name="TView">The target type of the view</typeparam>
    /// <typeparam name="TController">The target type of the controller</typeparam>
    /// <typeparam name="TViewFactory">The view factory will be used to create TView type</typeparam>
    public class ControllerFactory<TView, TController, TViewFactory> : IFactory<TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView> {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory) {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create() {
            var view = _viewFactory.Create();
            // Zenject matches extra arguments by type, so the new view fills the controller's
            // TView parameter and everything else comes from the container. Each call builds a new
            // view and a new controller.
            var controller = _container.Instantiate<TController>(new object[] {view});
            return controller;
        }
    }

    /// <summary>
    /// Generates the controller which will register and make use of a view.
    /// 
    /// <para>Google Zenject factories to understand the usage.</para>
    /// </summary>
    /// <typeparam name="TView">The target type of the view</typeparam>
    /// <typeparam name="TController">The target type of the controller</typeparam>
    /// <typeparam name="TViewFactory">The view factory will be used to create TView type</typeparam>
    public class ControllerFactory<TParam, TView, TController, TViewFactory> : IFactory<TParam, TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView> {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory) {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create(TParam param) {
            var view = _viewFactory.Create();
            // Both the param and the view are passed as extra arguments and matched by type.
            // TParam and TView should differ so each reaches its own constructor parameter.
            var controller = _container.Instantiate<TController>(new object[] {param, view});
            return controller;
        }
    }
}
