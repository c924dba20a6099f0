/*
 * Joins several browsable collections into one collection for the project view, keeping the order
 * in which they were added. Positions run through the parts in that order: the indexer, IndexOf
 * and enumeration count the first part's items first and then go on with the next part. Settings
 * such as page size, preload attributes, filter, sorter, refresh and suspension are handed to
 * every part already added. The change events of each part that raises events are raised again
 * with the container as sender. Dispose detaches from every part and disposes only the filtering
 * ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// The collection of the project view: the collections of every client (filtered exportable
    /// objects, import targets) one after the other, with their change events passed on.
    /// </summary>
    [Private]
    internal class VciBrowsableCollectionContainer : IBrowsableCollection, IBrowsableCollectionEvents
    {
        /// <summary>
        /// The parts in the order they were added; every position-based member walks this list in
        /// this order, so the order decides which item has which index.
        /// </summary>
        private readonly List<IBrowsableCollection> m_Collections = new List<IBrowsableCollection>();
        private readonly BrowsableCollectionBehavior m_Behavior;
        private readonly object m_SyncRoot = new object();
        /// <summary>
        /// Kept apart from the parts so GetPreloadAttributes gives an empty array, not null, both
        /// before any call and after null was set.
        /// </summary>
        private string[] m_PreloadAttributes = new string[0];
        private int m_PageSize;
        private bool m_IsDisposed;

        /// <summary>
        /// The behavior is only reported through Behavior; it is not handed to the added parts.
        /// </summary>
        internal VciBrowsableCollectionContainer(BrowsableCollectionBehavior behavior)
        {
            m_Behavior = behavior;
        }

        /// <summary>
        /// Appends a collection; its changes are raised as changes of the container from now on.
        /// </summary>
        internal void AddCollection(IBrowsableCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            m_Collections.Add(collection);

            // Only parts that raise events are subscribed; other parts still count for indexing
            // and Count, but their changes reach no listener of the container.
            if (collection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent += OnCollectionChanged;
                events.ObjectChangedEvent += OnObjectChanged;
                events.TypeChangedEvent += OnTypeChanged;
            }

            // The added collection's items are new items of the container.
            if (CollectionChangedEvent != null && collection.Count > 0)
            {
                // One Add hint per item lets a listener insert the new items without a full
                // resynchronisation; with no listener or an empty part nothing is raised.
                var hints = collection.Select(browsable => new BrowsableCollectionEventArgs(browsable, BrowsableCollectionEventReason.Add)).ToList();
                CollectionChangedEvent(this, new BrowsableCollectionChangedEventArgs(hints));
            }
        }

        /// <summary>
        /// Only the filtering collections (the exportable objects) are filtered; the import targets
        /// stay as they are.
        /// </summary>
        internal void ApplyVciFilter(IBrowsingFilter filter)
        {
            foreach (var collection in m_Collections.OfType<VciFilteringBrowsableCollection>())
            {
                collection.ApplyFilter(filter);
            }
        }

        #region IBrowsableCollection

        public IBrowsable this[int index]
        {
            get
            {
                // Example: with parts of 3 and 2 items, index 4 is not below 3, so it becomes 1
                // and the second part's item 1 is returned. An index at or past the total Count
                // runs past the last part and throws.
                foreach (var collection in m_Collections)
                {
                    if (index < collection.Count)
                    {
                        return collection[index];
                    }

                    index -= collection.Count;
                }

                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// Summed again on every read, so it follows the parts' current sizes without any cached
        /// total.
        /// </summary>
        public int Count => m_Collections.Sum(collection => collection.Count);

        public object SyncRoot => m_SyncRoot;

        public bool IsSynchronized => false;

        public bool IsDisposed => m_IsDisposed;

        public int PageSize
        {
            get
            {
                return m_PageSize;
            }

            set
            {
                // Only parts added so far receive the value; AddCollection does not pass it to
                // parts added later.
                m_PageSize = value;
                m_Collections.ForEach(collection => collection.PageSize = value);
            }
        }

        public BrowsableCollectionBehavior Behavior => m_Behavior;

        public IEnumerator<IBrowsable> GetEnumerator()
        {
            foreach (var collection in m_Collections)
            {
                // Items come part by part in list order, the same order in which the indexer and
                // IndexOf count.
                foreach (IBrowsable browsable in (IEnumerable)collection)
                {
                    yield return browsable;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Items are written in enumeration order from index on, so the array needs room for
            // Count items from there.
            foreach (var browsable in this)
            {
                array.SetValue(browsable, index++);
            }
        }

        /// <summary>
        /// Suspends every collection until the returned object is disposed.
        /// </summary>
        public IDisposable Suspend()
        {
            // ToList takes each part's suspension now; a lazy Select would suspend nothing until
            // the result was enumerated.
            return new Suspension(m_Collections.Select(collection => collection.Suspend()).ToList());
        }

        public void SetPreloadAttributes(string[] value)
        {
            // A null value is stored as an empty array, but the parts receive the value as given,
            // null included.
            m_PreloadAttributes = value ?? new string[0];
            m_Collections.ForEach(collection => collection.SetPreloadAttributes(value));
        }

        public string[] GetPreloadAttributes()
        {
            return m_PreloadAttributes;
        }

        public bool Contains(IBrowsable value)
        {
            return m_Collections.Any(collection => collection.Contains(value));
        }

        public int IndexOf(IBrowsable value)
        {
            // Example: parts of 3 and 2 items and the value at position 1 of the second part: the
            // first part gives -1, offset becomes 3, and the result is 4. If several parts hold
            // the value, the first one wins.
            var offset = 0;
            foreach (var collection in m_Collections)
            {
                var index = collection.IndexOf(value);
                if (index >= 0)
                {
                    return offset + index;
                }

                offset += collection.Count;
            }

            return -1;
        }

        public void Refresh()
        {
            m_Collections.ForEach(collection => collection.Refresh());
        }

        /// <summary>
        /// The container has no filter of its own.
        /// </summary>
        public IBrowsingFilter CloneFilter()
        {
            return null;
        }

        /// <summary>
        /// The container has no sorter of its own.
        /// </summary>
        public IBrowsingSorter CloneSorter()
        {
            return null;
        }

        /// <summary>
        /// Applies the filter to every collection; true when all of them took it.
        /// </summary>
        public bool ApplyFilter(IBrowsingFilter filter)
        {
            // ToList runs ApplyFilter on every part before All looks at the results; without it
            // All would stop at the first false and leave later parts unfiltered.
            return m_Collections.Select(collection => collection.ApplyFilter(filter)).ToList().All(applied => applied);
        }

        public bool ApplySorter(IBrowsingSorter sorter)
        {
            // Same pattern as ApplyFilter, so each part gets the sorter even when an earlier part
            // refuses it.
            return m_Collections.Select(collection => collection.ApplySorter(sorter)).ToList().All(applied => applied);
        }

        /// <summary>
        /// Stops passing on events. The filtering collections were made for this container and are
        /// disposed with it; the client's import targets belong to the client and stay alive.
        /// </summary>
        public void Dispose()
        {
            // A second call returns here, so no part is unsubscribed or disposed twice.
            if (m_IsDisposed)
            {
                return;
            }

            foreach (var collection in m_Collections)
            {
                if (collection is IBrowsableCollectionEvents events)
                {
                    events.CollectionChangedEvent -= OnCollectionChanged;
                    events.ObjectChangedEvent -= OnObjectChanged;
                    events.TypeChangedEvent -= OnTypeChanged;
                }

                if (collection is VciFilteringBrowsableCollection)
                {
                    collection.Dispose();
                }
            }

            // After clearing, Count is 0, enumeration is empty and calls such as PageSize or
            // Refresh reach no part.
            m_Collections.Clear();
            m_IsDisposed = true;
        }

        #endregion

        #region IBrowsableCollectionEvents

        public event BrowsableCollectionChangedEventHandler CollectionChangedEvent;

        public event BrowsableChangedEventHandler ObjectChangedEvent;

        public event EventHandler<BrowsableTypeChangedEventArgs> TypeChangedEvent;

        private void OnCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e)
        {
            // The sender becomes the container while the arguments pass unchanged, so listeners
            // see every part's change as a change of the container.
            CollectionChangedEvent?.Invoke(this, e);
        }

        private void OnObjectChanged(object sender, BrowsableChangedEventArgs e)
        {
            ObjectChangedEvent?.Invoke(this, e);
        }

        private void OnTypeChanged(object sender, BrowsableTypeChangedEventArgs e)
        {
            TypeChangedEvent?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Holds the suspensions of all parts and ends them together.
        /// </summary>
        private sealed class Suspension : IDisposable
        {
            private readonly IList<IDisposable> m_Suspensions;

            public Suspension(IList<IDisposable> suspensions)
            {
                m_Suspensions = suspensions;
            }

            public void Dispose()
            {
                foreach (var suspension in m_Suspensions)
                {
                    // A null suspension from a part is skipped.
                    suspension?.Dispose();
                }

                // Clearing makes a second Dispose do nothing, so no part's suspension is ended
                // twice.
                m_Suspensions.Clear();
            }
        }
    }
}
