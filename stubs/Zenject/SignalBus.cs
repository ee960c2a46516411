// Stand-in for Zenject: SignalBus delivers declared signals to their subscribers; a bus hands signals declared in a parent container to the parent's bus.
using System;
using System.Collections.Generic;

namespace Zenject
{
    public class SignalBus
    {
        readonly DiContainer _container;
        readonly Dictionary<Type, List<(Delegate key, Action<object> call)>> _subscriptions = new();

        public SignalBus(DiContainer container)
        {
            _container = container;
        }

        public void Subscribe<TSignal>(Action<TSignal> callback) => Add(typeof(TSignal), callback, s => callback((TSignal)s));
        public void Subscribe<TSignal>(Action callback) => Add(typeof(TSignal), callback, _ => callback());
        public void Unsubscribe<TSignal>(Action<TSignal> callback) => Remove(typeof(TSignal), callback, true);
        public void Unsubscribe<TSignal>(Action callback) => Remove(typeof(TSignal), callback, true);
        public void TryUnsubscribe<TSignal>(Action<TSignal> callback) => Remove(typeof(TSignal), callback, false);
        public void TryUnsubscribe<TSignal>(Action callback) => Remove(typeof(TSignal), callback, false);
        public void Fire<TSignal>() => Fire(typeof(TSignal), null, true);
        public void Fire<TSignal>(TSignal signal) => Fire(signal?.GetType() ?? typeof(TSignal), signal, true);
        public void TryFire<TSignal>(TSignal signal) => Fire(signal?.GetType() ?? typeof(TSignal), signal, false);

        SignalBus Owner(Type type, bool required)
        {
            if (_container.Signals.Contains(type)) {
                return this;
            }
            var owner = _container.Parent?.TryResolve<SignalBus>()?.Owner(type, false);
            return owner != null || !required ? owner : throw new ZenjectException($"Signal '{type.Name}' has not been declared.");
        }

        void Add(Type type, Delegate key, Action<object> call)
        {
            var subscriptions = Owner(type, true)._subscriptions;
            if (!subscriptions.TryGetValue(type, out var list)) {
                subscriptions[type] = list = new List<(Delegate, Action<object>)>();
            }
            // The same callback can be added twice here and is then called twice per signal,
            // whereas Zenject throws on a second subscription with the same callback.
            list.Add((key, call));
        }

        void Remove(Type type, Delegate key, bool required)
        {
            var owner = Owner(type, required);
            int index = -1;
            if (owner != null && owner._subscriptions.TryGetValue(type, out var list)) {
                index = list.FindIndex(s => s.key.Equals(key));
                if (index >= 0) {
                    list.RemoveAt(index);
                }
            }
            if (index < 0 && required) {
                throw new ZenjectException($"Unsubscribed from '{type.Name}' without a subscription.");
            }
        }

        void Fire(Type type, object signal, bool required)
        {
            var owner = Owner(type, required);
            if (owner == null || !owner._subscriptions.TryGetValue(type, out var list)) {
                return;
            }
            signal ??= Activator.CreateInstance(type);
            foreach (var subscription in list.ToArray()) {
                subscription.call(signal);
            }
        }
    }

    public static class SignalBusInstaller
    {
        public static void Install(DiContainer container) => container.BindSignalBus();
    }
}
