// Stand-in for Unity.Collections: the native containers keep managed arrays and lists underneath; Dispose frees nothing.
using System;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public class WriteOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable
    {
        T[] _items;

        public NativeArray(int length, Allocator allocator) { _items = new T[length]; }

        public int Length => _items.Length;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

        /// <summary>
        /// Only this copy loses its array, and other copies of the struct still read it; Unity
        /// frees the memory they share.
        /// </summary>
        public void Dispose() { _items = null; }
    }

    public struct NativeList<T> : IDisposable
    {
        List<T> _items;

        public NativeList(Allocator allocator) { _items = new List<T>(); }

        public int Length => _items.Count;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public void Add(T value) => _items.Add(value);

        public List<T>.Enumerator GetEnumerator() => _items.GetEnumerator();

        public void Dispose() { _items = null; }
    }

    // One bucket of values per index; a job writes bucket i between BeginForEachIndex(i) and EndForEachIndex().
    public struct NativeStream : IDisposable
    {
        List<object>[] _buckets;

        public NativeStream(int bufferCount, Allocator allocator)
        {
            _buckets = new List<object>[bufferCount];
            for (int i = 0; i < bufferCount; i++) _buckets[i] = new List<object>();
        }

        public Writer AsWriter() => new Writer(_buckets);

        public void Dispose() { _buckets = null; }

        public struct Writer
        {
            readonly List<object>[] _buckets;
            List<object> _current;

            internal Writer(List<object>[] buckets) { _buckets = buckets; _current = null; }

            public void BeginForEachIndex(int foreachIndex) { _current = _buckets[foreachIndex]; }

            public void Write<T>(T value) where T : struct => _current.Add(value);

            public void EndForEachIndex() { _current = null; }
        }
    }
}
