/*
 * Extension methods on DiContainer that add a binding only when it is not present yet. The view
 * factory helpers bind a VisualTreeAsset template and a float sorting order, injected only into
 * the matching ViewFactory closed type, and then route a placeholder factory to that ViewFactory.
 * The controller helpers route a controller placeholder factory to a ControllerFactory
 * parameterized by the view type and the view factory type.
 */
using JetBrains.Annotations;
using Script.UI_Script.Toolkit;
using UnityEngine.UIElements;
using Zenject;

namespace Script.StudioZenject
{
    public static class ZenjectUtility
    {
        /// <summary>
        /// Binds only if the binding doesn't already exist.
        /// </summary>
        [CanBeNull]
        public static FromBinderNonGeneric BindInterfacesToIfNotBound<
            TAbstract,
            TConcrete
        >(this DiContainer container)
            where TConcrete : TAbstract
        {
            // Only TAbstract is checked. If it is bound, nothing is bound and null is returned, so
            // callers must null-check before chaining. For example, with IFoo already bound,
            // BindInterfacesToIfNotBound<IFoo, Foo>() binds none of Foo's other interfaces either.
            return container.HasBinding<TAbstract>() ? null : container.BindInterfacesTo<TConcrete>();
        }

        /// <summary>
        /// Binds only if the binding doesn't already exist.
        /// </summary>
        [CanBeNull]
        public static FromBinderNonGeneric BindInterfacesAndSelfToIfNotBound<
            TAbstract,
            TConcrete
        >(this DiContainer container)
            where TConcrete : TAbstract
        {
            // Same rule as above, except that when TAbstract is unbound the concrete type itself
            // is also bound as a contract.
            return container.HasBinding<TAbstract>() ? null : container.BindInterfacesAndSelfTo<TConcrete>();
        }

        /// <summary>
        /// Binds only the contracts that are not bound yet, here or in a parent.
        /// </summary>
        public static FromBinderNonGeneric BindInterfacesAndSelfToIfNotBound<T>(this DiContainer container)
        {
            // This overload binds unconditionally and applies IfNotBound to the binder, which
            // drops only the contracts already bound. It therefore never returns null.
            var binder = container.BindInterfacesAndSelfTo<T>();
            binder.IfNotBound();
            return binder;
        }

        public static void BindViewFactoryIfNotBound<
            TAbstract,
            TConcrete,
            TFactory
        >(this DiContainer container, VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView
            where TFactory : PlaceholderFactory<TAbstract>
        {
            // The check is on TFactory only. When the factory type is already bound, neither the
            // template nor the sorting order is added, so the earlier binding keeps its own asset.
            if (container.HasBinding<TFactory>()) return;

            // Both instances are conditioned on ViewFactory<TConcrete>, so other classes that
            // inject a float or a VisualTreeAsset never receive them. With the default, the view
            // factory gets a sorting order of 0.
            _  = container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TConcrete>>();
            _  = container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TConcrete>>();
            _ = container
                .BindFactory<TAbstract, TFactory>()
                .FromFactory<ViewFactory<TConcrete>>();
        }

        /// <summary>
        /// This overload is for factories whose Create takes a TParam. It binds the same two
        /// instances, targeted at the ViewFactory&lt;TParam, TConcrete&gt; closed type.
        /// </summary>
        public static void BindViewFactoryIfNotBound<
            TParam,
            TAbstract,
            TConcrete,
            TFactory
        >(this DiContainer container, VisualTreeAsset uiAsset, float sortingOrder = 0f)
            where TConcrete : class, TAbstract, IView
            where TFactory : PlaceholderFactory<TParam, TAbstract>
        {
            // Returns early when TFactory is already bound, leaving the existing template and
            // sorting order in place.
            if (container.HasBinding<TFactory>()) return;

            _ = container.BindInstance(sortingOrder).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();
            _ = container.BindInstance(uiAsset).WhenInjectedInto<ViewFactory<TParam, TConcrete>>();
            _ = container
                .BindFactory<TParam, TAbstract, TFactory>()
                .FromFactory<ViewFactory<TParam, TConcrete>>();
        }

        public static void BindControllerFactoryIfNotBound<
            TView,
            TAbstract,
            TConcrete,
            TViewFactory,
            TControllerFactory
        >(this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TControllerFactory : PlaceholderFactory<TAbstract>
        {
            // Unlike the view helpers, no template or sorting order is bound here.
            // ControllerFactory is parameterized by TViewFactory, the factory type for its view.
            if (container.HasBinding<TControllerFactory>()) return;

            _ = container
                .BindFactory<TAbstract, TControllerFactory>()
                .FromFactory<ControllerFactory<TView, TConcrete, TViewFactory>>();
        }

        public static void BindControllerFactoryIfNotBound<
            TParam,
            TView,
            TAbstract,
            TConcrete,
            TViewFactory,
            TControllerFactory
        >(this DiContainer container)
            where TView : IView
            where TConcrete : class, TAbstract
            where TViewFactory : PlaceholderFactory<TView>
            where TControllerFactory : PlaceholderFactory<TParam, TAbstract>
        {
            // This is the TParam variant: the controller placeholder factory takes TParam in
            // Create and is routed to the four-argument ControllerFactory.
            if (container.HasBinding<TControllerFactory>()) return;

            _ = container
                .BindFactory<TParam, TAbstract, TControllerFactory>()
                .FromFactory<ControllerFactory<TParam, TView, TConcrete, TViewFactory>>();
        }
    }
}
