using System.Collections.Generic;

namespace Studio.Backend.Client
{
    /// <summary>
    /// A dictionary whose keys may carry several values, kept in the order they were added.
    /// </summary>
    public class Multimap<TKey, TValue> : Dictionary<TKey, IList<TValue>>
    {
        public void Add(TKey key, TValue value)
        {
            if (TryGetValue(key, out IList<TValue> values))
                values.Add(value);
            else
                base.Add(key, new List<TValue> { value });
        }

        public void Add(Multimap<TKey, TValue> other)
        {
            foreach (KeyValuePair<TKey, IList<TValue>> pair in other)
                foreach (TValue value in pair.Value)
                    Add(pair.Key, value);
        }
    }
}
