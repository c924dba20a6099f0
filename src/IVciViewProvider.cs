using Siemens.Automation.ObjectFrame;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// Creates the view model for the workspace held by the given core object.
    /// </summary>
    public interface IVciViewProvider
    {
        IVciViewModel CreateViewModel(ICoreObject workspaceCoreObject);
    }
}
