using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Storage.BL.BusinessLogic;
using Siemens.Automation.Vci.Util.Browsables;

namespace Siemens.Automation.Vci.ViewModel.UI.DataBinding.Browsables
{
	/// <summary>
	/// A browsable collection which wraps an inner collection and wraps every browsable to an BL project equivalent wrapper.
	/// </summary>
	[Private]
	internal class ProjectBrowsableCollectionWrapper : VciBrowsableCollectionWrapperBase
	{
		private readonly IVciViewModel m_VciViewModel;

		private readonly IWorkspaceStorageQueryHelper m_StorageQueryHelper;

		/// <summary>
		/// Initializes a new instance of the ProjectBrowsableCollectionWrapper class.
		/// </summary>
		/// <param name="innerCollection">The innerCollection to be wrapped.</param>
		/// <param name="vciViewModel">The corresponding vciViewModel.</param>
		/// <param name="storageQueryHelper">The query helper used by the wrapped browsable for storage queries.</param>
		public ProjectBrowsableCollectionWrapper(IBrowsableCollection innerCollection, IVciViewModel vciViewModel, IWorkspaceStorageQueryHelper storageQueryHelper)
			: base(innerCollection)
		{
			m_VciViewModel = vciViewModel;
			m_StorageQueryHelper = storageQueryHelper;
		}

		/// <summary>Gets a wrapper browsable for the supplied inner browsable.</summary>
		/// <param name="innerBrowsable">The browsable to be wrapped.</param>
		/// <returns>A wrapper browsable for the supplied inner browsable.</returns>
		protected override IBrowsable OnGetWrapElement(IBrowsable innerBrowsable)
		{
			// Every inner element is wrapped through the view model's factory together with the
			// shared storage query helper.
			return ((IVciViewModelInternal)m_VciViewModel).ProjectBrowsableFactory.GetProjectBrowsable(innerBrowsable, m_VciViewModel, m_StorageQueryHelper);
		}

		public void Refresh()
        {
			((IProjectViewModelInternal)m_VciViewModel.ProjectViewModel).PreRefresh();
			// The project view model is notified before and after the base refresh, so both calls
			// wrap the refresh of the whole collection.
			base.Refresh();
			((IProjectViewModelInternal)m_VciViewModel.ProjectViewModel).PostRefresh();
		}
    }
}
