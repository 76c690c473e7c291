/*
 * Keeps the list ordered by a comparer. Each insert is moved to a binary-searched position unless
 * NoSort is set. Items that raise PropertyChanged are subscribed, so a change of the named
 * property moves the item by removing and reinserting it. Subscriptions are added on insert and
 * dropped on remove and clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BrareRio.WPF
{
    /// <summary>
    /// An observable collection that keeps its items in the comparer's order: an added item goes
    /// to its place, and an item whose SortingCriterionProperty changes moves to its new place.
    /// With NoSort set, items keep the order they were added in.
    /// </summary>
    [Serializable]
    public class SortedObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;

        public SortedObservableCollection() : this(null)
        {
        }

        public SortedObservableCollection(IComparer<T> comparer)
        {
            _comparer = comparer ?? Comparer<T>.Default;
        }

        /// <summary>Name of the item property whose change re-sorts the item.</summary>
        public string SortingCriterionProperty { get; set; }

        public bool NoSort { get; set; }

        /// <summary>
        /// Each item goes through Add, so each one is placed and notified on its own.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        public void ForEach(Action<T> action)
        {
            foreach (var item in this)
                action(item);
        }

        /// <summary>
        /// This binary search returns the first index among the first count items whose item
        /// compares greater, so equal items stay in insertion order. With 1, 3, 3, 5 and a new 3,
        /// mid 2 moves lo to 3, then mid 3 moves hi to 3, and the new 3 lands at index 3.
        /// </summary>
        private int SortedIndex(T item, int count)
        {
            int lo = 0, hi = count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (_comparer.Compare(this[mid], item) <= 0)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        protected override void InsertItem(int index, T item)
        {
            // The caller's index is used only when NoSort is set.
            if (!NoSort)
                index = SortedIndex(item, Count);
            base.InsertItem(index, item);
            if (item is INotifyPropertyChanged npc)
                npc.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] is INotifyPropertyChanged npc)
                npc.PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
                if (item is INotifyPropertyChanged npc)
                    npc.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (NoSort || string.IsNullOrEmpty(SortingCriterionProperty) || e.PropertyName != SortingCriterionProperty || !(sender is T item))
                return;
            int oldIndex = IndexOf(item);
            if (oldIndex < 0)
                return;
            // Calling the base methods keeps the item's subscription in place, and the move shows
            // as a remove followed by an add.
            base.RemoveItem(oldIndex);
            int newIndex = SortedIndex(item, Count);
            base.InsertItem(newIndex, item);
        }
    }
}
