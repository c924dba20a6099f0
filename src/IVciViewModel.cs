using System;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// The view model of the version control view: a project view and a workspace view over one
    /// workspace.
    /// </summary>
    public interface IVciViewModel : IDisposable
    {
        IProjectViewModel ProjectViewModel { get; }

        IWorkspaceViewModel WorkspaceViewModel { get; }
    }
}
