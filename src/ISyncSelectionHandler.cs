/*
 * Contract that maps browsables to SyncAction values. Actions can be read, set or cleared for one
 * browsable or in bulk, enumerated as pairs, or reset. SyncActionsChanged signals changes.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    interface ISyncSelectionHandler
    {
        SyncAction GetSyncAction(IBrowsable browsable);
        IEnumerable<KeyValuePair<IBrowsable, SyncAction>> GetAllSyncActions();
        void SetSyncAction(IBrowsable browsable, SyncAction action);
        void SetAllSyncAction(IList<KeyValuePair<IBrowsable, SyncAction>> browsableActionPairs);
        void ClearSyncAction(IBrowsable browsable);
        void ClearAllSyncActions(IList<IBrowsable> browsablesToClear);
        void ResetActions();

        event EventHandler<EventArgs> SyncActionsChanged;
    }
}
