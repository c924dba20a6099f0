/*
 * A Boolean IsEnabledObject property that is true while the root directory adapter holds a
 * non-empty path. It listens to the root adapter only while it has subscribers, and re-raises each
 * change from that adapter.
 */
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    [PrivateAttribute]
    internal class WorkspaceEnabledPropertyAdapter : PropertyAdapterBase
    {
        readonly IPropertyAdapter m_InnerAdapter;
        internal WorkspaceEnabledPropertyAdapter(RootDirectoryPropertyAdapter innerAdapter)
            : base(null, "IsEnabledObject", typeof(bool))
        {
            m_InnerAdapter = innerAdapter;
        }

        void InnerAdapterFired(object sender, PropertyAdapterUpdateEventArgs e)
        {
            FirePropertyChanged();
        }

        protected override object GetValue()
        {
            // A null or empty path gives false; C:\ws gives true.
            var path = (string)m_InnerAdapter.PropertyValue;
            return !string.IsNullOrEmpty(path);
        }

        protected override void Subscribe()
        {
            // The base Subscribe and Unsubscribe are empty, so these overrides do not need to call
            // them.
            m_InnerAdapter.PropertyChanged += InnerAdapterFired;
        }

        protected override void Unsubscribe()
        {
            m_InnerAdapter.PropertyChanged -= InnerAdapterFired;
        }
    }
}
