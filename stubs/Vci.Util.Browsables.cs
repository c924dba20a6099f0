// Stand-in for the host program (Siemens.Automation.Vci.Util.Browsables), not the real host: a small working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.Util.Browsables
{
    public abstract class VciBrowsableWrapperBase : IBrowsable
    {
        private WrapperPropertyContainer m_PropertyContainer;

        protected VciBrowsableWrapperBase(IBrowsable innerBrowsable)
        {
            InnerBrowsable = innerBrowsable ?? throw new ArgumentNullException(nameof(innerBrowsable));
        }

        public IBrowsable InnerBrowsable { get; }

        public bool IsDeleted => InnerBrowsable.IsDeleted;

        internal abstract IBrowsableTypeInfo OnGetBrowsableType();

        internal virtual object OnGetService(Type serviceType)
        {
            return null;
        }

        protected virtual IEnumerable<IPropertyAdapter> GetAdditionalPropertyAdapters()
        {
            return Enumerable.Empty<IPropertyAdapter>();
        }

        // Stand-in helper: the innermost object of a chain of wrappers.
        public static object Unwrap(object browsable)
        {
            while (browsable is VciBrowsableWrapperBase wrapper)
            {
                browsable = wrapper.InnerBrowsable;
            }
            return browsable;
        }

        bool IBrowsable.IsLink => InnerBrowsable.IsLink;

        bool IBrowsable.SupportsMultiRelationQuery => InnerBrowsable.SupportsMultiRelationQuery;

        IBrowsableTypeInfo IBrowsable.GetBrowsableType()
        {
            return OnGetBrowsableType();
        }

        IBrowsableCollection IBrowsable.GetRelatedObjects(string[] relationNames, IBrowsingFilter filter, IBrowsingSorter sorter, string[] preloadAttributes, BrowsableCollectionBehavior collectionBehavior)
        {
            return InnerBrowsable.GetRelatedObjects(relationNames, filter, sorter, preloadAttributes, collectionBehavior);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            object service = OnGetService(serviceType);
            if (service != null)
            {
                return service;
            }
            if (serviceType == typeof(IPropertyContainer))
            {
                return m_PropertyContainer ?? (m_PropertyContainer = new WrapperPropertyContainer(this));
            }
            if (serviceType == typeof(IBrowsable))
            {
                return this;
            }
            return InnerBrowsable.GetService(serviceType);
        }

        public override bool Equals(object obj)
        {
            return obj != null && Equals(Unwrap(this), Unwrap(obj));
        }

        public override int GetHashCode()
        {
            return Unwrap(this).GetHashCode();
        }

        public override string ToString()
        {
            return InnerBrowsable.ToString();
        }

        // The inner object's properties plus the wrapper's additional adapters; their changes are relayed as ObjectChanged.
        private sealed class WrapperPropertyContainer : IPropertyContainer
        {
            private readonly VciBrowsableWrapperBase m_Owner;
            private List<IPropertyAdapter> m_Additional;
            private IPropertyContainer m_Inner;
            private EventHandler m_ObjectChanged;

            public WrapperPropertyContainer(VciBrowsableWrapperBase owner)
            {
                m_Owner = owner;
            }

            private IPropertyContainer Inner => m_Inner ?? (m_Inner = m_Owner.InnerBrowsable.GetService(typeof(IPropertyContainer)) as IPropertyContainer);

            private List<IPropertyAdapter> Additional => m_Additional ?? (m_Additional = (m_Owner.GetAdditionalPropertyAdapters() ?? Enumerable.Empty<IPropertyAdapter>()).Where(a => a != null).ToList());

            public IPropertyAdapter this[string name]
            {
                get
                {
                    return Additional.FirstOrDefault(a => a.PropertyName == name) ?? Inner?[name];
                }
            }

            public IList<string> Properties
            {
                get
                {
                    var names = new List<string>();
                    if (Inner?.Properties != null)
                    {
                        names.AddRange(Inner.Properties);
                    }
                    names.AddRange(Additional.Select(a => a.PropertyName).Where(n => !names.Contains(n)));
                    return names;
                }
            }

            public event EventHandler ObjectChanged
            {
                add
                {
                    if (m_ObjectChanged == null)
                    {
                        Subscribe(true);
                    }
                    m_ObjectChanged += value;
                }
                remove
                {
                    m_ObjectChanged -= value;
                    if (m_ObjectChanged == null)
                    {
                        Subscribe(false);
                    }
                }
            }

            private void Subscribe(bool subscribe)
            {
                foreach (IPropertyAdapter adapter in Additional)
                {
                    if (subscribe)
                    {
                        adapter.PropertyChanged += OnAdapterChanged;
                    }
                    else
                    {
                        adapter.PropertyChanged -= OnAdapterChanged;
                    }
                }
                if (Inner != null)
                {
                    if (subscribe)
                    {
                        Inner.ObjectChanged += OnInnerChanged;
                    }
                    else
                    {
                        Inner.ObjectChanged -= OnInnerChanged;
                    }
                }
            }

            private void OnAdapterChanged(object sender, PropertyAdapterUpdateEventArgs e)
            {
                m_ObjectChanged?.Invoke(m_Owner, e ?? EventArgs.Empty);
            }

            private void OnInnerChanged(object sender, EventArgs e)
            {
                m_ObjectChanged?.Invoke(m_Owner, e ?? EventArgs.Empty);
            }
        }
    }

    public abstract class VciBrowsableCollectionWrapperBase : IBrowsableCollection, IBrowsableCollectionEvents
    {
        private BrowsableCollectionChangedEventHandler m_CollectionChanged;
        private BrowsableChangedEventHandler m_ObjectChanged;
        private EventHandler<BrowsableTypeChangedEventArgs> m_TypeChanged;

        protected VciBrowsableCollectionWrapperBase(IBrowsableCollection innerCollection)
        {
            InnerCollection = innerCollection ?? throw new ArgumentNullException(nameof(innerCollection));
            if (InnerCollection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent += OnInnerCollectionChanged;
                events.ObjectChangedEvent += OnInnerObjectChanged;
                events.TypeChangedEvent += OnInnerTypeChanged;
            }
        }

        public IBrowsableCollection InnerCollection { get; }

        protected abstract IBrowsable OnGetWrapElement(IBrowsable innerBrowsable);

        public IBrowsable InternalWrapElement(IBrowsable innerBrowsable)
        {
            return innerBrowsable == null ? null : OnGetWrapElement(innerBrowsable);
        }

        public void Refresh()
        {
            InnerCollection.Refresh();
        }

        public IBrowsable this[int index] => InternalWrapElement(InnerCollection[index]);

        public int Count => InnerCollection.Count;

        public object SyncRoot => InnerCollection.SyncRoot;

        public bool IsSynchronized => InnerCollection.IsSynchronized;

        public bool IsDisposed { get; private set; }

        public int PageSize
        {
            get { return InnerCollection.PageSize; }
            set { InnerCollection.PageSize = value; }
        }

        public BrowsableCollectionBehavior Behavior => InnerCollection.Behavior;

        public IEnumerator<IBrowsable> GetEnumerator()
        {
            foreach (object item in (IEnumerable)InnerCollection)
            {
                yield return InternalWrapElement(item as IBrowsable);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            foreach (IBrowsable item in this)
            {
                array.SetValue(item, index++);
            }
        }

        public IDisposable Suspend()
        {
            return InnerCollection.Suspend();
        }

        public void SetPreloadAttributes(string[] value)
        {
            InnerCollection.SetPreloadAttributes(value);
        }

        public string[] GetPreloadAttributes()
        {
            return InnerCollection.GetPreloadAttributes();
        }

        public bool Contains(IBrowsable value)
        {
            return InnerCollection.Contains(VciBrowsableWrapperBase.Unwrap(value) as IBrowsable ?? value);
        }

        public int IndexOf(IBrowsable value)
        {
            return InnerCollection.IndexOf(VciBrowsableWrapperBase.Unwrap(value) as IBrowsable ?? value);
        }

        public IBrowsingFilter CloneFilter()
        {
            return InnerCollection.CloneFilter();
        }

        public IBrowsingSorter CloneSorter()
        {
            return InnerCollection.CloneSorter();
        }

        public bool ApplyFilter(IBrowsingFilter filter)
        {
            return InnerCollection.ApplyFilter(filter);
        }

        public bool ApplySorter(IBrowsingSorter sorter)
        {
            return InnerCollection.ApplySorter(sorter);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType != null && serviceType.IsInstanceOfType(this))
            {
                return this;
            }
            return (InnerCollection as IServiceProvider)?.GetService(serviceType);
        }

        public event BrowsableCollectionChangedEventHandler CollectionChangedEvent
        {
            add { m_CollectionChanged += value; }
            remove { m_CollectionChanged -= value; }
        }

        public event BrowsableChangedEventHandler ObjectChangedEvent
        {
            add { m_ObjectChanged += value; }
            remove { m_ObjectChanged -= value; }
        }

        public event EventHandler<BrowsableTypeChangedEventArgs> TypeChangedEvent
        {
            add { m_TypeChanged += value; }
            remove { m_TypeChanged -= value; }
        }

        // Relayed with the hints' objects wrapped, so listeners see the same objects the collection hands out.
        private void OnInnerCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e)
        {
            BrowsableCollectionChangedEventArgs args = e;
            if (e != null && e.HasHints)
            {
                var hints = e.Hints.Select(h => new BrowsableCollectionEventArgs(InternalWrapElement(h.Object), h.Reason)).ToList();
                args = e is BrowsableCollectionChangedEventArgsInvalid ? new BrowsableCollectionChangedEventArgsInvalid(hints) : new BrowsableCollectionChangedEventArgs(hints);
            }
            m_CollectionChanged?.Invoke(this, args);
        }

        private void OnInnerObjectChanged(object sender, BrowsableChangedEventArgs e)
        {
            m_ObjectChanged?.Invoke(this, e == null ? null : new BrowsableChangedEventArgs(InternalWrapElement(e.Object), e.PropertyName, this));
        }

        private void OnInnerTypeChanged(object sender, BrowsableTypeChangedEventArgs e)
        {
            m_TypeChanged?.Invoke(this, e);
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            if (InnerCollection is IBrowsableCollectionEvents events)
            {
                events.CollectionChangedEvent -= OnInnerCollectionChanged;
                events.ObjectChangedEvent -= OnInnerObjectChanged;
                events.TypeChangedEvent -= OnInnerTypeChanged;
            }
        }
    }
}
