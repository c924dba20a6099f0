using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using System;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter
{
  [Private]
  internal partial class SyncActionPropertyAdapter : IPropertyAdapter
  {
    #region immutable member variables

    private readonly IBrowsable m_Parent;
    private readonly IPropertyAdapter m_StatusPropertyAdapter;
    private readonly IPropertyAdapter m_EnabledObjectPropertyAdapter;
    private readonly IVciViewModelInternal m_VciViewModel;

    #endregion immutable member variables

    #region member variables

    /// <summary>
    /// When false, PropertyValue always returns null, although SetValueWithoutCommand still stores
    /// the action.
    /// </summary>
    private bool m_ShowAction;

    #endregion member variables

    #region constructors

    /// <summary>
    /// Subscriptions to the status adapter and to the sync selections are made only while this
    /// adapter itself has listeners.
    /// </summary>
    internal SyncActionPropertyAdapter(IBrowsable parent, IPropertyAdapter statusPropertyAdapter, IPropertyAdapter enabledObjectPropertyAdapter, IVciViewModelInternal vciViewModel, bool showAction)
    {
      m_Parent = parent;
      m_StatusPropertyAdapter = statusPropertyAdapter;
      m_EnabledObjectPropertyAdapter = enabledObjectPropertyAdapter;
      m_VciViewModel = vciViewModel;
      m_ShowAction = showAction;
    }

    #endregion

    #region private methods

    /// <summary>
    /// This method will be called everytime the sync actions have changed.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">The event data.</param>
    private void SyncSelections_SyncActionsChanged(object sender, EventArgs e)
    {
      FirePropertyChanged();
    }

    #endregion private methods
    #region IServiceProvider Members

    /// <summary>
    /// Method retrieves services provided by this adapter.
    /// </summary>
    /// <param name="serviceType">the service type</param>
    /// <returns>
    /// the requested service (here not supported by this implementation -> null)
    /// </returns>
    object IServiceProvider.GetService(Type serviceType)
    {
      return null;
    }

    #endregion

    #region ReadOnlyProperyAdapter Members

    /// <summary>
    /// Gets or sets the property value. Property adapter can hold just one property value.
    /// </summary>
    object IPropertyAdapter.PropertyValue
    {
      get
      {
        // No action is offered for an object without a status, that is deleted, without a
        // workspace, or without a workspace entry.
        if (m_StatusPropertyAdapter.PropertyValue == null || !m_ShowAction)
        {
          return null;
        }

        // The chosen action lives in the view model's sync selections keyed by the browsable, not
        // in this adapter.
        return this.m_VciViewModel.SyncSelections.GetSyncAction(m_Parent);
      }
      set
      {
        ((IPropertyAdapter)this).SetValueWithoutCommand(value);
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
      // Values that are not a SyncAction, including null, are ignored without error.
      if (value is SyncAction)
      {
        // An action is stored only for an object that has a status, the same condition under which
        // PropertyValue shows one.
        if (m_StatusPropertyAdapter.PropertyValue == null)
        {
          return;
        }
        m_VciViewModel.SyncSelections.SetSyncAction(m_Parent, (SyncAction)value);
        // Raised here as well as through SyncActionsChanged when that event fires, so listeners
        // may get two notifications for one change.
        FirePropertyChanged();
      }
    }

    /// <summary>
    /// Instance of type converter which should be used by client.
    /// </summary>
    System.ComponentModel.TypeConverter IPropertyAdapter.TypeConverter
    {
      // The converter receives the status adapter, so the offered choices can depend on the
      // current status.
      get { return new UI.DataBinding.DataBinding.TypeConverter.SyncActionTypeConverter(m_StatusPropertyAdapter); }
    }

    /// <summary>
    /// Instance of type editor which should be used by client.
    /// </summary>
    object IPropertyAdapter.TypeEditor
    {
      get { return null; }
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
    /// False while the enabled-object adapter reports the object as not enabled for version control.
    /// </summary>
    bool IPropertyAdapter.Enable
    {
      get
      {
        var isEnabled = m_EnabledObjectPropertyAdapter?.PropertyValue;
        return m_EnabledObjectPropertyAdapter == null || (isEnabled is bool && (bool)isEnabled);
      }
    }

    /// <summary>
    /// Contains source property name of property adapted by this property adapter.
    /// Client can verify for instance if adapted property is resource.
    /// </summary>
    string IPropertyAdapter.PropertyName
    {
      get { return "Action"; }
    }

    /// <summary>
    /// Reference to property owner. Client can verify owner class and use advanced methods.
    /// SimaticML is strongly typed so downcast is possible after evaluation for instance informations
    /// about element version.
    /// </summary>
    object IPropertyAdapter.PropertyOwner
    {
      get { return m_Parent; }
    }

    /// <summary>
    /// Object property type.
    /// </summary>
    Type IPropertyAdapter.PropertyType
    {
      get { return typeof(SyncAction); }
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
          // A status change can change whether an action is shown at all, so it is forwarded to
          // listeners.
          m_StatusPropertyAdapter.PropertyChanged += StatusChanged;
          m_VciViewModel.SyncSelections.SyncActionsChanged += SyncSelections_SyncActionsChanged;
        }

        m_PropertyChanged += value;
      }
      remove
      {
        m_PropertyChanged -= value;

        if (m_PropertyChanged == null)
        {
          m_StatusPropertyAdapter.PropertyChanged -= StatusChanged;
          m_VciViewModel.SyncSelections.SyncActionsChanged -= SyncSelections_SyncActionsChanged;
        }
      }
    }

    /// <summary>
    /// Fires property changed event.
    /// </summary>
    protected void FirePropertyChanged()
    {
      m_PropertyChanged?.Invoke(this, new PropertyAdapterUpdateEventArgs());
    }

  #endregion
}
}
