/*
 * Pooled event objects: GetPooled takes an instance from a static pool, creating one with new T()
 * when the pool is empty, and Dispose returns it. The data variant also stores its argument in
 * Value. Release resets nothing, so a reused instance keeps its old Value until GetPooled(data)
 * overwrites it.
 */
using System;
using UnityEngine.Pool;

namespace Script.Supports.Events
{
    ///<summary>
    /// 인자가 없는 커스텀 이벤트의 기반 클래스.
    /// </summary>
    public class CustomEvent<T> : IDisposable where T : CustomEvent<T>, new()
    {
        /// <summary>
        /// A static field in a generic class gives each concrete event type its own pool.
        /// </summary>
        static readonly ObjectPool<T> s_Pool = new ObjectPool<T>(() => new T());

        public static T GetPooled()
        {
            return s_Pool.Get();
        }

        public void Dispose()
        {
            // The cast holds only when the subclass names itself as T, as NGUIKeyDownEvent does.
            s_Pool.Release((T)this);
        }
    }

    /// <summary>
    /// 인자가 있는 커스텀 이벤트의 기반 클래스.
    /// </summary>
    public class CustomEvent<TEvent, TData> : CustomEvent<TEvent> where TEvent : CustomEvent<TEvent, TData>, new()
    {
        public TData Value { get; private set; }

        public static TEvent GetPooled(TData data)
        {
            var evt = GetPooled();
            evt.Value = data;
            return evt;
        }
    }
}
