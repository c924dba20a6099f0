using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.CommonServices.CommandHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Shows the selected project object in the project navigator.
    /// </summary>
    public class GoToItemInPnvCommandData : ICommandData
    {
        private GoToItemInPnvCommandData(object[] objects)
        {
            SourceBrowsable = CommandObjects.Find<IBrowsable>(objects);
        }

        public static string CommandId => "Siemens.Automation.ViewModel.Vci.GoToItemInPnv";

        public IBrowsable SourceBrowsable { get; }

        /// <summary>
        /// The data itself if it came wrapped in the command, else read from the command's objects.
        /// </summary>
        public static GoToItemInPnvCommandData Parse(ICommand command)
        {
            var objects = CommandObjects.Get(command);
            return CommandObjects.Find<GoToItemInPnvCommandData>(objects) ?? new GoToItemInPnvCommandData(objects);
        }
    }
}
