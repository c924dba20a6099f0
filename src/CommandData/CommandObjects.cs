using System;
using System.Linq;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Util.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandData
{
    /// <summary>
    /// Reads what a command carries: the selected rows (or the drop target and the dragged
    /// formattables) first, then extra objects such as callbacks and the view model.
    /// </summary>
    [Private]
    internal static class CommandObjects
    {
        internal static object[] Get(ICommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            return command.CommandObjects?.Cast<object>().Where(item => item != null).ToArray() ?? new object[0];
        }

        internal static T Find<T>(object[] objects) where T : class
        {
            return objects.OfType<T>().FirstOrDefault();
        }

        internal static IBrowsable[] Browsables(object[] objects)
        {
            return objects.OfType<IBrowsable>().ToArray();
        }

        /// <summary>
        /// The view model passed among the objects, else the first one that an object (or the
        /// object wrapped inside it) serves.
        /// </summary>
        internal static IVciViewModel ViewModel(object[] objects)
        {
            var viewModel = Find<IVciViewModel>(objects);
            foreach (var item in objects)
            {
                for (var current = item; viewModel == null && current != null; current = (current as VciBrowsableWrapperBase)?.InnerBrowsable)
                {
                    viewModel = ServiceProviderHelper.AccessService<IVciViewModel>(current);
                }
            }

            return viewModel;
        }

        /// <summary>
        /// The browser of the project view, which leads from a selected group to its leaves.
        /// </summary>
        internal static IGenericBrowser ProjectBrowser(IVciViewModel viewModel)
        {
            return viewModel?.ProjectViewModel?.GenericBrowser;
        }
    }
}
