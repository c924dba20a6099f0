using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.ViewModel.UI;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter
{
  /// <summary>
  /// status property adapter class.
  /// </summary>
  [Private]
  internal class StatusPropertyAdapter : IPropertyAdapter
  {
    #region immutable member variables

    /// <summary>
    /// the according object's browsable
    /// </summary>
    private readonly IBrowsable m_ParentBrowsable;

    /// <summary>
    /// the view model.
    /// </summary>
    private readonly IVciViewModelInternal m_ViewModel;

    /// <summary>
    /// Property adapter for the current file hash value.
    /// </summary>
    private readonly IPropertyAdapter m_FileHashPropertyAdapter;

    /// <summary>
    /// Property adapter for the property adapter of the hash value of the latest history entry.
    /// </summary>
    private readonly IPropertyAdapter m_LatestHistoryPropertyAdapter;

    /// <summary>
    /// Property adapter for the fingerprints of the current object.
    /// </summary>
    private readonly IPropertyAdapter m_FingerprintPropertyAdapter;

    #endregion immutable member variables

    #region member variables

    /// <summary>
    /// Caching calculation strategy for the compare status.
    /// </summary>
    private ICachingCalculationStrategy<CompareStatus?> m_CalculationStrategy;

    /// <summary>
    /// The previous status.
    /// </summary>
    private CompareStatus? m_PrevStatus;

    /// <summary>
    /// Indicates if a property change notification process is already in progress.
    /// </summary>
    private bool m_NotificationInProgress;
    #endregion member variables

    #region constructor

    /// <summary>
    /// constructor.
    /// </summary>
    /// <param name="parentBrowsable">the object's browsable.</param>
    /// <param name="viewModel">the view model.</param>
    /// <param name="fileHashPropertyAdapter">Property adapter of the current file hash value.</param>
    /// <param name="latestHistoryPropertyAdapter">the PropertyAdapter of the hash value of the latest history entry</param>
    /// <param name="vciSupportProvider">the object's vci support provider</param>
    internal StatusPropertyAdapter(
        IBrowsable parentBrowsable,
        IVciViewModelInternal viewModel,
        IPropertyAdapter fileHashPropertyAdapter,
        IPropertyAdapter latestHistoryPropertyAdapter,
        IVciSupportProvider vciSupportProvider)
    {
      // The fingerprint adapter stays null when the support provider or its fingerprint support is
      // missing; every status then ends as NotInSync.
      m_ParentBrowsable = parentBrowsable;
      m_ViewModel = viewModel;
      m_FileHashPropertyAdapter = fileHashPropertyAdapter;
      m_LatestHistoryPropertyAdapter = latestHistoryPropertyAdapter;
      if (vciSupportProvider == null)
      {
        m_FingerprintPropertyAdapter = null;
      }
      else
      {
        var vciFingerprintSupport = vciSupportProvider.GetFingerprintSupport();
        if (vciFingerprintSupport == null)
        {
          m_FingerprintPropertyAdapter = null;
        }
        else
        {
          m_FingerprintPropertyAdapter = vciFingerprintSupport.GetFingerprintPropertyAdapter();
        }
      }
      // Without listeners the status is recalculated on every read; the PropertyChanged add
      // accessor swaps in a caching strategy only while someone listens, because only then do
      // invalidation events arrive.
      m_CalculationStrategy = new NonCachingCalculationStrategy<CompareStatus?>(this.CalculateSyncState);
    }

    #endregion constructor
    #region IServiceProvider Members

    /// <summary>
    /// Method retrieves services provided by this adapter.
    /// </summary>
    /// <param name="serviceType">the service type</param>
    /// <returns>
    /// the requested service (here not supported by this implementation -> null)
    /// </returns>
    public object GetService(Type serviceType)
    {
      return null;
    }

    #endregion

    #region IPropertyAdapter

    /// <summary>
    /// Gets or sets the property value. Property adapter can hold just one property value.
    /// </summary>
    public object PropertyValue
    {
      get
      {
        if (m_ParentBrowsable.IsDeleted)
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
    /// Calculates the sync state of an object.
    /// </summary>
    /// <returns>the calculated sync state</returns>
    private CompareStatus? CalculateSyncState()
    {
      // Order of checks: no workspace or root path gives null, no entry for the object gives null,
      // no exported file gives NoWorkspaceFile, and any missing history or fingerprint data gives
      // NotInSync before the actual comparison.
      var workspace = m_ViewModel.Workspace;
      if (workspace == null)
      {
        return null;
      }

      if (String.IsNullOrEmpty(workspace.WorkspaceSupportProvider.DataBindingSupport.RootPathAdapter.PropertyValue as String))
      {
        return null;
      }

      var guid = ((ProjectBrowsable)m_ParentBrowsable).Guid;

      IWorkspaceEntry workspaceEntry;
      if (!workspace.TryGetWorkspaceEntryForObject(guid, out workspaceEntry))
      {
        return null;
      }

      string workspaceValue = m_FileHashPropertyAdapter.PropertyValue as string;
      if (workspaceValue == null)
      {
        return new CompareStatus(SyncState.NoWorkspaceFile, false, false);
      }

      // The latest history entry is the reference the current file hash and fingerprints are
      // compared against.
      var history = m_LatestHistoryPropertyAdapter.PropertyValue as History?;
      if (history == null)
      {
        return new CompareStatus(SyncState.NotInSync, false, false);
      }
      if (m_FingerprintPropertyAdapter == null)
      {
        return new CompareStatus(SyncState.NotInSync, false, false);
      }

      var fingerprints = m_FingerprintPropertyAdapter.PropertyValue as List<VciFingerprint>;
      if (fingerprints == null)
      {
        return new CompareStatus(SyncState.NotInSync, false, false);
      }

      var fingerprintRecords = history.Value.FingerprintRecords;
      if (!fingerprintRecords.Any())
      {
        // Old historic entries had no fingerprints
        return new CompareStatus(SyncState.NotInSync, false, false);
      }

      // Fingerprints track the project object and the file hash tracks the workspace file; the two
      // flags of an OutOfSync status say which side differs.
      var fingerprintsAreEqual = FingerprintsAreEqual(fingerprints, fingerprintRecords);

      string historyValue = history.Value.FileHashValue;
      // An ordinal comparison, so hashes differing only in case count as different.
      int fileHashComparison = String.CompareOrdinal(workspaceValue, historyValue);

      if (fingerprintsAreEqual && fileHashComparison == 0)
      {
        return new CompareStatus(SyncState.InSync, false, false);
      }
      if (fingerprintsAreEqual && fileHashComparison != 0)
      {
        return new CompareStatus(SyncState.OutOfSync, false, true);
      }
      if (!fingerprintsAreEqual && fileHashComparison == 0)
      {
        return new CompareStatus(SyncState.OutOfSync, true, false);
      }
      if (!fingerprintsAreEqual && fileHashComparison != 0)
      {
        return new CompareStatus(SyncState.OutOfSync, true, true);
      }

      // Unreachable, since the four cases above cover every combination of the two comparisons.
      return new CompareStatus(SyncState.NotInSync, false, false);
    }

    /// <summary>
    /// Checks whether the current fingerprints and the fingerprints of the latest history entry contain the same records.
    /// </summary>
    /// <param name="currentFingerprints">the current fingerprints of the object</param>
    /// <param name="latestHistoryFingerprints">the fingerprints of the latest history entry</param>
    /// <returns>true if both sets of fingerprints are equal</returns>
    private bool FingerprintsAreEqual(List<VciFingerprint> currentFingerprints, IList<FingerprintRecord> latestHistoryFingerprints)
    {
      // Records are compared as sets in both directions, so order and duplicates are ignored;
      // equality depends on how FingerprintRecord compares, and both lists being empty counts as
      // equal.
      var currentRecords = currentFingerprints
          .Select(currentFingerprint => new FingerprintRecord(currentFingerprint.Name, currentFingerprint.Value))
          .ToList();

      var onlyInCurrent = currentRecords.Except(latestHistoryFingerprints);
      var onlyInHistory = latestHistoryFingerprints.Except(currentRecords);

      return !onlyInCurrent.Any() && !onlyInHistory.Any();
    }

    /// <summary>
    /// Setting a value is not supported by this property adapter.
    /// </summary>
    /// <param name="value">the value</param>
    void IPropertyAdapter.SetValueWithoutCommand(object value)
    {
      throw new NotSupportedException("This property adapter is readonly.");
    }

    #endregion
    #region IPropertyAdapter Members

    /// <summary>
    /// Instance of type converter which should be used by client.
    /// </summary>
    System.ComponentModel.TypeConverter IPropertyAdapter.TypeConverter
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
    bool IPropertyAdapter.ReadOnly
    {
      get { return true; }
    }

    /// <summary>
    ///  <value>True</value> if the client should showt the browsable part of browsable "right" of adapter.
    /// </summary>
    bool IPropertyAdapter.Browsable
    {
      get { return true; }
    }

    /// <summary>
    /// <value>True</value> if client should enable setter on his side for instance in case of edit box.
    /// </summary>
    bool IPropertyAdapter.Enable
    {
      get { return true; }
    }

    /// <summary>
    /// Contains source property name of property adapted by this property adapter.
    /// Client can verify for instance if adapted property is resource.
    /// </summary>
    string IPropertyAdapter.PropertyName
    {
      get { return "Status"; }
    }

    /// <summary>
    /// Reference to property owner. Client can verify owner class and use advanced methods.
    /// SimaticML is strongly typed so downcast is possible after evaluation for instance informations
    /// about element version.
    /// </summary>
    object IPropertyAdapter.PropertyOwner
    {
      get { return m_ParentBrowsable; }
    }

    /// <summary>
    /// Object property type.
    /// </summary>
    Type IPropertyAdapter.PropertyType
    {
      get { return typeof(CompareStatus); }
    }

    private event EventHandler<PropertyAdapterUpdateEventArgs> m_PropertyChanged;

    /// <summary>
    /// Event is called when value of property bound with this property adapter has been changed.
    /// </summary>
    event EventHandler<PropertyAdapterUpdateEventArgs> IPropertyAdapter.PropertyChanged
    {
      add
      {
        if (m_PropertyChanged == null)
        {
          // A fresh caching strategy is made for the first listener because invalidation events
          // only arrive while subscribed to the source adapters.
          m_CalculationStrategy = new CachingCalculationStrategy<CompareStatus?>(this.CalculateSyncState);
          this.Subscribe();
        }

        m_PropertyChanged += value;
      }
      remove
      {
        m_PropertyChanged -= value;

        if (m_PropertyChanged == null)
        {
          this.Unsubscribe();
          // With no listener left, caching would go stale, so reads return to recalculating every
          // time.
          m_CalculationStrategy = new NonCachingCalculationStrategy<CompareStatus?>(this.CalculateSyncState);
        }
      }
    }

    /// <summary>
    /// Wires up all underlying supplying property adapters.
    /// </summary>
    private void Subscribe()
    {
      m_FileHashPropertyAdapter.PropertyChanged += Invalidate;
      m_LatestHistoryPropertyAdapter.PropertyChanged += Invalidate;
      if (m_FingerprintPropertyAdapter != null)
      {
        m_FingerprintPropertyAdapter.PropertyChanged += Invalidate;
      }
    }

    /// <summary>
    /// Removes all subscriptions from underlying property adapters.
    /// </summary>
    private void Unsubscribe()
    {
      m_FileHashPropertyAdapter.PropertyChanged -= Invalidate;
      m_LatestHistoryPropertyAdapter.PropertyChanged -= Invalidate;
      if (m_FingerprintPropertyAdapter != null)
      {
        m_FingerprintPropertyAdapter.PropertyChanged -= Invalidate;
      }
    }

    /// <summary>
    /// Invalidates the underlying caching strategy.
    /// </summary>
    /// <param name="sender">The event sender as in any other event handler.</param>
    /// <param name="e">The event arguments which aren't resolved but are null.</param>
    private void Invalidate(object sender, PropertyAdapterUpdateEventArgs e)
    {
      this.InvalidateCacheAndNotifyListeners();
    }

    /// <summary>
    /// Instructs this property adapter to recalculate the sync state and notify all bound properties.
    /// </summary>
    internal void InvalidateCacheAndNotifyListeners()
    {
      // Guards against reentrance when a listener, or the recalculation itself, raises a source
      // event while notification is running.
      if (m_NotificationInProgress)
      {
        return;
      }

      m_NotificationInProgress = true;

      // Calculate the status if an relevant information has changed that influence the sync state.
      if (this.RecalculateStatus())
      {
        // Invalidate again so listeners reading the value get a fresh calculation rather than the
        // one made inside RecalculateStatus.
        m_CalculationStrategy.Invalidate();
        m_PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs());
      }

      // Not reset if the calculation or a listener throws, after which every later notification is
      // skipped.
      m_NotificationInProgress = false;
    }

    /// <summary>
    /// Calculates the sync state.
    /// </summary>
    /// <returns>Whether the new state differs from the previous</returns>
    private bool RecalculateStatus()
    {
      // Calculates the current status and stores it as the new previous status; returns true when
      // it differs from the previous one.
      m_CalculationStrategy.Invalidate();
      
      var currentState = m_CalculationStrategy.CalculateValue();

      // Do we have no state at all
      if (!m_PrevStatus.HasValue || !currentState.HasValue)
      {
        m_PrevStatus = currentState;
        return true;
      }

      // Has the status not changed
      if (m_PrevStatus.Value.SyncState == currentState.Value.SyncState &&
          m_PrevStatus.Value.WorkspaceObjectChanged == currentState.Value.WorkspaceObjectChanged &&
          m_PrevStatus.Value.ProjectObjectChanged == currentState.Value.ProjectObjectChanged)
      {
        return false;
      }

      m_PrevStatus = currentState;
      return true;
    }


    #endregion
  }
}
