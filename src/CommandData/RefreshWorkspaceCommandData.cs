using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Reads the current workspace folder again.
    /// </summary>
    public class RefreshWorkspaceCommandData : ICommandData
    {
        public RefreshWorkspaceCommandData(IVciViewModel vciViewModel)
        {
            VciViewModel = vciViewModel;
        }

        private RefreshWorkspaceCommandData(object[] objects)
            : this(CommandObjects.ViewModel(objects))
        {
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.RefreshWorkspace";

        public IVciViewModel VciViewModel { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static RefreshWorkspaceCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<RefreshWorkspaceCommandData>(objects) ?? new RefreshWorkspaceCommandData(objects);
        }
    }
}
