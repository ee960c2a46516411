// Stand-in for Unity.Collections.LowLevel.Unsafe: UnsafeList and UnsafeHashMap keep managed collections; UnsafeUtility allocates real native memory.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Unity.Collections.LowLevel.Unsafe
{
    public struct UnsafeList<T> : IDisposable
    {
        List<T> _items;

        public UnsafeList(int initialCapacity, Allocator allocator) { _items = new List<T>(initialCapacity); }

        public bool IsCreated => _items != null;

        public int Length => _items?.Count ?? 0;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public void Add(in T value) => _items.Add(value);

        public void Clear() => _items?.Clear();

        public List<T>.Enumerator GetEnumerator() => _items.GetEnumerator();

        public void Dispose() { _items = null; }
    }

    public struct UnsafeHashMap<TKey, TValue> : IDisposable
    {
        Dictionary<TKey, TValue> _map;

        public UnsafeHashMap(int initialCapacity, Allocator allocator) { _map = new Dictionary<TKey, TValue>(initialCapacity); }

        public TValue this[TKey key] { get => _map[key]; set => _map[key] = value; }

        public bool TryGetValue(TKey key, out TValue item) => _map.TryGetValue(key, out item);

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => _map.GetEnumerator();

        public void Dispose() { _map = null; }
    }

    public static unsafe class UnsafeUtility
    {
        /// <summary>
        /// Guessed from the size as the largest power of two up to 16 that divides it (12 bytes
        /// give 4), so four single bytes give 4 where Unity gives 1.
        /// </summary>
        public static int AlignOf<T>() where T : struct
        {
            int size = System.Runtime.CompilerServices.Unsafe.SizeOf<T>(), align = 1;
            while (align < size && align < 16 && size % (align * 2) == 0) align *= 2;
            return align;
        }

        public static void* MallocTracked(long size, int alignment, Allocator allocator, int callstacksToSkip)
            => NativeMemory.AlignedAlloc((nuint)size, (nuint)alignment);

        public static void MemSet(void* destination, byte value, long size) => NativeMemory.Fill(destination, (nuint)size, value);

        public static void FreeTracked(void* memory, Allocator allocator) => NativeMemory.AlignedFree(memory);
    }
}
