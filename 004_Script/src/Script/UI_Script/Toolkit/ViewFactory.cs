/*
 * Creates a view together with a fresh IViewRoot. The root comes from its factory, gets the
 * configured sorting order and is filled from the visual tree asset. The container then builds the
 * view with the root, and optionally a parameter, as extra arguments, and the view is pushed onto
 * the view stack. The two public classes differ only in whether Create takes a parameter.
 */
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit {
    /// <summary>
    /// Handles setup and instantiation of IViewRoot and the associated view.
    /// </summary>
    public abstract class ViewFactoryBase<TView> where TView : IView {
        private readonly DiContainer _container;
        private readonly VisualTreeAsset _asset;
        private readonly IViewRoot.Factory _viewRootFactory;
        private readonly IViewStack _viewStack;
        private readonly float _sortingOrder;

        protected ViewFactoryBase(
            DiContainer container,
            VisualTreeAsset asset,
            IViewRoot.Factory viewRootFactory,
            IViewStack viewStack,
            float sortingOrder) {
            this._container = container;
            this._asset = asset;
            this._viewRootFactory = viewRootFactory;
            this._viewStack = viewStack;
            this._sortingOrder = sortingOrder;
        }

        /// <summary>
        /// Extra args are handed to the container for the view's constructor. The view is added to
        /// the stack before it is returned, so it stays tracked until it raises Closed.
        /// </summary>
        protected TView CreateView(params object[] args) {
            var view = _container.Instantiate<TView>(args);
            _viewStack.AddView(view);
            return view;
        }

        /// <summary>
        /// The sorting order is set before Populate assigns the asset, and the root is returned
        /// already filled, so the view's constructor can read RootVisualElement straight away.
        /// </summary>
        protected IViewRoot CreateViewRoot() {
            var viewRoot = _viewRootFactory.Create();
            viewRoot.SortingOrder = this._sortingOrder;
            viewRoot.Populate(this._asset);
            return viewRoot;
        }
    }

    /// <summary>
    /// Factory which creates a single ViewRoot and the associated view.
    /// </summary>
    /// <typeparam name="TView">The type of view to inject into the new CViewRoot's instance.</typeparam>
    public class ViewFactory<TView> : ViewFactoryBase<TView>, IFactory<TView> where TView : IView {
        public ViewFactory(
            DiContainer container,
            VisualTreeAsset asset,
            IViewRoot.Factory viewRootFactory,
            IViewStack viewStack,
            float sortingOrder) :
            base(container, asset, viewRootFactory, viewStack, sortingOrder) { }

        public virtual TView Create() {
            // CreateViewRoot runs first, and its root is the argument for the view's IViewRoot
            // parameter.
            return CreateView(CreateViewRoot());
        }
    }

    public class ViewFactory<TParam, TView> : ViewFactoryBase<TView>, IFactory<TParam, TView> where TView : IView {
        public ViewFactory(
            DiContainer container,
            VisualTreeAsset asset,
            IViewRoot.Factory viewRootFactory,
            IViewStack viewStack,
            float sortingOrder) :
            base(container, asset, viewRootFactory, viewStack, sortingOrder) { }

        public virtual TView Create(TParam param) {
            // Passes the new root and then the caller's parameter as the extra arguments for the
            // view's constructor.
            return CreateView(CreateViewRoot(), param);
        }
    }
}
