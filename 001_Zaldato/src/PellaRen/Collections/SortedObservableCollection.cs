using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PellaRen.Collections
{
    /// <summary>
    /// An observable collection that keeps its items sorted: each item is inserted after the
    /// items that do not sort after it. Contains, Remove and Get find items by their Equals.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> comparer;

        /// <summary>
        /// A null comparer sorts by the items' own order; null items start the collection empty.
        /// </summary>
        public SortedObservableCollection(IComparer<T> comparer, IEnumerable<T> items)
        {
            this.comparer = comparer ?? Comparer<T>.Default;
            if (items != null)
            {
                foreach (T item in items)
                {
                    Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the held item equal to key, or the default when there is none.
        /// </summary>
        public T Get(T key)
        {
            int index = IndexOf(key);
            return index < 0 ? default(T) : this[index];
        }

        protected override void InsertItem(int index, T item)
        {
            index = Count;
            while (index > 0 && comparer.Compare(this[index - 1], item) > 0)
            {
                index--;
            }
            base.InsertItem(index, item);
        }
    }
}
