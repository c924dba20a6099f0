using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Plans an import for the leaves below the selection.
    /// </summary>
    public class SetImportActionCommandData : ICommandData
    {
        private SetImportActionCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectedObjects = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.SetImportAction";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectedObjects { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static SetImportActionCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<SetImportActionCommandData>(objects) ?? new SetImportActionCommandData(objects);
        }
    }
}
