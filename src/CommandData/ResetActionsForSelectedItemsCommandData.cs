using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Clears the planned actions of the leaves below the selection.
    /// </summary>
    public class ResetActionsForSelectedItemsCommandData : ICommandData
    {
        private ResetActionsForSelectedItemsCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectedObjects = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.ResetActionsForSelectedItems";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectedObjects { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static ResetActionsForSelectedItemsCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<ResetActionsForSelectedItemsCommandData>(objects) ?? new ResetActionsForSelectedItemsCommandData(objects);
        }
    }
}
