using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Factories
{
    /// <summary>
    /// Creates a view root showing the bound UXML asset, then the view on it, and puts the view on the view stack.
    /// </summary>
    public abstract class ViewFactoryBase<TView> where TView : IView
    {
        private readonly DiContainer _container;
        private readonly VisualTreeAsset _asset;
        private readonly IViewRoot.Factory _viewRootFactory;
        private readonly IViewStack _viewStack;
        private readonly float _sortingOrder;

        protected ViewFactoryBase(DiContainer container, VisualTreeAsset asset, IViewRoot.Factory viewRootFactory,
            IViewStack viewStack, float sortingOrder)
        {
            _container = container;
            _asset = asset;
            _viewRootFactory = viewRootFactory;
            _viewStack = viewStack;
            _sortingOrder = sortingOrder;
        }

        /// <summary>
        /// The root is populated before the view is built, so the view's constructor finds its elements.
        /// </summary>
        protected IViewRoot CreateViewRoot()
        {
            IViewRoot viewRoot = _viewRootFactory.Create();
            viewRoot.SortingOrder = _sortingOrder;
            viewRoot.Populate(_asset);
            return viewRoot;
        }

        /// <summary>
        /// The container matches the arguments (the view root first) to the view's constructor by type.
        /// </summary>
        protected TView CreateView(params object[] args)
        {
            TView view = _container.Instantiate<TView>(args);
            _viewStack.AddView(view);
            return view;
        }
    }

    public class ViewFactory<TView> : ViewFactoryBase<TView>, IFactory<TView> where TView : IView
    {
        public ViewFactory(DiContainer container, VisualTreeAsset asset, IViewRoot.Factory viewRootFactory,
            IViewStack viewStack, float sortingOrder) : base(container, asset, viewRootFactory, viewStack, sortingOrder)
        {
        }

        public TView Create()
        {
            return CreateView(CreateViewRoot());
        }
    }

    public class ViewFactory<TParam, TView> : ViewFactoryBase<TView>, IFactory<TParam, TView> where TView : IView
    {
        public ViewFactory(DiContainer container, VisualTreeAsset asset, IViewRoot.Factory viewRootFactory,
            IViewStack viewStack, float sortingOrder) : base(container, asset, viewRootFactory, viewStack, sortingOrder)
        {
        }

        public TView Create(TParam param)
        {
            return CreateView(CreateViewRoot(), param);
        }
    }
}
