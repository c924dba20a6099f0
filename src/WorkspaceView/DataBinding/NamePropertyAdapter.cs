/*
 * A fixed name value under the name column key, with no owner browsable and no change
 * notifications.
 */
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class NamePropertyAdapter : PropertyAdapterBase
    {
        private readonly string m_Name;

        public NamePropertyAdapter(string name) :
            base(null, "Workspace.Column.Name", typeof(string))
        {
            m_Name = name;
        }

        protected override object GetValue()
        {
            return m_Name;
        }
    }
}
