using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Filters the workspace view with the filter combo box of the view model.
    /// </summary>
    public class FilterWorkspaceViewCommandData : ICommandData
    {
        private FilterWorkspaceViewCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.FilterWorkspaceView";

        public IVciViewModel VciViewModel { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static FilterWorkspaceViewCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<FilterWorkspaceViewCommandData>(objects) ?? new FilterWorkspaceViewCommandData(objects);
        }
    }
}
