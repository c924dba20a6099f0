using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

using System;
using System.Collections.Generic;
using Siemens.Automation.Vci.ViewModel.UI.ProjectRefresh;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter
{
    /// <summary>
    /// Calculates the aggregate state of all children the browsable's children.
    /// </summary>
    internal class AggregatedStatusPropertyAdapter : IPropertyAdapter
    {
        #region constructors

        /// <summary>
        /// The strategy caches the aggregated value until a child status change, a collection
        /// change or a project refresh invalidates it; subscriptions start only when the first
        /// listener attaches to PropertyChanged.
        /// </summary>
        internal AggregatedStatusPropertyAdapter(IBrowsable browsable, IVciViewModel viewModel)
        {
            m_Browsable = browsable;
            m_ViewModel = viewModel;
            m_CalculationStrategy = new CachingCalculationStrategy<CompareStatus?>(this.CalculateAggregateStatus);
            m_Subscriptions = new List<IBrowsable>();
        }

        #endregion

        #region private event handlers

        /// <summary>
        /// A project refresh replaces the child collection, so subscriptions are dropped before it
        /// and rebuilt after it against the fresh collection.
        /// </summary>
        private void CollectionRefreshed(object sender, ProjectRefreshEventArgs eventArgs)
        {
            switch (eventArgs.RefreshEventType)
            {
                case RefreshEventType.PreRefresh:
                    Unsubscribe();
                    // Clearing the cached collection forces GetChildren(true) to fetch the new one
                    // on PostRefresh.
                    m_Children = null;
                    break;

                case RefreshEventType.PostRefresh:
                    // A browsable deleted by the refresh gets no new subscriptions, and
                    // PropertyValue returns null for it anyway.
                    if (!m_Browsable.IsDeleted)
                    {
                        Subscribe();
                        InvalidateCacheAndNotifyListeners(sender, null);
                    }
                    break;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns null when there is no workspace or no root path, or when no child has a status;
        /// otherwise the first child's status while all are InSync, else a plain OutOfSync.
        /// </summary>
        private CompareStatus? CalculateAggregateStatus()
        {
            var currentWorkspace = ((IVciViewModelInternal)m_ViewModel).Workspace;
            if (currentWorkspace == null ||
                String.IsNullOrEmpty(currentWorkspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as String))
            {
                return null;
            }
            CompareStatus? status = null;
            // Children with a null status (deleted, or no workspace entry) are skipped and do not
            // affect the result.
            foreach (IProjectBrowsableInternal child in GetChildren(true))
            {
                var childStatus = (CompareStatus?)child.GetStatusPropertyAdapter().PropertyValue;
                if (childStatus.HasValue)
                {
                    if (!status.HasValue)
                    {
                        // Keeps the first non-null child status, so with all children InSync the
                        // folder reports that child's status, including its change flags.
                        status = childStatus;
                    }

                    // One child that is not InSync (OutOfSync, NotInSync or NoWorkspaceFile) makes
                    // the folder OutOfSync with both change flags false; the loop stops there. For
                    // example InSync, NoWorkspaceFile, InSync gives OutOfSync(false, false).
                    if (childStatus.Value.SyncState != SyncState.InSync)
                    {
                        status = new CompareStatus(SyncState.OutOfSync, false, false);
                        break;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Also used as the handler for child status events, hence the event signature; the
        /// arguments are ignored.
        /// </summary>
        private void InvalidateCacheAndNotifyListeners(object sender, PropertyAdapterUpdateEventArgs e)
        {
            m_CalculationStrategy.Invalidate();
            m_PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs());
        }

        /// <summary>
        /// With getIfNotExists false this returns null when no collection has been fetched yet,
        /// which lets Unsubscribe skip without querying the browser.
        /// </summary>
        private IBrowsableCollection GetChildren(bool getIfNotExists)
        {
            if (m_Children == null && getIfNotExists)
            {
                m_Children = m_ViewModel.ProjectViewModel.GenericBrowser.GetChildren(m_Browsable, BrowsableCollectionBehavior.Synchronized);
            }

            return m_Children;
        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Method retrieves services provided by this adapter.
        /// </summary>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        public object GetService(Type serviceType)
        {
            return null;
        }

        #endregion

        #region IPropertyAdapter Members

        /// <summary>
        /// Gets or sets the property value. Property adapter can hold just one property value.
        /// </summary>
        public object PropertyValue
        {
            get
            {
                if (m_Browsable.IsDeleted)
                {
                    return null;
                }

                return m_CalculationStrategy.CalculateValue();
            }
            set
            {
                throw new NotSupportedException("This property adapter is readonly.");
            }
        }

        /// <summary>
        /// Sets property adapter value without calling property adapter command chain. 
        /// For example the primary channel has handle your browsable string value and also 
        /// the return value of each property adapters. This can cause undefined or undesirable state
        /// business logic layer or your client. With calling this method your object in the primary
        /// channel and you'll avoid user to define behavior in your client.
        /// </summary>
        /// <param name="value"><see langword="value"/> to be setted</param>
        public void SetValueWithoutCommand(object value)
        {
            throw new NotSupportedException("This property adapter is readonly.");
        }

        /// <summary>
        /// Instance of type converter which should be used by client.
        /// </summary>
        public System.ComponentModel.TypeConverter TypeConverter
        {
            get { return null; }
        }

        /// <summary>
        /// Instance of type editor which should be used by client.
        /// </summary>
        public object TypeEditor
        {
            get { return null; }
        }

        /// <summary>
        /// <value>True</value> if only browsing and not writing is allowed.
        /// </summary>
        public bool ReadOnly
        {
            get { return true; }
        }

        /// <summary>
        ///  <value>True</value> if the client should showt the browsable part of browsable "right" of adapter.
        /// </summary>
        public bool Browsable
        {
            get { return true; }
        }

        /// <summary>
        /// <value>True</value> if client should enable setter on his side for instance in case of edit box.
        /// </summary>
        public bool Enable
        {
            get { return true; }
        }

        /// <summary>
        /// Contains source property name of property adapted by this property adapter.
        /// Client can verify for instance if adapted property is resource.
        /// </summary>
        public string PropertyName
        {
            get { return "Status"; }
        }

        /// <summary>
        /// Reference to property owner. Client can verify owner class and use advanced methods.
        /// SimaticML is strongly typed so downcast is possible after evaluation for instance informations
        /// about element version.
        /// </summary>
        public object PropertyOwner
        {
            get { return m_Browsable; }
        }

        /// <summary>
        /// Object property type.
        /// </summary>
        public Type PropertyType
        {
            get { return typeof(CompareStatus); }
        }

        private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

        /// <summary>
        /// Event is called when value of property bound with this property adapter has been changed.
        /// </summary>
        public event EventHandler<PropertyAdapterUpdateEventArgs> PropertyChanged
        {
            add
            {
                // The first listener hooks the project refresh and the children; later listeners
                // only join the delegate.
                if (m_PropertyChanged == null)
                {
                    ((IProjectViewModelInternal)m_ViewModel.ProjectViewModel).Refreshed += CollectionRefreshed;
                    this.Subscribe();
                }

                m_PropertyChanged += value;
            }
            remove
            {
                m_PropertyChanged -= value;

                // When the last listener leaves, every hook is released and the children are
                // forgotten so the adapter holds no child references.
                if (m_PropertyChanged == null)
                {
                    this.Unsubscribe();
                    ((IProjectViewModelInternal)m_ViewModel.ProjectViewModel).Refreshed -= CollectionRefreshed;
                    m_Subscriptions.Clear();
                    m_Children = null;
                }
            }
        }

        private void Subscribe()
        {
            // Guards against double subscription, since both the first listener and PostRefresh
            // call this.
            if (m_Subscribed)
            {
                return;
            }

            foreach (IBrowsable childBrowsable in GetChildren(true))
            {
                SubscribeToChildBrowsableStatusChange(childBrowsable);
            }

            if (m_Children != null)
            {
                ((IBrowsableCollectionEvents)m_Children).CollectionChangedEvent += AggregatedStatusPropertyAdapter_CollectionChangedEvent;
            }

            m_Subscribed = true;
        }

        private void SubscribeToChildBrowsableStatusChange(IBrowsable childBrowsable)
        {
            // The list makes the child subscription idempotent: a child already hooked, for
            // instance through an ItemAdded hint for a known child, is not hooked twice, and
            // deleted children are never hooked.
            if (m_Subscriptions.Contains(childBrowsable) || childBrowsable.IsDeleted)
            {
                return;
            }

            ((ProjectBrowsable)childBrowsable).GetStatusPropertyAdapter().PropertyChanged += InvalidateCacheAndNotifyListeners;
            m_Subscriptions.Add(childBrowsable);
        }

        private void Unsubscribe()
        {
            // Nothing to undo when the collection was never fetched or was cleared by a
            // PreRefresh.
            if (GetChildren(false) == null)
            {
                return;
            }
            foreach (IBrowsable childBrowsable in m_Children)
            {
                UnsubscribeToChildBrowsableStatusChange(childBrowsable);
            }

            if (m_Children != null)
            {
                ((IBrowsableCollectionEvents)m_Children).CollectionChangedEvent -= AggregatedStatusPropertyAdapter_CollectionChangedEvent;
            }

            m_Subscribed = false;
        }

        private void UnsubscribeToChildBrowsableStatusChange(IBrowsable childBrowsable)
        {
            if (!m_Subscriptions.Contains(childBrowsable))
            {
                return;
            }

            ((ProjectBrowsable)childBrowsable).GetStatusPropertyAdapter().PropertyChanged -= InvalidateCacheAndNotifyListeners;
            m_Subscriptions.Remove(childBrowsable);
        }

        private void AggregatedStatusPropertyAdapter_CollectionChangedEvent(object sender, BrowsableCollectionChangedEventArgs e) {
            // Without hints the changed children are unknown, so nothing is re-subscribed and no
            // notification is sent.
            if (!e.HasHints)
            {
                return;
            }

            foreach (BrowsableCollectionEventArgs hint in e.Hints)
            {
                IBrowsable changedChild = hint.Object;
                switch (hint.Reason)
                {
                    case BrowsableCollectionEventReason.ItemAdded:
                        SubscribeToChildBrowsableStatusChange(changedChild);
                        break;
                    case BrowsableCollectionEventReason.ItemDeleted:
                        UnsubscribeToChildBrowsableStatusChange(changedChild);
                        break;
                }

                // Listeners are notified once per hint, so a batch of n hints raises n change
                // events.
                InvalidateCacheAndNotifyListeners(this, null);
            }
        }
        #endregion

        #region members

        private readonly IBrowsable m_Browsable;
        private readonly ICachingCalculationStrategy<CompareStatus?> m_CalculationStrategy;
        private readonly IVciViewModel m_ViewModel;
        private IBrowsableCollection m_Children;
        private bool m_Subscribed;
        private List<IBrowsable> m_Subscriptions;

        #endregion
    }
}
