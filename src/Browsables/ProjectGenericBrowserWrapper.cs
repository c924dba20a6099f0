/*
 * Wraps a generic browser so that the collections it returns become
 * ProjectBrowsableCollectionWrapper instances and single browsables become ProjectBrowsables.
 * Single browsables come from the view model's shared ProjectBrowsableFactory, so the same inner
 * object maps to the same cached wrapper.
 */
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.CommonServices;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.ViewModel.UI;
using Siemens.Automation.Vci.ViewModel.UI.DataBinding.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.Browsables
{
    /// <summary>
    /// A wrapper for an IGenericBrowser that forwards most calls (through DelegatingGenericBrowserWrapper) but
    /// wraps the brewsables that it returns in ProjectBrowsable.
    /// </summary>
    internal class ProjectGenericBrowserWrapper : DelegatingGenericBrowserWrapper
    {
        private readonly IVciViewModel m_VciViewModel;
        private readonly IWorkspaceStorageQueryHelper m_StorageQueryHelper;

        public ProjectGenericBrowserWrapper(IGenericBrowser genericBrowser, IVciViewModel vciViewModel, IWorkspaceStorageQueryHelper storageQueryHelper)
            : base(genericBrowser)
        {
            m_VciViewModel = vciViewModel;
            m_StorageQueryHelper = storageQueryHelper;
        }

        protected override IBrowsableCollection WrapCollection(IBrowsableCollection innerCollection)
        {
            // Each call creates a new collection wrapper that carries the same view model and
            // storage helper.
            return new ProjectBrowsableCollectionWrapper(innerCollection, m_VciViewModel, m_StorageQueryHelper);
        }

        protected override IBrowsable WrapBrowsable(IBrowsable innerBrowsable)
        {
            // Casts the view model to IVciViewModelInternal to reach the factory, and returns null
            // once that factory has been cleared.
            return ((IVciViewModelInternal)m_VciViewModel).ProjectBrowsableFactory.GetProjectBrowsable(innerBrowsable, m_VciViewModel, m_StorageQueryHelper);
        }
    }
}
