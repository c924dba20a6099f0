/*
 * Collects the arguments for running planned actions on selected rows: the view model, the
 * selected browsables and two callbacks, all read once from the command's objects. Parse returns
 * an instance already among those objects, or builds one from them through the private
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
    /// Runs the planned actions of the leaves below the selection.
    /// </summary>
    public class ExecuteActionsForSelectedItemsCommandData : ICommandData
    {
        private ExecuteActionsForSelectedItemsCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectedObjects = CommandObjects.Browsables(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
            // Reads an ICustomerAddInCallback, the same type DragDropExportCommandData stores as
            // CustomerAddInCallback, here exposed as CustomerAddInErrorCallback.
            CustomerAddInErrorCallback = CommandObjects.Find<ICustomerAddInCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.ExecuteActionsForSelectedItems";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectedObjects { get; }

        /// <summary>
        /// Not cached: each access asks CommandObjects for the project browser of the current
        /// VciViewModel.
        /// </summary>
        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        public ICompileCallback CompileCallback { get; }

        public ICustomerAddInCallback CustomerAddInErrorCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static ExecuteActionsForSelectedItemsCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            // Passing this data object itself among the command objects skips reading the array
            // again.
            return CommandObjects.Find<ExecuteActionsForSelectedItemsCommandData>(objects) ?? new ExecuteActionsForSelectedItemsCommandData(objects);
        }
    }
}
