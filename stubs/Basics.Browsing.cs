// Stand-in for the host program (Siemens.Automation.Basics.Browsing), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Siemens.Automation.Basics.Browsing
{
    public interface IBrowsable : IServiceProvider, INavigable
    {
        bool IsDeleted { get; }
        bool IsLink { get; }
        bool SupportsMultiRelationQuery { get; }
        IBrowsableTypeInfo GetBrowsableType();
        IBrowsableCollection GetRelatedObjects(string[] relationNames, IBrowsingFilter filter, IBrowsingSorter sorter, string[] preloadAttributes, BrowsableCollectionBehavior collectionBehavior);
    }

    public interface IBrowsableTypeInfo
    {
        string TypeName { get; }
        IBrowsableTypeInfo[] GetBaseTypes();
        ImageResource GetIcon();
        MultiLanguageString GetLocalizedAttributeName(string attributeName);
        MultiLanguageString GetLocalizedTypeName(bool plural);
        string GetNameOfNameAttribute();
    }

    public interface IBrowsableCollection : ICollection, IDisposable, IEnumerable<IBrowsable>
    {
        IBrowsable this[int index] { get; }
        bool IsDisposed { get; }
        int PageSize { get; set; }
        BrowsableCollectionBehavior Behavior { get; }
        IDisposable Suspend();
        void SetPreloadAttributes(string[] value);
        string[] GetPreloadAttributes();
        bool Contains(IBrowsable value);
        int IndexOf(IBrowsable value);
        void Refresh();
        IBrowsingFilter CloneFilter();
        IBrowsingSorter CloneSorter();
        bool ApplyFilter(IBrowsingFilter filter);
        bool ApplySorter(IBrowsingSorter sorter);
    }

    public interface IBrowsableCollectionEvents
    {
        event BrowsableCollectionChangedEventHandler CollectionChangedEvent;
        event BrowsableChangedEventHandler ObjectChangedEvent;
        event EventHandler<BrowsableTypeChangedEventArgs> TypeChangedEvent;
    }

    public interface IBrowsingFilter
    {
        bool MatchesFilter(IBrowsable browsable);
    }

    public interface IBrowsingSorter
    {
    }

    public interface IExpressionTreeGenerator
    {
    }

    public enum BrowsableCollectionBehavior
    {
        None,
        Default,
        Normal,
        Synchronized,
        GetOnlyInitialized,
        ShowProgressWithDelay,
        ShowProgressIndefinetly
    }

    public enum SourceCollectionSynchronization
    {
        FullCollection,
        ProvideChangeNotification
    }

    public enum BrowsableCollectionEventReason
    {
        Unspecified = 0,
        Add = 1,
        ItemAdded = Add,
        Remove = 2,
        ItemDeleted = Remove
    }

    public class BrowsableChangedEventArgs : EventArgs
    {
        public BrowsableChangedEventArgs(IBrowsable changedObject, string propertyName, object source)
        {
            Object = changedObject;
            PropertyName = propertyName;
            Source = source;
        }

        public IBrowsable Object { get; }
        public string PropertyName { get; }
        public object Source { get; }
    }

    public delegate void BrowsableChangedEventHandler(object sender, BrowsableChangedEventArgs e);

    public class BrowsableCollectionEventArgs : EventArgs
    {
        public BrowsableCollectionEventArgs(IBrowsable changedObject, BrowsableCollectionEventReason reason)
        {
            Object = changedObject;
            Reason = reason;
        }

        public IBrowsable Object { get; }
        public BrowsableCollectionEventReason Reason { get; }
    }

    /// <summary>A change of a collection; without hints a listener must resynchronise fully.</summary>
    public class BrowsableCollectionChangedEventArgs : EventArgs
    {
        public BrowsableCollectionChangedEventArgs()
            : this(new List<BrowsableCollectionEventArgs>())
        {
        }

        public BrowsableCollectionChangedEventArgs(IList<BrowsableCollectionEventArgs> hints)
        {
            Hints = hints ?? new List<BrowsableCollectionEventArgs>();
        }

        public IList<BrowsableCollectionEventArgs> Hints { get; }
        public virtual bool HasHints => Hints.Count > 0;
    }

    public class BrowsableCollectionChangedEventArgsInvalid : BrowsableCollectionChangedEventArgs
    {
        public BrowsableCollectionChangedEventArgsInvalid(IList<BrowsableCollectionEventArgs> hints)
            : base(hints)
        {
        }
    }

    public delegate void BrowsableCollectionChangedEventHandler(object sender, BrowsableCollectionChangedEventArgs e);

    public class BrowsableTypeChangedEventArgs : EventArgs
    {
    }

    public abstract class GenericFilter : IBrowsingFilter
    {
        protected GenericFilter()
        {
            FilterGuid = Guid.NewGuid();
        }

        public Guid FilterGuid { get; private set; }

        bool IBrowsingFilter.MatchesFilter(IBrowsable browsable) => MatchesFilter(browsable);

        protected abstract bool MatchesFilter(IBrowsable browsable);

        protected abstract object GetExpressionTree(IExpressionTreeGenerator treeGenerator);

        protected abstract IBrowsingFilter Clone();

        protected void CloneGuid(GenericFilter clone)
        {
            clone.FilterGuid = FilterGuid;
        }

        internal IBrowsingFilter CloneFilter() => Clone();
    }

    /// <summary>A list of browsables that reports adds and removes with hints; events can be suspended.</summary>
    public class BrowsableCollection : IBrowsableCollection, IBrowsableCollectionEvents, IServiceProvider
    {
        private readonly List<IBrowsable> m_Items = new List<IBrowsable>();
        private readonly List<BrowsableCollectionEventArgs> m_PendingHints = new List<BrowsableCollectionEventArgs>();
        private int m_SuspendCount;
        private IBrowsingFilter m_Filter;
        private IBrowsingSorter m_Sorter;
        private string[] m_PreloadAttributes = new string[0];

        public BrowsableCollection()
            : this(BrowsableCollectionBehavior.Default)
        {
        }

        public BrowsableCollection(BrowsableCollectionBehavior behavior)
        {
            Behavior = behavior;
        }

        public BrowsableCollection(IEnumerable<IBrowsable> items, BrowsableCollectionBehavior behavior = BrowsableCollectionBehavior.Default)
            : this(behavior)
        {
            m_Items.AddRange(items.Where(i => i != null).Distinct());
        }

        public event BrowsableCollectionChangedEventHandler CollectionChangedEvent;
        public event BrowsableChangedEventHandler ObjectChangedEvent;
        public event EventHandler<BrowsableTypeChangedEventArgs> TypeChangedEvent;

        public IBrowsable this[int index] => m_Items[index];
        public int Count => m_Items.Count;
        public object SyncRoot => ((ICollection)m_Items).SyncRoot;
        public bool IsSynchronized => false;
        public bool IsDisposed { get; private set; }
        public int PageSize { get; set; }
        public BrowsableCollectionBehavior Behavior { get; }

        public IEnumerator<IBrowsable> GetEnumerator() => m_Items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void CopyTo(Array array, int index) => ((ICollection)m_Items).CopyTo(array, index);

        public void SetPreloadAttributes(string[] value) => m_PreloadAttributes = value ?? new string[0];

        public string[] GetPreloadAttributes() => m_PreloadAttributes;

        public bool Contains(IBrowsable value) => m_Items.Contains(value);

        public int IndexOf(IBrowsable value) => m_Items.IndexOf(value);

        public void Refresh()
        {
            if (m_Filter != null)
            {
                var rejected = m_Items.Where(i => !m_Filter.MatchesFilter(i)).ToList();
                foreach (var item in rejected)
                {
                    Remove(item);
                }
            }
        }

        public IBrowsingFilter CloneFilter() => (m_Filter as GenericFilter)?.CloneFilter() ?? m_Filter;

        public IBrowsingSorter CloneSorter() => m_Sorter;

        /// <summary>Keeps only the elements the filter matches, now and on later adds.</summary>
        public bool ApplyFilter(IBrowsingFilter filter)
        {
            m_Filter = filter;
            Refresh();
            return true;
        }

        public bool ApplySorter(IBrowsingSorter sorter)
        {
            m_Sorter = sorter;
            return true;
        }

        public object GetService(Type serviceType)
        {
            return serviceType != null && serviceType.IsInstanceOfType(this) ? this : null;
        }

        public bool Add(IBrowsable element)
        {
            if (element == null || m_Items.Contains(element) || (m_Filter != null && !m_Filter.MatchesFilter(element)))
            {
                return false;
            }
            m_Items.Add(element);
            RaiseHint(element, BrowsableCollectionEventReason.Add);
            return true;
        }

        public bool Remove(IBrowsable element)
        {
            if (!m_Items.Remove(element))
            {
                return false;
            }
            RaiseHint(element, BrowsableCollectionEventReason.Remove);
            return true;
        }

        public void RemoveAt(int index)
        {
            var element = m_Items[index];
            m_Items.RemoveAt(index);
            RaiseHint(element, BrowsableCollectionEventReason.Remove);
        }

        /// <summary>Removes everything and reports one change without hints.</summary>
        public void Clear()
        {
            m_Items.Clear();
            InvokeCollectionChangedEvent(new BrowsableCollectionChangedEventArgs());
        }

        /// <summary>Suspends change events; disposing the result reports the collected hints in one event.</summary>
        public IDisposable Suspend()
        {
            return new Suspension(this);
        }

        protected void SuspendEvents()
        {
            m_SuspendCount++;
        }

        /// <summary>Ends a suspension; the caller reports the change itself (InvokeCollectionChangedEvent).</summary>
        protected void ResumeEvents()
        {
            if (m_SuspendCount > 0 && --m_SuspendCount == 0)
            {
                m_PendingHints.Clear();
            }
        }

        protected void InvokeCollectionChangedEvent(BrowsableCollectionChangedEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            if (m_SuspendCount > 0)
            {
                m_PendingHints.AddRange(e.Hints);
                return;
            }
            CollectionChangedEvent?.Invoke(this, e);
        }

        private void RaiseHint(IBrowsable element, BrowsableCollectionEventReason reason)
        {
            InvokeCollectionChangedEvent(new BrowsableCollectionChangedEventArgs(
                new List<BrowsableCollectionEventArgs> { new BrowsableCollectionEventArgs(element, reason) }));
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Dispose(true);
            IsDisposed = true;
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Items.Clear();
                CollectionChangedEvent = null;
                ObjectChangedEvent = null;
                TypeChangedEvent = null;
            }
        }

        private sealed class Suspension : IDisposable
        {
            private BrowsableCollection m_Owner;

            public Suspension(BrowsableCollection owner)
            {
                m_Owner = owner;
                owner.m_SuspendCount++;
            }

            public void Dispose()
            {
                var owner = m_Owner;
                if (owner == null)
                {
                    return;
                }
                m_Owner = null;
                if (owner.m_SuspendCount > 0 && --owner.m_SuspendCount == 0 && owner.m_PendingHints.Count > 0)
                {
                    var hints = owner.m_PendingHints.ToList();
                    owner.m_PendingHints.Clear();
                    owner.InvokeCollectionChangedEvent(new BrowsableCollectionChangedEventArgs(hints));
                }
            }
        }
    }

    /// <summary>Read-only view of a collection that forwards its events.</summary>
    public sealed class BrowsableCollectionView : IBrowsableCollectionEvents, IEnumerable<IBrowsable>, IDisposable
    {
        private IBrowsableCollection m_Collection;

        public BrowsableCollectionView(IBrowsableCollection collection)
        {
            m_Collection = collection ?? throw new ArgumentNullException(nameof(collection));
            if (collection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent += OnCollectionChanged;
                events.ObjectChangedEvent += OnObjectChanged;
                events.TypeChangedEvent += OnTypeChanged;
            }
        }

        public event BrowsableCollectionChangedEventHandler CollectionChangedEvent;
        public event BrowsableChangedEventHandler ObjectChangedEvent;
        public event EventHandler<BrowsableTypeChangedEventArgs> TypeChangedEvent;

        public int Count => m_Collection?.Count ?? 0;

        public bool Contains(IBrowsable value) => m_Collection != null && m_Collection.Contains(value);

        public IEnumerator<IBrowsable> GetEnumerator()
        {
            var items = m_Collection == null ? new List<IBrowsable>() : m_Collection.Cast<IBrowsable>().ToList();
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e) => CollectionChangedEvent?.Invoke(this, e);

        private void OnObjectChanged(object sender, BrowsableChangedEventArgs e) => ObjectChangedEvent?.Invoke(this, e);

        private void OnTypeChanged(object sender, BrowsableTypeChangedEventArgs e) => TypeChangedEvent?.Invoke(this, e);

        public void Dispose()
        {
            if (m_Collection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent -= OnCollectionChanged;
                events.ObjectChangedEvent -= OnObjectChanged;
                events.TypeChangedEvent -= OnTypeChanged;
            }
            m_Collection = null;
            CollectionChangedEvent = null;
            ObjectChangedEvent = null;
            TypeChangedEvent = null;
        }
    }
}
