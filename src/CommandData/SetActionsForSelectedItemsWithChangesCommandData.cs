using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Plans the given action (the first SyncAction among the command objects) for the leaves below
    /// the selection that are not in sync.
    /// </summary>
    public class SetActionsForSelectedItemsWithChangesCommandData : ICommandData
    {
        private SetActionsForSelectedItemsWithChangesCommandData(object[] objects)
        {
            VciViewModel = CommandObjects.ViewModel(objects);
            SelectedObjects = CommandObjects.Browsables(objects);
            SyncAction = objects.OfType<SyncAction>().FirstOrDefault();
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.SetActionsForSelectedItemsWithChanges";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable[] SelectedObjects { get; }

        public IGenericBrowser GenericBrowser => CommandObjects.ProjectBrowser(VciViewModel);

        public SyncAction SyncAction { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static SetActionsForSelectedItemsWithChangesCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<SetActionsForSelectedItemsWithChangesCommandData>(objects) ?? new SetActionsForSelectedItemsWithChangesCommandData(objects);
        }
    }
}
