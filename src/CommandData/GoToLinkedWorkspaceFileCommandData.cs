using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Shows the folder of the selected object's linked file in the workspace view.
    /// </summary>
    public class GoToLinkedWorkspaceFileCommandData : ICommandData
    {
        private GoToLinkedWorkspaceFileCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceBrowsable = CommandObjects.Find<IBrowsable>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.GoToLinkedWorkspaceFile";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable SourceBrowsable { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static GoToLinkedWorkspaceFileCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<GoToLinkedWorkspaceFileCommandData>(objects) ?? new GoToLinkedWorkspaceFileCommandData(objects);
        }
    }
}
