using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Moves workspace files and folders dropped on a workspace folder: [drop target,
    /// formattables...].
    /// </summary>
    public class DragDropWorkspaceToWorkspaceCommandData : ICommandData
    {
        private DragDropWorkspaceToWorkspaceCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceFormattables = objects.OfType<IClipboardFormattable>().ToArray();
            TargetWorkspaceBrowsable = CommandObjects.Find<IBrowsable>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.DragDropWorkspaceToWorkspace";

        public IVciViewModel VciViewModel { get; }

        public IClipboardFormattable[] SourceFormattables { get; }

        public IBrowsable TargetWorkspaceBrowsable { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static DragDropWorkspaceToWorkspaceCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<DragDropWorkspaceToWorkspaceCommandData>(objects) ?? new DragDropWorkspaceToWorkspaceCommandData(objects);
        }
    }
}
