using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.CommonServices.GenericBrowser.Extensions;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.CommandLogics
{
    /// <summary>
    /// Plans an action for leaves through the view model's sync selections, as the action column
    /// does for one row.
    /// </summary>
    [Private]
    internal static class SyncActionSetter
    {
        /// <summary>
        /// Sets the action on every enabled leaf that has a status (a row whose action column takes
        /// an action); with onlyNotInSync only on the leaves whose status is not InSync. The sync
        /// selections are left alone when no leaf qualifies.
        /// </summary>
        internal static void SetAction(IVciViewModel vciViewModel, IEnumerable<IBrowsable> leafBrowsables, SyncAction action, bool onlyNotInSync)
        {
            var browsableActionPairs = new List<KeyValuePair<IBrowsable, SyncAction>>();

            foreach (var browsable in leafBrowsables.Distinct())
            {
                var isEnabled = browsable.GetService<IPropertyContainer>()?["IsEnabledObject"]?.PropertyValue;
                var status = (browsable as IProjectBrowsableInternal)?.GetStatusPropertyAdapter().PropertyValue as CompareStatus?;
                if (isEnabled is bool && (bool)isEnabled && status.HasValue
                    && (!onlyNotInSync || status.Value.SyncState != SyncState.InSync))
                {
                    browsableActionPairs.Add(new KeyValuePair<IBrowsable, SyncAction>(browsable, action));
                }
            }

            if (browsableActionPairs.Count > 0)
            {
                ((IVciViewModelInternal)vciViewModel).SyncSelections.SetAllSyncAction(browsableActionPairs);
            }
        }
    }
}
