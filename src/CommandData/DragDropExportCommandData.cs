/*
 * Builds the arguments of the workspace drag-drop export from a command's object array. The
 * private constructor reads each value once, and get-only properties expose it. Parse is the only
 * way in: it returns a ready instance carried among the command's objects, or else constructs one
 * from those objects.
 */
using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.ClipboardService;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.Workflow.BL;
using Siemens.Automation.Vci.Workflow.BL.CompilerServices;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Exports project objects dropped on the workspace view: [drop target, formattables...].
    /// </summary>
    public class DragDropExportCommandData : ICommandData
    {
        private DragDropExportCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            // Takes every object that implements IClipboardFormattable, in array order. The result
            // is an empty array, not null, when none is present.
            SourceFormattables = objects.OfType<IClipboardFormattable>().ToArray();
            TargetWorkspaceBrowsable = CommandObjects.Find<IBrowsable>(objects);
            ConflictCallback = CommandObjects.Find<IConflictCallback>(objects);
            CompileCallback = CommandObjects.Find<ICompileCallback>(objects);
            CustomerAddInCallback = CommandObjects.Find<ICustomerAddInCallback>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.DragDropExport";

        public IVciViewModel VciViewModel { get; }

        public IClipboardFormattable[] SourceFormattables { get; }

        public IBrowsable TargetWorkspaceBrowsable { get; }

        /// <summary>
        /// Computed on each read from VciViewModel rather than stored, so it reflects whatever that
        /// call returns at the time of use.
        /// </summary>
        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        public IConflictCallback ConflictCallback { get; }

        public ICompileCallback CompileCallback { get; }

        public ICustomerAddInCallback CustomerAddInCallback { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static DragDropExportCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            // The ?? reaches the private constructor only when Find yields null for a prebuilt
            // instance of this type.
            return CommandObjects.Find<DragDropExportCommandData>(objects) ?? new DragDropExportCommandData(objects);
        }
    }
}
