/*
 * Keeps per-browsable synchronization choices in a dictionary keyed by IBrowsable and stores only
 * actions other than SyncAction.None. Entries are pruned lazily. GetSyncAction drops a single
 * entry that fails IsValidEntry when that entry is looked up, and GetAllSyncActions and
 * SetAllSyncAction first remove every key that is deleted or fails IsValidEntry. Every public
 * mutator raises SyncActionsChanged once per call, even when the dictionary did not change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI
{
    internal partial class SyncSelectionHandler : ISyncSelectionHandler
    {
        /// <summary>
        /// A missing key means SyncAction.None; a null key makes the dictionary calls throw
        /// ArgumentNullException.
        /// </summary>
        private readonly Dictionary<IBrowsable, SyncAction> m_SyncSelections;

        internal SyncSelectionHandler()
        {
            m_SyncSelections = new Dictionary<IBrowsable, SyncAction>();
        }

        #region ISyncSelectionHandler Members

        SyncAction ISyncSelectionHandler.GetSyncAction(IBrowsable browsable)
        {
            if (m_SyncSelections.ContainsKey(browsable))
            {
                // A stale entry is removed here without raising SyncActionsChanged, and the caller
                // gets SyncAction.None.
                if (IsValidEntry(browsable))
                    return m_SyncSelections[browsable];
                else
                    m_SyncSelections.Remove(browsable);
            }

            return SyncAction.None;
        }

        IEnumerable<KeyValuePair<IBrowsable, SyncAction>> ISyncSelectionHandler.GetAllSyncActions()
        {
            // this means when I IBrowsable is Deleted, the entry will be removed
            RemoveDeletedKeys();
            RemoveInvalidKeys();

            // ToArray returns a snapshot, so callers can change selections while they iterate the
            // result.
            return (from item in m_SyncSelections
                   where item.Value != SyncAction.None
                   select item).ToArray();
        }

        void ISyncSelectionHandler.SetSyncAction(IBrowsable browsable, SyncAction action)
        {
            SetSyncActionForBrowsable(browsable, action);

            FireActionsChanged();
        }

        void ISyncSelectionHandler.SetAllSyncAction(
            IList<KeyValuePair<IBrowsable, SyncAction>> browsableActionPairs)
        {
            RemoveDeletedKeys();
            RemoveInvalidKeys();

            // Pairs are applied in list order, so a browsable listed twice keeps its last action;
            // one change event follows the whole batch.
            foreach (KeyValuePair<IBrowsable, SyncAction> p in browsableActionPairs)
            {
                SetSyncActionForBrowsable(p.Key, p.Value);
            }

            FireActionsChanged();
        }

        void ISyncSelectionHandler.ClearSyncAction(IBrowsable browsable)
        {
            m_SyncSelections.Remove(browsable);

            FireActionsChanged();
        }

        void ISyncSelectionHandler.ClearAllSyncActions(IList<IBrowsable> browsablesToClear)
        {
            foreach (IBrowsable browsable in browsablesToClear)
            {
                m_SyncSelections.Remove(browsable);
            }

            FireActionsChanged();
        }

        /// <summary>
        /// Drops every entry and raises one change event, even if the dictionary was already empty.
        /// </summary>
        void ISyncSelectionHandler.ResetActions()
        {
            m_SyncSelections.Clear();
            FireActionsChanged();
        }

        private void SetSyncActionForBrowsable(IBrowsable browsable, SyncAction action)
        {
            // None is stored as the absence of a key, so the dictionary holds no placeholder
            // entries.
            if (action == SyncAction.None)
            {
                if (m_SyncSelections.ContainsKey(browsable))
                {
                    m_SyncSelections.Remove(browsable);
                }

                return;
            }
            SyncAction syncAction;
            // Skips the write when the same action is already stored; the calling method still
            // raises the change event.
            if (m_SyncSelections.TryGetValue(browsable, out syncAction) && (syncAction == action)) return;

            m_SyncSelections[browsable] = action;
        }

        private void RemoveDeletedKeys()
        {
            // Keys are copied to a list first, because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (var delKey in
                (from item in m_SyncSelections where item.Key.IsDeleted select item.Key).ToList())
            {
                m_SyncSelections.Remove(delKey);
            }
        }
        
        private void RemoveInvalidKeys()
        {
            // Uses the same two passes as RemoveDeletedKeys, collecting keys during enumeration
            // and removing them afterwards.
            var invalidKeyList = new List<IBrowsable>();
            foreach (var item in m_SyncSelections)
            {
                if (!IsValidEntry(item.Key))
                    invalidKeyList.Add(item.Key);
            }
            foreach (IBrowsable browsable in invalidKeyList)
                m_SyncSelections.Remove(browsable);
        }
        
        private event EventHandler<EventArgs> ActionsChanged;
        /// <summary>
        /// The interface event forwards to a private event so that FireActionsChanged can raise it.
        /// </summary>
        event EventHandler<EventArgs> ISyncSelectionHandler.SyncActionsChanged
        {
            add { ActionsChanged += value; }
            remove { ActionsChanged -= value; }
        }

        private void FireActionsChanged()
        {
            ActionsChanged?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
