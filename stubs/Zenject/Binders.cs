// Stand-in for Zenject: the fluent binders that fill in a binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal readonly Binding Binding;

        internal ScopeConcreteIdArgConditionCopyNonLazyBinder(Binding binding)
        {
            Binding = binding;
        }

        /// <summary>
        /// AsSingle keeps one instance per binding here, exactly as AsCached does. In Zenject,
        /// AsSingle shares one instance among all the container's bindings to the same concrete
        /// type, so two Bind calls with AsSingle give two instances here but one in Zenject.
        /// </summary>
        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsSingle() => Set(() => Binding.Cached = true);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsCached() => Set(() => Binding.Cached = true);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder AsTransient() => Set(() => Binding.Cached = false);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder WithArguments(params object[] args) => Set(() => Binding.Args.AddRange(DiContainer.Args(args)));
        public ScopeConcreteIdArgConditionCopyNonLazyBinder WhenInjectedInto<T>() => Set(() => Binding.WhenInto = typeof(T));
        public ScopeConcreteIdArgConditionCopyNonLazyBinder NonLazy() => Set(() => Binding.NonLazy = true);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder IfNotBound() => Set(() => Binding.IfNotBound = true);

        protected ScopeConcreteIdArgConditionCopyNonLazyBinder Set(Action change)
        {
            change();
            return this;
        }
    }

    public class FromBinderNonGeneric : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        internal FromBinderNonGeneric(Binding binding) : base(binding) { }

        public FromBinderNonGeneric To<T>()
        {
            Binding.Concrete = typeof(T);
            return this;
        }

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance) => Set(() => Binding.Make = _ => instance);
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod<T>(Func<T> method) => Set(() => Binding.Make = _ => method());
        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromMethod<T>(Func<InjectContext, T> method) => Set(() => Binding.Make = c => method(c));

        public ScopeConcreteIdArgConditionCopyNonLazyBinder FromComponentInHierarchy(bool includeInactive = true) =>
            Set(() => Binding.Make = _ => Object.FindObjectOfType(Binding.Concrete, includeInactive)
                ?? throw new ZenjectException($"No '{Binding.Concrete}' in the hierarchy."));
    }

    // BindFactory: the binding makes the factory (kept unless AsTransient); the factory's Create makes a product as chosen here.
    public class FactoryBinder<TValue> : ScopeConcreteIdArgConditionCopyNonLazyBinder
    {
        Func<List<(Type, object)>, object> _create;

        internal FactoryBinder(Binding binding) : base(binding)
        {
            var container = binding.Container;
            binding.Cached = true;
            binding.Make = _ => {
                var factory = (PlaceholderFactoryBase<TValue>)container.Instantiate(binding.Concrete, new List<(Type, object)>(binding.Args));
                factory.Creator = args => _create(args);
                return factory;
            };
            To<TValue>();
        }

        public FactoryBinder<TValue> To<T>() => Create(args => Binding.Container.Instantiate(typeof(T), args));

        public FactoryBinder<TValue> FromComponentInNewPrefab(Object prefab) =>
            Create(args => Binding.Container.InstantiatePrefabForComponent(typeof(TValue), prefab, args));

        public FactoryBinder<TValue> FromFactory<TFactory>()
        {
            object factory = null;
            return Create(args => {
                factory ??= Binding.Container.Instantiate(typeof(TFactory), new List<(Type, object)>());
                var create = typeof(TFactory).GetMethods().First(m => m.Name == "Create" && m.GetParameters().Length == args.Count);
                return create.Invoke(factory, BindingFlags.DoNotWrapExceptions, null, args.Select(a => a.Item2).ToArray(), null);
            });
        }

        public FactoryBinder<TValue> FromMethod(Func<DiContainer, TValue> method) => Create(_ => method(Binding.Container));

        protected FactoryBinder<TValue> Create(Func<List<(Type, object)>, object> create)
        {
            _create = create;
            return this;
        }
    }

    public class FactoryBinder<TParam1, TValue> : FactoryBinder<TValue>
    {
        internal FactoryBinder(Binding binding) : base(binding) { }

        public FactoryBinder<TValue> FromMethod(Func<DiContainer, TParam1, TValue> method) =>
            Create(args => method(Binding.Container, (TParam1)args[0].Item2));
    }
}
