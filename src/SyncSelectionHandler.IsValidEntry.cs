using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    internal partial class SyncSelectionHandler
    {
        /// <summary>
        /// An entry stays valid while its object exists and still has a status, that is while it is
        /// linked to a workspace entry; an action is shown and run only for such objects.
        /// </summary>
        private bool IsValidEntry(IBrowsable browsable)
        {
            if (browsable == null || browsable.IsDeleted)
            {
                return false;
            }

            var projectBrowsable = browsable as IProjectBrowsableInternal;
            return projectBrowsable == null || projectBrowsable.GetStatusPropertyAdapter().PropertyValue != null;
        }
    }
}
