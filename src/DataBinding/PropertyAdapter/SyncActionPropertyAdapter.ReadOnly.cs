using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.PropertyAdapter
{
  internal partial class SyncActionPropertyAdapter
  {
    /// <summary>
    /// An action can be chosen only where one is shown, that is for an object with a status, and
    /// only while the object is enabled for version control.
    /// </summary>
    bool IPropertyAdapter.ReadOnly
    {
      get
      {
        if (!m_ShowAction || m_StatusPropertyAdapter.PropertyValue == null)
        {
          return true;
        }

        var isEnabled = m_EnabledObjectPropertyAdapter?.PropertyValue;
        return !(isEnabled is bool && (bool)isEnabled);
      }
    }

    /// <summary>
    /// Re-raises a change of the status, on which the shown action depends.
    /// </summary>
    private void StatusChanged(object sender, PropertyAdapterUpdateEventArgs e)
    {
      FirePropertyChanged();
    }
  }
}
