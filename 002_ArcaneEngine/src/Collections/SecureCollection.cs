/*
 * Wraps a List<T> and takes a lock on that same list in every member, so each call runs alone
 * against the others. A sequence of calls, such as Count followed by the indexer, is still not
 * atomic as a whole.
 */
using System;
using System.Collections.Generic;

namespace Oblivion.Collections
{
    /// <summary>
    /// A list whose members lock it, so several threads may use it at once.
    /// </summary>
    public sealed class SecureCollection<T> : IDisposable
    {
        private List<T> Items = new List<T>();

        public int Count
        {
            get { lock (Items) return Items.Count; }
        }

        public T this[int Index]
        {
            get { lock (Items) return Items[Index]; }
        }

        /// <summary>
        /// Always returns true; duplicates and null items are both kept.
        /// </summary>
        public bool Add(T Item)
        {
            lock (Items)
            {
                Items.Add(Item);
                return true;
            }
        }

        public bool Remove(T Item)
        {
            lock (Items) return Items.Remove(Item);
        }

        public T Find(Predicate<T> Match)
        {
            lock (Items) return Items.Find(Match);
        }

        public void Dispose()
        {
            lock (Items) Items.Clear();
        }
    }
}
