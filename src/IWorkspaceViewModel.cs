using System;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Util;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// The workspace side of the view model: the content of the current workspace folder, the
    /// current folder and the version control add-ins.
    /// </summary>
    public interface IWorkspaceViewModel : IDisposable
    {
        IBrowsableCollection GetBrowsables();

        /// <summary>
        /// The value is the current directory; setting an ISafeDirectoryInfo changes it.
        /// </summary>
        IPropertyAdapter GetWorkspacePathPropertyAdapter();

        IPropertyAdapter GetWorkspaceEnabledState();

        IGenericBrowser GenericBrowser { get; }

        IBrowsable DefaultClipboardTarget { get; }

        IPropertyAdapter VersionControlAddIns { get; }

        VciAddIn ConfiguredVersionControlAddIn { get; set; }
    }
}
