/*
 * Keeps a duplicate-free list of retained browsables and a GUID-to-browsable import map,
 * implementing IRetentionHandler explicitly. Retaining or resetting raises a PropertiesInstance
 * change on the filter combobox adapter. Adding import items raises nothing.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.BrowsableFiltering
{
    internal class RetentionHandler : IRetentionHandler
    {
        /// <summary>
        /// Retained browsables. Contains makes each lookup a linear scan using the items' equality.
        /// </summary>
        private readonly List<IBrowsable> m_RetentionFlags;
        private readonly Dictionary<Guid, IBrowsable> m_ImportItems;

        private readonly FilterComboboxPropertyAdapter m_FilterComboboxPropertyAdapter;

        /// <summary>
        /// Counts retained browsables only; import items are not included.
        /// </summary>
        public int Count
        {
            get { return m_RetentionFlags.Count; }
        }

        /// <summary>
        /// The adapter is stored without a null check and is first used when a retain or reset
        /// fires a change.
        /// </summary>
        internal RetentionHandler(FilterComboboxPropertyAdapter filterComboboxPropertyAdapter)
        {
            m_RetentionFlags = new List<IBrowsable>();
            m_ImportItems = new Dictionary<Guid, IBrowsable>();

            m_FilterComboboxPropertyAdapter = filterComboboxPropertyAdapter;
        }

        bool IRetentionHandler.IsRetained(IBrowsable browsable)
        {
            return m_RetentionFlags.Contains(browsable);
        }

        void IRetentionHandler.Retain(IEnumerable<IBrowsable> browsables)
        {
            foreach (IBrowsable browsable in browsables)
            {
                Retain(browsable);
            }
        }

        void IRetentionHandler.Retain(IBrowsable browsable)
        {
            // This call resolves to the private Retain, not to this explicit member, so it does
            // not recurse.
            Retain(browsable);
        }

        void IRetentionHandler.ResetAllFlags()
        {
            m_RetentionFlags.Clear();
            m_ImportItems.Clear();
            FirePropertyChanged();
        }


        void IRetentionHandler.AddImportItem(Guid oldObjectGuid, IBrowsable newObject)
        {
            // Dictionary.Add throws ArgumentException if the GUID is already mapped, unlike
            // AddImportItems, which skips duplicates.
            m_ImportItems.Add(oldObjectGuid, newObject);
        }

        void IRetentionHandler.AddImportItems(IDictionary<Guid, IBrowsable> importItems)
        {
            foreach (KeyValuePair<Guid, IBrowsable> item in importItems)
            {
                // Existing keys win: an incoming pair whose GUID is already present is dropped,
                // not overwritten.
                if (!m_ImportItems.ContainsKey(item.Key))
                    m_ImportItems.Add(item.Key, item.Value);
            }
        }

        Dictionary<Guid, IBrowsable> IRetentionHandler.ImportItems
        {
            // Returns the handler's own dictionary, so changes made by callers alter the stored
            // map.
            get { return m_ImportItems; }
        }

        private void Retain(IBrowsable browsable)
        {
            if (!m_RetentionFlags.Contains(browsable))
            {
                m_RetentionFlags.Add(browsable);
            }
            // Fires even when the browsable was already retained, and once per item when a
            // sequence is retained.
            FirePropertyChanged();
        }

        private void FirePropertyChanged()
        {
            var args = new PropertyAdapterUpdateEventArgs
            {
                PropertyChangedReason = PropertyChangedReason.PropertiesInstance
            };

            m_FilterComboboxPropertyAdapter.FirePropertyChanged(args);
        }
    }
}
