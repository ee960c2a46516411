/*
 * Zenject extension methods that register view and controller factories only if no binding exists
 * yet. The view methods bind a sorting order and a UI asset that only ViewFactory receives, then
 * map TFactory to that ViewFactory. The controller methods map TControllerFactory to a
 * ControllerFactory closed over the view type and the view factory type. The overloads with TParam
 * do the same for factories that take one argument.
 */
using Studio.UI.Factories;
using Zenject;
using UnityEngine.UIElements;

namespace Studio.UI.Utility
{
    public static class UIInjectionUtility
    {
        public static void BindViewFactoryIfNotBound<TAbstract, TConcrete, TFactory>(this DiContainer container,
            VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView
            where TFactory : PlaceholderFactory<TAbstract>
        {
            // If the container already reports a binding, the call returns early, so the first
            // registration's asset and sorting order are kept and later ones are ignored.
            if (container.HasBinding<TFactory>())
                return;

            // WhenInjectedInto scopes the float and the VisualTreeAsset to this ViewFactory, so
            // other classes that ask for a float or a VisualTreeAsset don't receive these values.
            container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TConcrete>>();
            container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TConcrete>>();

            // Resolving TFactory yields TAbstract instances created by ViewFactory<TConcrete>,
            // which is why TConcrete must implement both TAbstract and IView.
            container.BindFactory<TAbstract, TFactory>()
                .FromFactory<ViewFactory<TConcrete>>();
        }

        public static void BindViewFactoryIfNotBound<TParam, TAbstract, TConcrete, TFactory>(
            this DiContainer container, VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView
            where TFactory : PlaceholderFactory<TParam, TAbstract>
        {
            if (container.HasBinding<TFactory>())
                return;

            container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();
            container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();

            container.BindFactory<TParam, TAbstract, TFactory>()
                .FromFactory<ViewFactory<TParam, TConcrete>>();
        }

        public static void BindControllerFactoryIfNotBound<TView, TAbstract, TConcrete, TViewFactory, TControllerFactory>
            (this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TControllerFactory : PlaceholderFactory<TAbstract>
        {
            if (container.HasBinding<TControllerFactory>())
                return;

            // TViewFactory is only used as a type argument here, and this method binds nothing for
            // it.
            container.BindFactory<TAbstract, TControllerFactory>()
                .FromFactory<ControllerFactory<TView, TConcrete, TViewFactory>>();
        }

        public static void BindControllerFactoryIfNotBound<TParam, TView, TAbstract, TConcrete, TViewFactory,
            TControllerFactory>(this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TControllerFactory : PlaceholderFactory<TParam, TAbstract>
        {
            if (container.HasBinding<TControllerFactory>())
                return;

            container.BindFactory<TParam, TAbstract, TControllerFactory>()
                .FromFactory<ControllerFactory<TParam, TView, TConcrete, TViewFactory>>();
        }
    }
}
