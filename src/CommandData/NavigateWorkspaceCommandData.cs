using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Makes the folder of the given workspace row the current folder of the workspace view.
    /// </summary>
    public class NavigateWorkspaceCommandData : ICommandData
    {
        public NavigateWorkspaceCommandData(IBrowsable browsableToNavigateWith, IVciViewModel vciViewModel)
        {
            BrowsableToNavigateWith = browsableToNavigateWith;
            VciViewModel = vciViewModel;
        }

        private NavigateWorkspaceCommandData(object[] objects)
            : this(CommandObjects.Find<IBrowsable>(objects), CommandObjects.ViewModel(objects))
        {
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.NavigateWorkspace";

        public IVciViewModel VciViewModel { get; }

        public IBrowsable BrowsableToNavigateWith { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static NavigateWorkspaceCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<NavigateWorkspaceCommandData>(objects) ?? new NavigateWorkspaceCommandData(objects);
        }
    }
}
