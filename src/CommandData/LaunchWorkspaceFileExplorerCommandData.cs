using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Opens the current workspace folder in the file explorer, selecting the given rows.
    /// </summary>
    public class LaunchWorkspaceFileExplorerCommandData : ICommandData
    {
        private LaunchWorkspaceFileExplorerCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectFilesAndFolders = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.LaunchWorkspaceFileExplorer";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectFilesAndFolders { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static LaunchWorkspaceFileExplorerCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<LaunchWorkspaceFileExplorerCommandData>(objects) ?? new LaunchWorkspaceFileExplorerCommandData(objects);
        }
    }
}
