/*
 * Keeps item view components in step with the children of a root visual element. The injected
 * factory makes each item from a data value, appends it to Items and RootElement, and later
 * removals take it out of both. Every add, remove, range removal or clear raises ListChanged
 * afterwards. Data lookups scan linearly using TData's IEquatable equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class ListViewComponent<TData, TAbstract, TConcrete> : IListViewComponent<TData, TAbstract>
        where TData : IEquatable<TData>
        where TConcrete : class, TAbstract, IToolkitViewComponent, IDataViewComponent<TData>
    {
        public event Action ListChanged;

        private readonly IFactory<TData, TConcrete> _itemFactory;

        public VisualElement RootElement { get; }
        /// <summary>
        /// Position i here should match child i of RootElement, and changes made straight to this
        /// list skip RootElement and ListChanged.
        /// </summary>
        public List<TConcrete> Items { get; } = new();
        public int Count => Items.Count;
        public TAbstract this[int index] => Items[index];

        public ListViewComponent(VisualElement rootElement, IFactory<TData, TConcrete> itemFactory)
        {
            RootElement = rootElement;
            _itemFactory = itemFactory;
        }
        
        public TAbstract CreateItem(TData data)
        {
            var item = _itemFactory.Create(data);
            Items.Add(item);
            RootElement.Add(item.RootElement);
            ListChanged?.Invoke();
            return item;
        }
        
        /// <summary>
        /// Returns the first item whose current Data equals the argument, so a later duplicate is
        /// never found.
        /// </summary>
        public bool TryGetItem(TData data, out TAbstract item)
        {
            foreach (var existingItem in Items)
            {
                if (EqualityComparer<TData>.Default.Equals(data, existingItem.Data))
                {
                    item = existingItem;
                    return true;
                }
            }

            item = default;
            return false;
        }

        public bool RemoveItem(TAbstract item)
        {
            // An implementation other than TConcrete cannot be in this list, so it is reported as
            // not removed.
            if (item is not TConcrete concreteItem)
            {
                return false;
            }

            var result = Items.Remove(concreteItem);

            if (result)
            {
                RootElement.Remove(concreteItem.RootElement);
                ListChanged?.Invoke();
            }

            return result;
        }

        public bool RemoveItem(TData data, out TAbstract removedItem)
        {
            // Tracks the index so that the first match is removed with RemoveAt, and returns at
            // once after that removal.
            for (var itemIndex = 0; itemIndex < Items.Count; itemIndex++)
            {
                var item = Items[itemIndex];

                if (EqualityComparer<TData>.Default.Equals(data, item.Data))
                {
                    Items.RemoveAt(itemIndex);
                    RootElement.Remove(item.RootElement);
                    ListChanged?.Invoke();
                    removedItem = item;
                    return true;
                }
            }

            removedItem = default;
            return false;
        }

        public void RemoveRange(int index, int count)
        {
            // Throws for a negative index or count, or a range past the end, before any child is
            // touched.
            Items.RemoveRange(index, count);
            // Removes children backwards so that lower indexes stay valid, capped at childCount.
            // For example, index 2 and count 3 with four children removes child 3, then child 2.
            for (var elementIndex = Math.Min(RootElement.childCount, index + count) - 1; elementIndex >= index; elementIndex--)
            {
                RootElement.RemoveAt(elementIndex);
            }
            ListChanged?.Invoke();
        }

        public void ClearItems()
        {
            Items.Clear();
            RootElement.Clear();
            ListChanged?.Invoke();
        }
        
        /// <summary>
        /// The struct enumerator lets foreach on this type run without boxing, while the interface
        /// versions below box the List enumerator.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(Items.GetEnumerator());
        }

        IEnumerator<TAbstract> IEnumerable<TAbstract>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Type-safe enumeration operates on TAbstract instead of TConcrete.
        /// </summary>
        public struct Enumerator : IEnumerator<TAbstract>
        {
            private List<TConcrete>.Enumerator _enumerator;
            
            public TAbstract Current => _enumerator.Current;
            object IEnumerator.Current => _enumerator.Current;
            
            public Enumerator(List<TConcrete>.Enumerator enumerator)
            {
                _enumerator = enumerator;
            }

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            void IEnumerator.Reset()
            {
                // The cast boxes a copy, so after Reset that copy is unboxed back into the field,
                // or the field would stay unreset.
                var enumerator = (IEnumerator)_enumerator;
                enumerator.Reset();
                _enumerator = (List<TConcrete>.Enumerator)enumerator;
            }

            public void Dispose()
            {
                _enumerator.Dispose();
            }
        }
    }
}
