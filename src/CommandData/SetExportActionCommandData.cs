using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Plans an export for the leaves below the selection.
    /// </summary>
    public class SetExportActionCommandData : ICommandData
    {
        private SetExportActionCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectedObjects = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.SetExportAction";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectedObjects { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static SetExportActionCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<SetExportActionCommandData>(objects) ?? new SetExportActionCommandData(objects);
        }
    }
}
