// Stand-in for Zenject: DiContainer keeps bindings, resolves them (parent containers included) and injects objects.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<Type, (ConstructorInfo ctor, MemberInfo[] members)> s_Types = new();

        readonly List<Binding> _bindings = new();
        readonly List<Binding> _pending = new();
        readonly Dictionary<Type, List<Binding>> _byContract = new();
        readonly HashSet<object> _queued = new(ReferenceEqualityComparer.Instance);
        internal readonly HashSet<Type> Signals = new();
        internal readonly Dictionary<Type, int> LateDisposableOrder = new();
        internal readonly Dictionary<Type, int> InitializableOrder = new();
        internal DiContainer Parent { get; }

        public DiContainer(DiContainer parent = null)
        {
            Parent = parent;
        }

        #region Binding

        internal FromBinderNonGeneric Bind(IEnumerable<Type> contracts, Type concrete)
        {
            var binding = new Binding(this, contracts.Distinct().ToList(), concrete);
            _pending.Add(binding);
            return new FromBinderNonGeneric(binding);
        }

        public FromBinderNonGeneric Bind<T>() => Bind(new[] { typeof(T) }, typeof(T));
        public FromBinderNonGeneric BindInterfacesTo<T>() => BindInterfacesTo(typeof(T));
        public FromBinderNonGeneric BindInterfacesTo(Type type) => Bind(type.GetInterfaces(), type);
        public FromBinderNonGeneric BindInterfacesAndSelfTo<T>() => Bind(typeof(T).GetInterfaces().Append(typeof(T)), typeof(T));


        public ScopeConcreteIdArgConditionCopyNonLazyBinder BindInstance<T>(T instance) => Bind<T>().FromInstance(instance);

        public FactoryBinder<TValue> BindFactory<TValue, TFactory>() => new(Bind<TFactory>().Binding);
        public FactoryBinder<TParam1, TValue> BindFactory<TParam1, TValue, TFactory>() => new(Bind<TFactory>().Binding);
        /// <summary>
        /// The binders for two to four parameters are plain FactoryBinder&lt;TValue&gt;. Unlike
        /// Zenject's factory binders, they offer no FromMethod that receives those parameters, and
        /// only the one-parameter binder does.
        /// </summary>
        public FactoryBinder<TValue> BindFactory<TParam1, TParam2, TValue, TFactory>() => new(Bind<TFactory>().Binding);
        public FactoryBinder<TValue> BindFactory<TParam1, TParam2, TParam3, TValue, TFactory>() => new(Bind<TFactory>().Binding);
        public FactoryBinder<TValue> BindFactory<TParam1, TParam2, TParam3, TParam4, TValue, TFactory>() => new(Bind<TFactory>().Binding);

        public void BindLateDisposableExecutionOrder<T>(int order) => LateDisposableOrder[typeof(T)] = order;
        public void BindInitializableExecutionOrder<T>(int order) => InitializableOrder[typeof(T)] = order;

        // A signal declared here is owned by this container's SignalBus, bound here once.
        public void DeclareSignal<T>()
        {
            Signals.Add(typeof(T));
            BindSignalBus();
        }

        internal void BindSignalBus()
        {
            Flush();
            if (!_byContract.ContainsKey(typeof(SignalBus))) {
                Bind<SignalBus>().AsSingle();
            }
        }

        public void Install<TInstaller>() where TInstaller : InstallerBase => Instantiate<TInstaller>().InstallBindings();

        public bool HasBinding<T>() => HasBinding(typeof(T));

        internal bool HasBinding(Type type)
        {
            Flush();
            return _byContract.TryGetValue(type, out var list) && list.Any(b => b.WhenInto == null) || Parent != null && Parent.HasBinding(type);
        }

        // Bindings take effect once their fluent chain is over: at the next Bind, lookup or install step.
        void Flush()
        {
            if (_pending.Count == 0) {
                return;
            }
            var pending = _pending.ToArray();
            _pending.Clear();
            foreach (var binding in pending) {
                if (binding.IfNotBound) {
                    // The lifecycle interfaces go with the binding's own contracts: kept if any of those is new.
                    bool fresh = binding.Contracts.Any(t => !Lifecycle(t) && !HasBinding(t));
                    binding.Contracts.RemoveAll(t => Lifecycle(t) ? !fresh : HasBinding(t));
                    if (binding.Contracts.Count == 0) {
                        continue;
                    }
                }
                _bindings.Add(binding);
                foreach (var contract in binding.Contracts) {
                    if (!_byContract.TryGetValue(contract, out var list)) {
                        _byContract[contract] = list = new List<Binding>();
                    }
                    list.Add(binding);
                }
            }
        }

        static bool Lifecycle(Type type) => type == typeof(IInitializable) || type == typeof(IDisposable) || type == typeof(ITickable)
            || type == typeof(ILateTickable) || type == typeof(ILateDisposable);

        #endregion

        #region Resolving

        public T Resolve<T>() => (T)Resolve(typeof(T));
        public object Resolve(Type type) => Resolve(new InjectContext(this, type, null, false));

        internal T TryResolve<T>() where T : class => (T)Resolve(new InjectContext(this, typeof(T), null, true));

        internal object Resolve(InjectContext context)
        {
            var type = context.MemberType;
            if (type == typeof(DiContainer)) {
                return this;
            }
            for (var container = this; container != null; container = container.Parent) {
                var matches = container.Matches(context);
                if (matches.Count > 1) {
                    throw new ZenjectException($"Found {matches.Count} bindings for '{type}' where one was asked for.");
                }
                if (matches.Count == 1) {
                    return matches[0].Get(context);
                }
            }
            var generic = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            if (generic == typeof(LazyInject<>)) {
                var inner = new InjectContext(this, type.GetGenericArguments()[0], context.ObjectType, context.Optional);
                return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { inner }, null);
            }
            if (generic == typeof(List<>)) {
                var inner = new InjectContext(this, type.GetGenericArguments()[0], context.ObjectType, true);
                var all = (IList)Activator.CreateInstance(type);
                for (var container = this; container != null; container = container.Parent) {
                    container.Matches(inner).ForEach(b => all.Add(b.Get(inner)));
                }
                return all;
            }
            if (context.Optional) {
                return null;
            }
            throw new ZenjectException($"Unable to resolve '{type}'" + (context.ObjectType != null ? $" while building '{context.ObjectType}'." : "."));
        }

        // The local bindings that fit; a binding made for this very target wins over plain ones.
        List<Binding> Matches(InjectContext context)
        {
            Flush();
            if (!_byContract.TryGetValue(context.MemberType, out var list)) {
                return new List<Binding>();
            }
            var matches = list.Where(b => b.WhenInto == null || context.ObjectType != null && b.WhenInto.IsAssignableFrom(context.ObjectType)).ToList();
            if (matches.Count > 1 && matches.Any(b => b.WhenInto != null)) {
                matches.RemoveAll(b => b.WhenInto == null);
            }
            return matches;
        }

        // Every unconditioned binding of T made in this container, in binding order.
        internal List<T> ResolveLocal<T>() where T : class
        {
            Flush();
            return _bindings.Where(b => b.WhenInto == null && b.Contracts.Contains(typeof(T)))
                .Select(b => (T)b.Get(new InjectContext(this, typeof(T), null, false)))
                .Distinct<T>(ReferenceEqualityComparer.Instance).ToList();
        }

        // NonLazy bindings, then the objects queued for injection.
        internal void ResolveRoots()
        {
            Flush();
            foreach (var binding in _bindings.Where(b => b.NonLazy).ToList()) {
                binding.Get(new InjectContext(this, binding.Contracts.FirstOrDefault() ?? binding.Concrete, null, false));
            }
            foreach (var instance in _queued.ToList()) {
                InjectIfQueued(instance);
            }
        }

        #endregion

        #region Injecting

        public void QueueForInject(object instance) => _queued.Add(instance);

        internal void InjectIfQueued(object instance)
        {
            if (instance != null && _queued.Remove(instance)) {
                Inject(instance);
            }
        }

        public void Inject(object injectable) => Inject(injectable, new List<(Type, object)>());

        internal void Inject(object injectable, List<(Type, object)> args)
        {
            _queued.Remove(injectable);
            var type = injectable.GetType();
            foreach (var member in Analyze(type).members) {
                switch (member) {
                    case FieldInfo field:
                        field.SetValue(injectable, Value(field.FieldType, field.GetCustomAttribute<InjectAttribute>().Optional, null, type, args));
                        break;
                    case PropertyInfo property:
                        property.SetValue(injectable, Value(property.PropertyType, property.GetCustomAttribute<InjectAttribute>().Optional, null, type, args));
                        break;
                    case MethodInfo method:
                        method.Invoke(injectable, BindingFlags.DoNotWrapExceptions, null, Values(method, type, args), null);
                        break;
                }
            }
        }

        public T Instantiate<T>(IEnumerable<object> extraArgs = null) => (T)Instantiate(typeof(T), Args(extraArgs));

        internal object Instantiate(Type type, List<(Type, object)> args)
        {
            var instance = Construct(type, args);
            Inject(instance, args);
            return instance;
        }

        internal object Construct(Type type, List<(Type, object)> args)
        {
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type)) {
                throw new ZenjectException($"Cannot build '{type}' with new.");
            }
            var ctor = Analyze(type).ctor;
            if (ctor == null) {
                return Activator.CreateInstance(type);
            }
            return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, Values(ctor, type, args), null);
        }

        object[] Values(MethodBase method, Type into, List<(Type, object)> args) =>
            method.GetParameters().Select(p => Value(p.ParameterType, p.GetCustomAttribute<InjectAttribute>()?.Optional == true || p.HasDefaultValue,
                p.HasDefaultValue ? p.DefaultValue : null, into, args)).ToArray();

        // An extra argument of a fitting type first (each used once), else the container.
        object Value(Type type, bool optional, object fallback, Type into, List<(Type type, object value)> args)
        {
            int index = args.FindIndex(a => type.IsAssignableFrom(a.type));
            if (index >= 0) {
                var value = args[index].value;
                args.RemoveAt(index);
                return value;
            }
            return Resolve(new InjectContext(this, type, into, optional)) ?? fallback;
        }

        internal static List<(Type, object)> Args(IEnumerable<object> values) =>
            values == null ? new List<(Type, object)>() : values.Where(v => v != null).Select(v => (v.GetType(), v)).ToList();

        // The [Inject] constructor, else the public one (or failing that any) with the most parameters; then
        // [Inject] fields and properties, then [Inject] methods, base classes first.
        static (ConstructorInfo ctor, MemberInfo[] members) Analyze(Type type) => s_Types.GetOrAdd(type, t => {
            var ctors = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                ?? ctors.Where(c => c.IsPublic).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object); b = b.BaseType) {
                chain.Insert(0, b);
            }
            var members = chain.SelectMany(b => b.GetFields(Members).Cast<MemberInfo>().Concat(b.GetProperties(Members)))
                .Concat(chain.SelectMany(b => b.GetMethods(Members)))
                .Where(m => m.IsDefined(typeof(InjectAttribute))).ToArray();
            return (ctor, members);
        });

        #endregion

        #region Prefabs

        public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
        {
            var gameObject = Clone(prefab, out bool active);
            gameObject.transform.SetParent(parentTransform, false);
            gameObject.transform.position = position;
            gameObject.transform.rotation = rotation;
            InjectGameObject(gameObject, null, null);
            gameObject.SetActive(active);
            return gameObject;
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, IEnumerable<object> extraArgs = null) =>
            (T)InstantiatePrefabForComponent(typeof(T), prefab, Args(extraArgs));

        internal object InstantiatePrefabForComponent(Type type, Object prefab, List<(Type, object)> args)
        {
            var gameObject = Clone(prefab, out bool active);
            var component = gameObject.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType)
                ?? throw new ZenjectException($"Prefab '{prefab.name}' has no component '{type}'.");
            InjectGameObject(gameObject, component, args);
            gameObject.SetActive(active);
            return component;
        }

        // The clone is made inactive so that its scripts are injected before they wake.
        static GameObject Clone(Object prefab, out bool active)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject
                ?? throw new ZenjectException($"'{prefab}' is not a prefab.");
            active = source.activeSelf;
            source.SetActive(false);
            try {
                return Object.Instantiate(source);
            }
            finally {
                source.SetActive(active);
            }
        }

        internal void InjectGameObject(GameObject gameObject, Component withArgs, List<(Type, object)> args)
        {
            foreach (var behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true)) {
                Inject(behaviour, behaviour == withArgs ? args : new List<(Type, object)>());
            }
        }

        #endregion
    }

    // One binding: its contracts, how an instance is made, and whether it is kept.
    sealed class Binding
    {
        internal readonly DiContainer Container;
        internal readonly List<Type> Contracts;
        internal Type Concrete;
        internal Func<InjectContext, object> Make;
        internal bool Cached, NonLazy, IfNotBound;
        internal Type WhenInto;
        internal readonly List<(Type, object)> Args = new();
        object _instance;
        bool _made, _making;

        internal Binding(DiContainer container, List<Type> contracts, Type concrete)
        {
            Container = container;
            Contracts = contracts;
            Concrete = concrete;
        }

        internal object Get(InjectContext context)
        {
            if (_made) {
                return _instance;
            }
            if (_making && Make == null) {
                throw new ZenjectException($"Circular dependency while building '{Concrete}'.");
            }
            _making = true;
            try {
                var args = new List<(Type, object)>(Args);
                var instance = Make != null ? Make(context) : Container.Construct(Concrete, args);
                if (Cached) {
                    _instance = instance;
                    _made = true;
                }
                if (Make == null) {
                    Container.Inject(instance, args);
                }
                else {
                    Container.InjectIfQueued(instance);
                }
                return instance;
            }
            finally {
                _making = false;
            }
        }
    }
}
