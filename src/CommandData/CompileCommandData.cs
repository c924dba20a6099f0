using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Compiles the inconsistent objects below the selection.
    /// </summary>
    public class CompileCommandData : ICommandData
    {
        private CompileCommandData(object[] objects)
        {
            GenericBrowser = CommandObjects.ProjectBrowser(CommandObjects.ViewModel(objects));
            SourceBrowsables = CommandObjects.Browsables(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.Compile";

        public IGenericBrowser GenericBrowser { get; }

        public IBrowsable[] SourceBrowsables { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static CompileCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<CompileCommandData>(objects) ?? new CompileCommandData(objects);
        }
    }
}
