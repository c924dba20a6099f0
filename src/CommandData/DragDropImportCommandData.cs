using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Imports workspace files dropped on the project view: [drop target, formattables...].
    /// </summary>
    public class DragDropImportCommandData : ICommandData
    {
        private DragDropImportCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceFormattables = objects.OfType<IClipboardFormattable>().ToArray();
            TargetProjectBrowsable = CommandObjects.Find<IBrowsable>(objects);
            ConflictCallback = CommandObjects.Find<IConflictCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.DragDropImport";

        public IVciViewModel VciViewModel { get; }

        public IClipboardFormattable[] SourceFormattables { get; }

        public IBrowsable TargetProjectBrowsable { get; }

        public IConflictCallback ConflictCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static DragDropImportCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<DragDropImportCommandData>(objects) ?? new DragDropImportCommandData(objects);
        }
    }
}
