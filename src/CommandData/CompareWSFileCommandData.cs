using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Compares the workspace files of the selected project objects with the objects (compare
    /// tool).
    /// </summary>
    public class CompareWSFileCommandData : ICommandData
    {
        private CompareWSFileCommandData(object[] objects)
        {
            SourceBrowsables = CommandObjects.Browsables(objects);
            VciViewModel = CommandObjects.ViewModel(objects);
            CompareToolMapping = CommandObjects.Find<ICompareToolMapping>(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
            BulkCompareCallback = CommandObjects.Find<IBulkCompareCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.CompareWSFile";

        public IBrowsable[] SourceBrowsables { get; }

        public IVciViewModel VciViewModel { get; }

        public ICompareToolMapping CompareToolMapping { get; }

        public ICompileCallback CompileCallback { get; }

        public IBulkCompareCallback BulkCompareCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static CompareWSFileCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<CompareWSFileCommandData>(objects) ?? new CompareWSFileCommandData(objects);
        }
    }
}
