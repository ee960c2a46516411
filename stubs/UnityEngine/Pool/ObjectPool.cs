// Stand-in for the Unity engine's UnityEngine.Pool: ObjectPool keeps released objects for reuse and calls its callbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> _free = new Stack<T>();
        readonly Func<T> _create;
        readonly Action<T> _onGet, _onRelease, _onDestroy;
        readonly bool _collectionCheck;
        readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            _create = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            _onGet = actionOnGet;
            _onRelease = actionOnRelease;
            _onDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            // A maxSize of zero or less is kept as given, whereas Unity throws ArgumentException;
            // defaultCapacity is ignored.
            _maxSize = maxSize;
        }

        public T Get()
        {
            T element = _free.Count > 0 ? _free.Pop() : _create();
            _onGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (_collectionCheck && _free.Contains(element)) {
                throw new InvalidOperationException("The object is already in the pool.");
            }
            _onRelease?.Invoke(element);
            if (_free.Count < _maxSize) {
                _free.Push(element);
            }
            else {
                _onDestroy?.Invoke(element);
            }
        }
    }
}
