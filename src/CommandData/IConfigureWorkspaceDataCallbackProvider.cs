using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Asks the user for the workspace root and the version control add-in (the configure dialog).
    /// </summary>
    public interface IConfigureWorkspaceDataCallbackProvider
    {
        /// <summary>
        /// Lets the user set both adapters; false when the user cancels.
        /// </summary>
        bool GetData(IPropertyAdapter workspaceRootPathAdapter, IPropertyAdapter versionControlAddInsAdapter);
    }
}
