using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    /// <summary>
    /// Placeholder row with no owner that always shows the text it was given.
    /// </summary>
    internal class NamePropertyAdapter : PropertyAdapterBase
    {
        private readonly string m_MissingOrEmptyText;

        public NamePropertyAdapter(string missingOrEmptyText) :
            base(null, "Workspace.Column.Name", typeof(string))
        {
            m_MissingOrEmptyText = missingOrEmptyText;
        }

        protected override object GetValue()
        {
            return m_MissingOrEmptyText;
        }
    }
}
