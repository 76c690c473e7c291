/*
 * Keeps items ordered by an integer priority, lowest first, in a SortedSet that every public
 * member accesses under one lock. Ties in priority are ordered by the items' own CompareTo, and
 * items are found by CompareTo returning 0, so item comparison defines both order and identity.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Analysis
{
    public class PriorityQueue<T> where T : class, System.IComparable
    {
        private readonly object lockObject = new object();
        /// <summary>
        /// Orders by Priority and then by item; two entries that compare as 0 count as one entry in
        /// the SortedSet.
        /// </summary>
        private class QueueItem : System.IComparable
        {
            public int Priority;
            public T Item;

            public QueueItem(int priority, T item)
            {
                Priority = priority;
                Item = item;
            }

            public int CompareTo(object obj)
            {
                QueueItem qi = obj as QueueItem;
                if (Priority < qi.Priority)
                {
                    return -1;
                }
                else if (Priority == qi.Priority)
                {
                    return Item.CompareTo(qi.Item);
                }
                return 1;
            }
        }

        public bool ContainsItem(T item)
        {
            lock (lockObject)
            {
                return getQItem(item) != null;
            }
        }
        /// <summary>
        /// Only lowers a priority. The entry is removed and re-added because a SortedSet does not
        /// reorder an element whose key changes in place.
        /// </summary>
        public void SetPriority(T item, int priority)
        {
            lock (lockObject)
            {
                QueueItem qi = getQItem(item);
                if (qi != null && priority < qi.Priority)
                {
                    _set.Remove(qi);
                    qi.Priority = priority;
                    _set.Add(qi);
                }
            }
        }
        public int Count
        {
            get
            {
                lock (lockObject)
                {
                    return _set.Count;
                }
            }
        }

        private readonly SortedSet<QueueItem> _set = new SortedSet<QueueItem>();

        /// <summary>
        /// An item that compares equal to one already queued with the same priority is not added,
        /// since SortedSet.Add rejects it; with a different priority a second entry is stored.
        /// </summary>
        public void Push(int priority, T item)
        {
            lock (lockObject)
            {
                _set.Add(new QueueItem(priority, item));
            }
        }
        /// <summary>
        /// Returns the entry with the lowest priority, or null when the queue is empty.
        /// </summary>
        public T Pop()
        {
            lock (lockObject)
            {
                if (_set.Count > 0)
                {
                    QueueItem qi = _set.First();
                    _set.Remove(qi);
                    return qi.Item;
                }
            }
            return null;
        }
        public void Remove(T item)
        {
            lock (lockObject)
            {
                QueueItem qi = getQItem(item);
                if (qi != null)
                {
                    _set.Remove(qi);
                }
            }
        }

        public List<T> ToList()
        {
            List<T> items = new List<T>();
            lock (lockObject)
            {
                foreach (QueueItem qi in _set)
                {
                    items.Add(qi.Item);
                }
            }
            return items;
        }

        /// <summary>
        /// Scans linearly, so callers must hold lockObject; returns the first entry in queue order
        /// whose item compares as 0.
        /// </summary>
        private QueueItem getQItem(T item)
        {
            foreach (QueueItem qi in _set)
            {
                if (qi.Item.CompareTo(item) == 0)
                {
                    return qi;
                }
            }
            return null;
        }
    }
}
