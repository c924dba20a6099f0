/*
 * Keeps a filtered copy of a source browsable collection. Items from the source that pass the
 * current filter, or that the view model's retention handler marks as retained, are mirrored into
 * an internal BrowsableCollection, and all reads, sorting and paging go to that copy. A full
 * synchronization first removes items that are deleted or no longer belong, then adds missing
 * ones. It runs at construction, on Refresh, on ApplyFilter, when a suspension ends and after a
 * bulk operation finishes. Between those, source change events keep the copy current, and each
 * mirrored item's property container reports property edits so the filter is checked again. The
 * public change events are relayed from the filtered view, which is subscribed only while this
 * object has handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.Vci.Util.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    [PublicImplements]
    public sealed class VciFilteringBrowsableCollection :
        IBrowsableCollection, IBrowsableCollectionEvents, IServiceProvider
    {
        
        #region Private fields ###########################################################################

        /// <summary>
        /// View over the source collection, used for enumerating it, for membership checks and for
        /// its change events.
        /// </summary>
        private readonly BrowsableCollectionView                m_SourceCollectionView;
        /// <summary>
        /// Holds the items that passed; every enumeration, index and count this class exposes reads
        /// from here.
        /// </summary>
        private readonly BrowsableCollection                    m_FilteredCollection;
        /// <summary>
        /// View over the filtered copy; its change events are relayed to this object's subscribers,
        /// and disposal enumerates it to unsubscribe items.
        /// </summary>
        private readonly BrowsableCollectionView                m_FilteredCollectionView;
        /// <summary>
        /// Decides whether hinted partial updates may be used; only FullCollection allows them.
        /// </summary>
        private readonly SourceCollectionSynchronization        m_SourceCollectionSynchronization;
        /// <summary>
        /// Detaches from the source while a bulk operation runs and resynchronizes afterwards;
        /// disposed together with this object.
        /// </summary>
        private readonly BulkOperationWatcher                   m_BulkOperationWatcher;
        /// <summary>
        /// Null means no filtering, so every source item matches.
        /// </summary>
        private IBrowsingFilter                                 m_Filter;
        private bool                                            m_IsDisposed;

        #endregion

        #region Construction and Destruction #############################################################

        /// <summary>
        /// The bulk service is resolved from the application working context, with NullBulkService
        /// used when none can be loaded.
        /// </summary>
        internal VciFilteringBrowsableCollection(
            IBrowsableCollection sourceCollection,
            SourceCollectionSynchronization sourceCollectionSynchronization,
            BrowsableCollectionBehavior behavior,
            Func<IBrowsable, IBrowsable> wrapElementDelegate,
            IVciViewModel vciViewModel)
            : this(sourceCollection, sourceCollectionSynchronization, behavior, wrapElementDelegate, vciViewModel, GetBulkService())
        {
        }

        /// <summary>
        /// Constructor allowing specification of an explicit IBulkService to be used.
        /// </summary>
        private VciFilteringBrowsableCollection(
            IBrowsableCollection sourceCollection,
            SourceCollectionSynchronization sourceCollectionSynchronization,
            BrowsableCollectionBehavior behavior,
            Func<IBrowsable, IBrowsable> wrapElementDelegate,
            IVciViewModel vciViewModel,
            IBulkService bulkService)
        {
            #region Argument validation

            if (sourceCollection == null)
            {
                throw new ArgumentNullException(nameof(sourceCollection));
            }

            if (bulkService == null)
            {
                throw new ArgumentNullException(nameof(bulkService));
            }

            #endregion

            // All fields must be set before the first synchronization, because MatchesFilter calls
            // WrapElement and the retention checks go through VciViewModel.
            m_SourceCollectionView = new BrowsableCollectionView(sourceCollection);
            m_SourceCollectionSynchronization = sourceCollectionSynchronization;
            m_FilteredCollection = new BrowsableCollection(behavior);
            m_FilteredCollectionView = new BrowsableCollectionView(m_FilteredCollection);
            VciViewModel = vciViewModel;
            WrapElement = wrapElementDelegate;

            // The copy is filled once before source events are attached, so later events start
            // from a populated copy.
            SynchronizeWithSourceCollection();
            AttachToSourceCollection();

            // The watcher gets two callbacks: one detaches from the source when a bulk operation
            // begins, and one resynchronizes and reattaches when it ends.
            m_BulkOperationWatcher = new BulkOperationWatcher(
                bulkService,
                DetachFromSourceCollection,
                () =>
                {
                    // Once disposed, the views no longer exist, so a late callback must not
                    // resynchronize or reattach.
                    if (m_IsDisposed)
                    {
                        return;
                    }

                    SynchronizeWithSourceCollection();
                    AttachToSourceCollection();
                });
        }

        #endregion

        #region IBrowsableCollection implementation ######################################################

        /// <summary>
        /// The suspension detaches at once, and when disposed it reattaches and does one full
        /// resynchronization, so changes made meanwhile are caught up in a single pass.
        /// </summary>
        public IDisposable Suspend()
        {
            return new Suspension(this);
        }

        public IEnumerator GetEnumerator()
        {
            return m_FilteredCollection.GetEnumerator();
        }

        IEnumerator<IBrowsable> IEnumerable<IBrowsable>.GetEnumerator()
        {
            return ((IEnumerable<IBrowsable>)m_FilteredCollection).GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            m_FilteredCollection.CopyTo(array, index);
        }

        public int Count => m_FilteredCollection.Count;

        public object SyncRoot => m_FilteredCollection.SyncRoot;

        public bool IsDisposed => m_IsDisposed;

        public bool IsSynchronized => m_FilteredCollection.IsSynchronized;

        #endregion

        #region Properties ###############################################################################

        internal IVciViewModel VciViewModel { get; }

        private Func<IBrowsable, IBrowsable> WrapElement { get; }

        #endregion

        #region Public and internal methods ##############################################################

        /// <summary>
        /// Repeated calls return early. Source events and item subscriptions are removed before the
        /// views are disposed, because unsubscribing the items enumerates the filtered view.
        /// </summary>
        public void Dispose()
        {
            if (m_IsDisposed)
            {
                return;
            }

            DetachFromSourceCollection();
            UnregisterVciObjectChangedEvents();
            m_BulkOperationWatcher.Dispose();

            m_SourceCollectionView.Dispose();
            m_FilteredCollectionView.Dispose();
            m_FilteredCollection.Dispose();

            m_IsDisposed = true;
        }

        public IBrowsable this[int index] => m_FilteredCollection[index];

        public int PageSize
        {
            get
            {
                return m_FilteredCollection.PageSize;
            }

            set
            {
                m_FilteredCollection.PageSize = value;
            }
        }

        public void SetPreloadAttributes(String[] value)
        {
            m_FilteredCollection.SetPreloadAttributes(value);
        }

        public String[] GetPreloadAttributes()
        {
            return m_FilteredCollection.GetPreloadAttributes();
        }

        public BrowsableCollectionBehavior Behavior => m_FilteredCollection.Behavior;

        public bool Contains(IBrowsable value)
        {
            return m_FilteredCollection.Contains(value);
        }

        public int IndexOf(IBrowsable value)
        {
            return m_FilteredCollection.IndexOf(value);
        }

        /// <summary>
        /// The inner collection is refreshed first, and then the copy is resynchronized against the
        /// source.
        /// </summary>
        public void Refresh()
        {
            m_FilteredCollection.Refresh();
            SynchronizeWithSourceCollection();
        }

        public IBrowsingFilter CloneFilter()
        {
            return m_FilteredCollection.CloneFilter();
        }

        public IBrowsingSorter CloneSorter()
        {
            return m_FilteredCollection.CloneSorter();
        }

        /// <summary>
        /// The filter is stored here and not given to the inner collection, so it is applied during
        /// synchronization to wrapped elements; passing null clears filtering. The result is always
        /// true.
        /// </summary>
        public bool ApplyFilter(IBrowsingFilter filter)
        {
            m_Filter = filter;
            SynchronizeWithSourceCollection();
            return true;
        }

        public bool ApplySorter(IBrowsingSorter sorter)
        {
            return m_FilteredCollection.ApplySorter(sorter);
        }

        #region BrowsableChangedEvents ###################################################################


        private event BrowsableCollectionChangedEventHandler? m_CollectionChangedEvent ;
        private event BrowsableChangedEventHandler? m_ObjectChangedEvent ;
        private event EventHandler<BrowsableTypeChangedEventArgs>? m_TypeChangedEvent;

        /// <summary>
        /// The filtered view is subscribed only when the first handler arrives and unsubscribed
        /// after the last one leaves, so the relay is attached only while someone listens. Null
        /// handlers are ignored.
        /// </summary>
        public event BrowsableCollectionChangedEventHandler? CollectionChangedEvent
        {
            add
            {
                if (value == null)
                {
                    return;
                }

                if (m_CollectionChangedEvent == null)
                {
                    m_FilteredCollectionView.CollectionChangedEvent += HandleFilteredCollectionChanged;
                }

                m_CollectionChangedEvent += value;
            }

            remove
            {
                if (value == null)
                {
                    return;
                }

                m_CollectionChangedEvent -= value;

                if (m_CollectionChangedEvent == null)
                {
                    m_FilteredCollectionView.CollectionChangedEvent -= HandleFilteredCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Same lazy attach and detach of the filtered view as for CollectionChangedEvent.
        /// </summary>
        public event BrowsableChangedEventHandler? ObjectChangedEvent
        {
            add
            {
                if (value == null)
                {
                    return;
                }

                if (m_ObjectChangedEvent == null)
                {
                    m_FilteredCollectionView.ObjectChangedEvent += HandleFilteredCollectionObjectChanged;
                }

                m_ObjectChangedEvent += value;
            }

            remove
            {
                if (value == null)
                {
                    return;
                }

                m_ObjectChangedEvent -= value;

                if (m_ObjectChangedEvent == null)
                {
                    m_FilteredCollectionView.ObjectChangedEvent -= HandleFilteredCollectionObjectChanged;
                }
            }
        }

        /// <summary>
        /// Same lazy attach and detach of the filtered view as for CollectionChangedEvent.
        /// </summary>
        public event EventHandler<BrowsableTypeChangedEventArgs>? TypeChangedEvent
        {
            add
            {
                if (value == null)
                {
                    return;
                }

                if (m_TypeChangedEvent == null)
                {
                    m_FilteredCollectionView.TypeChangedEvent += HandleFilteredCollectionObjectTypeChanged;
                }

                m_TypeChangedEvent += value;
            }

            remove
            {
                if (value == null)
                {
                    return;
                }

                m_TypeChangedEvent -= value;


                if (m_TypeChangedEvent == null)
                {
                    m_FilteredCollectionView.TypeChangedEvent -= HandleFilteredCollectionObjectTypeChanged;
                }
            }
        }

        #endregion

        #endregion

        #region Private methods ##########################################################################

        #region IServiceProvider implementation ##########################################################

        public object GetService(Type serviceType)
        {
            #region Argument validation

            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            #endregion

            // Any type this class can be assigned to, such as IBrowsableCollection, is answered
            // with this object; other requests go to the inner collection.
            if (serviceType.IsAssignableFrom(GetType()))
            {
                return this;
            }

            return m_FilteredCollection.GetService(serviceType);
        }

        #endregion

        /// <summary>
        /// Both passes check retention: retained items are never dropped for failing the filter or
        /// leaving the source, and are added even when they fail the filter.
        /// </summary>
        private void SynchronizeWithSourceCollection()
        {
            // Remove all browsables which shouldn't be part of the filtered collection.
            RemoveSuperfluousBrowsables();

            // Add all browsables which are missing in the filtered collection.
            AddMissingBrowsables();
        }

        /// <summary>
        /// Every insertion into the copy goes through here, so the deleted and duplicate guards and
        /// the property subscription apply to each of them.
        /// </summary>
        private void Add(IBrowsable element)
        {
            if (element is ICoreObject coreObject && coreObject.IsDeleted)
            {
                // Do not add deleted browsables
                return;
            }

            if (m_FilteredCollection.Contains(element))
            {
                // Collection already contains the element. Continuing would add it twice.
                return;
            }

            // The property subscription is made before insertion so that every item in the copy
            // has one for Remove and Dispose to undo.
            RegisterVciObjectChanged(element);
            m_FilteredCollection.Add(element);
        }

        private void Remove(IBrowsable browsable)
        {
            // Unsubscribing before removal pairs with the order in Add.
            UnregisterVciObjectChanged(browsable);
            m_FilteredCollection.Remove(browsable);
        }

        /// <summary>
        /// A property edit on a mirrored item is handled as a source object change for its
        /// unwrapped owner, so the filter and retention rules are applied again. Senders that give
        /// no args are ignored.
        /// </summary>
        private void OnObjectChanged(object sender, EventArgs eventArgs)
        {
            var args = CreateBrowsableChangedEventArgs(sender);

            if (args != null)
            {
                HandleSourceObjectChanged(sender, args);
            }
        }

        private void RegisterVciObjectChanged(IBrowsable element)
        {
            // The subscription is made on the wrapped element's property container; an element
            // whose wrapper has no container is not watched for property edits.
            IPropertyContainer? propertyContainer = WrapElement(element).AccessService<IPropertyContainer>();

            if (propertyContainer != null)
            {
                propertyContainer.ObjectChanged += OnObjectChanged;
            }
        }

        private void UnregisterVciObjectChanged(IBrowsable element)
        {
            // Mirrors RegisterVciObjectChanged; with no container there is nothing to unsubscribe.
            IPropertyContainer? propertyContainer = WrapElement(element).AccessService<IPropertyContainer>();

            if (propertyContainer != null)
            {
                propertyContainer.ObjectChanged -= OnObjectChanged;
            }
        }

        private void UnregisterVciObjectChangedEvents()
        {
            // Enumerates the filtered view, so it must run before that view is disposed.
            foreach (IBrowsable browsable in m_FilteredCollectionView)
            {
                UnregisterVciObjectChanged(browsable);
            }
        }

        private BrowsableChangedEventArgs? CreateBrowsableChangedEventArgs(object sender)
        {
            var propertyAdapter = sender as IPropertyAdapter;

            // Args are built only when the sender is a property adapter whose owner is a
            // browsable; any other sender yields null.
            if (propertyAdapter?.PropertyOwner is IBrowsable)
            {
                var owner = (IBrowsable)propertyAdapter.PropertyOwner;
                var propertyName = propertyAdapter.PropertyName;

                var unwrappedOwner = UnwrapBrowsable(owner);

                // The unwrapped owner is used so that it can be compared with the unwrapped items
                // held in the copy and the source.
                return new BrowsableChangedEventArgs(unwrappedOwner, propertyName, unwrappedOwner);
            }

            return null;
        }

        /// <summary>
        /// Nested wrappers are peeled in a loop: a wrapper around a wrapper around a plain
        /// browsable yields the plain browsable. A browsable that is not a wrapper comes back
        /// unchanged.
        /// </summary>
        private IBrowsable UnwrapBrowsable(IBrowsable wrappedBrowsable)
        {
            var result = wrappedBrowsable;

            while (result is VciBrowsableWrapperBase)
            {
                result = ((VciBrowsableWrapperBase)result).InnerBrowsable;
            }

            return result;
        }

        private void AddMissingBrowsables()
        {
            foreach (IBrowsable browsable in m_SourceCollectionView)
            {
                // An item is added when it is missing from the copy and either passes the filter
                // or is retained; Add then also skips deleted core objects.
                if (!m_FilteredCollection.Contains(browsable)
                    && (MatchesFilter(browsable)
                    || ((IVciViewModelInternal)VciViewModel).RetainedBrowsables.IsRetained(browsable)))
                {
                    Add(browsable);
                }
            }
        }

        private void RemoveSuperfluousBrowsables()
        {
            // do not count up or use for-each because we temper with the collection
            for (var itemIndex = m_FilteredCollection.Count - 1; itemIndex >= 0; --itemIndex)
            {
                var retentionHandler = ((IVciViewModelInternal)VciViewModel).RetainedBrowsables;
                var currentBrowsable = m_FilteredCollection[itemIndex];

                // Deleted items are removed even when retained.
                if (currentBrowsable.IsDeleted)
                {
                    Remove(currentBrowsable);
                }
                else if (!m_SourceCollectionView.Contains(currentBrowsable)
                    || !MatchesFilter(currentBrowsable))
                {
                    // Items that left the source or fail the filter stay in the copy while they
                    // are retained.
                    if (!retentionHandler.IsRetained(currentBrowsable))
                    {
                        Remove(currentBrowsable);
                    }
                }
            }
        }

        /// <summary>
        /// With behavior None no source events are used, so the copy changes only through explicit
        /// synchronization such as Refresh, ApplyFilter or the end of a suspension.
        /// </summary>
        private void AttachToSourceCollection()
        {
            if (Behavior == BrowsableCollectionBehavior.None)
            {
                return;
            }

            m_SourceCollectionView.CollectionChangedEvent += HandleSourceCollectionChanged;
            m_SourceCollectionView.ObjectChangedEvent += HandleSourceObjectChanged;
        }

        /// <summary>
        /// Uses the same None check as AttachToSourceCollection, so attach and detach always stay
        /// paired.
        /// </summary>
        private void DetachFromSourceCollection()
        {
            if (Behavior == BrowsableCollectionBehavior.None)
            {
                return;
            }

            m_SourceCollectionView.CollectionChangedEvent -= HandleSourceCollectionChanged;
            m_SourceCollectionView.ObjectChangedEvent -= HandleSourceObjectChanged;
        }

        /// <summary>
        /// Decision for an item already in the copy: kept if it matches, kept if retained, handed
        /// to Add if it is among the retention handler's import items (Add returns early for items
        /// already present, so it stays), otherwise removed. An item not in the copy is added if it
        /// matches or is retained.
        /// </summary>
        private void HandleSourceObjectChanged(object sender, BrowsableChangedEventArgs e)
        {
            var retentionHandler = ((IVciViewModelInternal)VciViewModel).RetainedBrowsables;
            var retainBrowsable  = retentionHandler.IsRetained(e.Object);

            if (m_FilteredCollectionView.Contains(e.Object))
            {
                if (MatchesFilter(e.Object))
                {
                    return;
                }
                else
                {
                    if (retainBrowsable)
                    {
                        return;
                    }

                    if (retentionHandler.ImportItems.ContainsValue(e.Object))
                    {
                        Add(e.Object);
                        return;
                    }

                    Remove(e.Object);
                }
            }
            else
            {
                if (MatchesFilter(e.Object) || retainBrowsable)
                {
                    Add(e.Object);
                }
            }
        }

        /// <summary>
        /// Hinted updates are used when allowed; otherwise the whole copy is synchronized again.
        /// </summary>
        private void HandleSourceCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e)
        {
            if (CanPartiallySynchronizeWithSourceCollection(e))
            {
                PartiallySynchronizeWithSourceCollection(e);
            }
            else
            {
                SynchronizeWithSourceCollection();
            }
        }

        private bool CanPartiallySynchronizeWithSourceCollection(BrowsableCollectionChangedEventArgs e)
        {
            // If hints are not provided, the source collection is only used, if it represents the full collection.
            // Otherwise a partial synchronization like described above would lead to a poor synchronization state.
            return m_SourceCollectionSynchronization == SourceCollectionSynchronization.FullCollection && e.HasHints;
        }

        private void PartiallySynchronizeWithSourceCollection(BrowsableCollectionChangedEventArgs e)
        {
            // Each hint is applied by itself: Add hints are added only if they pass the filter,
            // with retention not checked here, and Remove hints are removed even when retained.
            // Reasons not listed in the switch are ignored.
            foreach (var eventArgs in e.Hints)
            {
                var currentBrowsable = eventArgs.Object;

                switch (eventArgs.Reason)
                {
                    case BrowsableCollectionEventReason.Add:
                        if (MatchesFilter(currentBrowsable))
                        {
                            Add(currentBrowsable);
                        }

                        break;

                    case BrowsableCollectionEventReason.Remove:
                        Remove(currentBrowsable);
                        break;

                    case BrowsableCollectionEventReason.Unspecified:
                        // An unspecified reason cannot be applied item by item, so a partial
                        // update with one is rejected.
                        throw new InvalidOperationException(
                            "Unexpected unspecified event while trying to partially sync with the source collection.");
                }
            }
        }

        private bool MatchesFilter(IBrowsable browsable)
        {
            // The filter is given the wrapped element, the same form used for the property
            // subscriptions.
            return m_Filter == null || m_Filter.MatchesFilter(WrapElement(browsable));
        }

        private static IBulkService GetBulkService()
        {
            // A missing working context, or a loaded object that is not an IBulkService, falls
            // back to NullBulkService.
            return (WorkingContext.ApplicationWorkingContextInBusinessLogic?.DlcManager.Load("Siemens.Automation.Basics.BulkService", false) as IBulkService)
                   ?? NullBulkService.Instance;
        }

        private void HandleFilteredCollectionChanged(object sender, BrowsableCollectionChangedEventArgs e)
        {
            // Relayed with this object as sender, so subscribers see the filtering collection and
            // not its inner view.
            m_CollectionChangedEvent?.Invoke(this, e);
        }

        private void HandleFilteredCollectionObjectChanged(object sender, BrowsableChangedEventArgs e)
        {
            m_ObjectChangedEvent?.Invoke(this, e);
        }

        private void HandleFilteredCollectionObjectTypeChanged(object sender, BrowsableTypeChangedEventArgs e)
        {
            m_TypeChangedEvent?.Invoke(this, e);
        }
        #endregion

        #region Private nested types ####################################################################

        /// <summary>
        /// Suspends source event handling for as long as it is alive; it is created only through
        /// Suspend.
        /// </summary>
        private sealed class Suspension : IDisposable
        {
            private readonly VciFilteringBrowsableCollection m_Instance;
            private          bool                            m_IsDisposed;

            public Suspension(VciFilteringBrowsableCollection instance)
            {
                m_Instance = instance ?? throw new ArgumentNullException(nameof(instance));
                m_Instance.DetachFromSourceCollection();
            }

            public void Dispose()
            {
                if (m_IsDisposed)
                {
                    return;
                }

                try
                {
                    m_Instance.AttachToSourceCollection();
                    m_Instance.SynchronizeWithSourceCollection();
                }
                finally
                {
                    // The flag is set in finally, so a repeated Dispose does not reattach twice
                    // even if the resynchronization threw.
                    m_IsDisposed = true;
                }
            }
        }

        #endregion
    }

}
