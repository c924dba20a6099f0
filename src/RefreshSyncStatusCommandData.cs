using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.CommandData;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    /// <summary>
    /// Compares the selected project object with its workspace file again and updates its status.
    /// Sits in this namespace, beside its logic, apart from the business logic's data of the same
    /// name.
    /// </summary>
    public class RefreshSyncStatusCommandData : ICommandData
    {
        private RefreshSyncStatusCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceBrowsable = CommandObjects.Find<IBrowsable>(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.RefreshSyncStatus";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable SourceBrowsable { get; }

        public ICompileCallback CompileCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static RefreshSyncStatusCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<RefreshSyncStatusCommandData>(objects) ?? new RefreshSyncStatusCommandData(objects);
        }
    }
}
