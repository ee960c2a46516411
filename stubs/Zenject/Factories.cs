// Stand-in for Zenject: factories (their Create goes through the BindFactory binding) and lazy injection.
using System;
using System.Collections.Generic;
using System.Linq;
using Object = UnityEngine.Object;

namespace Zenject
{
    public interface IFactory { }
    public interface IFactory<TValue> : IFactory { TValue Create(); }
    public interface IFactory<TParam1, TValue> : IFactory { TValue Create(TParam1 param); }

    public abstract class PlaceholderFactoryBase<TValue> : IFactory
    {
        internal Func<List<(Type, object)>, object> Creator;

        protected TValue CreateInternal(params (Type, object)[] args) =>
            Creator != null ? (TValue)Creator(args.ToList()) : throw new ZenjectException($"'{GetType()}' was not made by a BindFactory binding.");
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>, IFactory<TValue>
    {
        public virtual TValue Create() => CreateInternal();
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param1) => CreateInternal((typeof(TParam1), param1));
    }

    /// <summary>
    /// Unlike Zenject, whose two- to four-parameter placeholder factories also implement the
    /// matching IFactory interfaces, these stub classes implement only IFactory, and the stub
    /// declares no IFactory with more than one parameter.
    /// </summary>
    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2) => CreateInternal((typeof(TParam1), param1), (typeof(TParam2), param2));
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3) =>
            CreateInternal((typeof(TParam1), param1), (typeof(TParam2), param2), (typeof(TParam3), param3));
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactoryBase<TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4) =>
            CreateInternal((typeof(TParam1), param1), (typeof(TParam2), param2), (typeof(TParam3), param3), (typeof(TParam4), param4));
    }

    // Clones the prefab it is given and returns its injected T.
    public class PrefabFactory<T> : IFactory<Object, T>
    {
        [Inject] DiContainer Container { get; set; }

        public T Create(Object prefab) => Container.InstantiatePrefabForComponent<T>(prefab);
    }

    public class LazyInject<T>
    {
        readonly InjectContext _context;
        bool _resolved;
        T _value;

        internal LazyInject(InjectContext context)
        {
            _context = context;
        }

        public T Value
        {
            get {
                if (!_resolved) {
                    _value = (T)_context.Container.Resolve(_context);
                    _resolved = true;
                }
                return _value;
            }
        }
    }
}
