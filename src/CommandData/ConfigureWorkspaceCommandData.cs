using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Asks for the workspace root and add-in and configures the workspace.
    /// </summary>
    public class ConfigureWorkspaceCommandData : ICommandData
    {
        private ConfigureWorkspaceCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            ConfigureWorkspaceDataCallbackProvider = CommandObjects.Find<IConfigureWorkspaceDataCallbackProvider>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.ConfigureWorkspace";

        public IVciViewModel VciViewModel { get; }

        public IConfigureWorkspaceDataCallbackProvider ConfigureWorkspaceDataCallbackProvider { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static ConfigureWorkspaceCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<ConfigureWorkspaceCommandData>(objects) ?? new ConfigureWorkspaceCommandData(objects);
        }
    }
}
