/*
 * Caches one ProjectBrowsable per inner browsable and one support provider per inner browsable.
 * Repeated wrapping of the same inner object returns the same wrapper, and the DLC lookup runs at
 * most once per inner object. GetProjectBrowsable registers each wrapper before the wrapper can
 * call back, through the shared delegate, into GetSupportProviderForBrowsable, and that lookup
 * depends on the entry. Clear sets both dictionaries to null, and after that both lookups return
 * null.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.Browsables
{
    /// <summary>
    /// Cache ProjectBrowsable for ProjectBrowsableCollectionWrapper and ProjectDocumentBrowsableCollectionWrapper.
    /// </summary>
    internal sealed class ProjectBrowsableFactory
    {
        // key = inner object of ProjectBrowsable, value = ProjectBrowsable itself
        private Dictionary<IBrowsable, IBrowsable> m_BrowsableDictionary;

        internal ProjectBrowsableFactory()
        {
            m_BrowsableDictionary = new Dictionary<IBrowsable, IBrowsable>();
            m_BrowsableSupportProviderDictionary = new Dictionary<IBrowsable, IVciSupportProvider>();
            // One delegate instance is created here and handed to every ProjectBrowsable that this
            // factory builds.
            m_getSupportProviderForBrowsableFunc = GetSupportProviderForBrowsable;
        }

        /// <summary>
        /// Gets the cached project browsable for the given inner browsable or creates a new one.
        /// </summary>
        internal IBrowsable GetProjectBrowsable(IBrowsable innerBrowsable, IVciViewModel vciViewModel,
            IWorkspaceStorageQueryHelper storageQueryHelper)
        {
            // The factory has already been cleared.
            if (m_BrowsableDictionary is null)
            {
                return null;
            }

            if (m_BrowsableDictionary.ContainsKey(innerBrowsable))
            {
                var projectBrowsable = m_BrowsableDictionary[innerBrowsable] as ProjectBrowsable;
                // A cached wrapper is reused only while its deleted state matches the inner
                // browsable's. On a mismatch the entry is removed and a new wrapper is built
                // below.
                if (projectBrowsable.IsDeleted == innerBrowsable.IsDeleted)
                {
                    // Reusing a wrapper refreshes its status adapter's cache and notifies
                    // listeners, but only when that adapter is a StatusPropertyAdapter.
                    projectBrowsable?.InvalidateCacheAndNotifyListeners();
                    return projectBrowsable;
                }

                m_BrowsableDictionary.Remove(innerBrowsable);
            }

            var browsable = new ProjectBrowsable(innerBrowsable, vciViewModel, storageQueryHelper, m_getSupportProviderForBrowsableFunc);
            // The wrapper must be registered before its support provider is requested, because the
            // lookup below reads this entry.
            m_BrowsableDictionary[innerBrowsable] = browsable;
            return browsable;
        }

        private Dictionary<IBrowsable, IVciSupportProvider> m_BrowsableSupportProviderDictionary;
        private readonly Func<IBrowsable, IVciSupportProvider> m_getSupportProviderForBrowsableFunc;

        private IVciSupportProvider GetSupportProviderForBrowsable(IBrowsable innerBrowsable)
        {
            IVciSupportProvider supportProvider = null;
            // The factory has already been cleared.
            if (m_BrowsableSupportProviderDictionary is null)
            {
                return null;
            }

            if (m_BrowsableSupportProviderDictionary.ContainsKey(innerBrowsable))
            {
                supportProvider = m_BrowsableSupportProviderDictionary[innerBrowsable];
            }
            else
            {
                // The working context is found from the registered ProjectBrowsable. The inner
                // browsable must already be in m_BrowsableDictionary, or the indexer throws
                // KeyNotFoundException.
                var context = WorkingContext.FindWorkingContextForGivenObjects(new[] { m_BrowsableDictionary[innerBrowsable] });
                var filter = new DlcLoadFilter
                {
                    InterfaceIds = new[] { typeof(IVciClientProvider).FullName! }
                };

                // Loads each DLC that exposes IVciClientProvider, and the first one that returns a
                // non-null provider wins.
                foreach (var dlc in context.DlcManager.Load(filter))
                {
                    if (dlc is not IVciClientProvider clientProvider)
                    {
                        // A loaded DLC that does not implement IVciClientProvider aborts the whole
                        // lookup.
                        throw new InvalidOperationException("The client logic provider dlc was not an IVciClientProvider.");
                    }

                    supportProvider = clientProvider.GetSupportProvider(innerBrowsable);
                    if (supportProvider is not null)
                    {
                        break;
                    }
                }

                // Null results are cached too. ContainsKey still finds the entry, so a browsable
                // with no provider is not searched again.
                m_BrowsableSupportProviderDictionary[innerBrowsable] = supportProvider;
            }

            return supportProvider;
        }

        internal void Clear()
        {
            m_BrowsableDictionary.Clear();
            m_BrowsableDictionary = null;

            m_BrowsableSupportProviderDictionary.Clear();
            m_BrowsableSupportProviderDictionary = null;
        }
    }
}
