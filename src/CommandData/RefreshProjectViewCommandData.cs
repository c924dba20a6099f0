using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Refreshes the project view.
    /// </summary>
    public class RefreshProjectViewCommandData : ICommandData
    {
        private RefreshProjectViewCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.RefreshProjectView";

        public IVciViewModel VciViewModel { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static RefreshProjectViewCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<RefreshProjectViewCommandData>(objects) ?? new RefreshProjectViewCommandData(objects);
        }
    }
}
