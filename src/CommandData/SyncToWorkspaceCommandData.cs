/*
 * Holds the arguments for writing the selection's changed objects to the workspace, filled once
 * from a command's object array and then read-only. It reads the same four values through the same
 * calls as ExecuteActionsForSelectedItemsCommandData, with the browsables named SourceBrowsables.
 * Parse first looks for a prebuilt instance among the objects and only otherwise runs the private
 * constructor.
 */
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Writes the changed objects of the selection to the workspace.
    /// </summary>
    public class SyncToWorkspaceCommandData : ICommandData
    {
        private SyncToWorkspaceCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SourceBrowsables = CommandObjects.Browsables(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
            CustomerAddInErrorCallback = CommandObjects.Find<ICustomerAddInCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.SyncToWorkspace";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SourceBrowsables { get; }

        /// <summary>
        /// Re-evaluated on every read, so callers get the browser for VciViewModel at the moment
        /// they ask.
        /// </summary>
        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        public ICompileCallback CompileCallback { get; }

        public ICustomerAddInCallback CustomerAddInErrorCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static SyncToWorkspaceCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            // A caller can put a finished SyncToWorkspaceCommandData in the command to bypass the
            // constructor.
            return CommandObjects.Find<SyncToWorkspaceCommandData>(objects) ?? new SyncToWorkspaceCommandData(objects);
        }
    }
}
