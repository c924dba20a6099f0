using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Removes the workspace links of the selection and of the linked objects below it.
    /// </summary>
    public class UnlinkCommandData : ICommandData
    {
        private UnlinkCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceBrowsables = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.Unlink";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SourceBrowsables { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static UnlinkCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<UnlinkCommandData>(objects) ?? new UnlinkCommandData(objects);
        }
    }
}
