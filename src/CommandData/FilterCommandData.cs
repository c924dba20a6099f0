using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Filters the project view with the filter combo box of the view model.
    /// </summary>
    public class FilterCommandData : ICommandData
    {
        private FilterCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.Filter";

        public IVciViewModel VciViewModel { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static FilterCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<FilterCommandData>(objects) ?? new FilterCommandData(objects);
        }
    }
}
