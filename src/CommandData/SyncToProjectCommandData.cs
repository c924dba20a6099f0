using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Brings the changed workspace files of the selection into the project.
    /// </summary>
    public class SyncToProjectCommandData : ICommandData
    {
        private SyncToProjectCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceBrowsables = CommandObjects.Browsables(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
            CustomerAddInErrorCallback = CommandObjects.Find<ICustomerAddInCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.SyncToProject";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SourceBrowsables { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        public ICompileCallback CompileCallback { get; }

        public ICustomerAddInCallback CustomerAddInErrorCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static SyncToProjectCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<SyncToProjectCommandData>(objects) ?? new SyncToProjectCommandData(objects);
        }
    }
}
