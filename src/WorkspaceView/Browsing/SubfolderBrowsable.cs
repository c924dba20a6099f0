using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
	/// <summary>
	/// Browsable class for a directory.
	/// Directory can be linked.
	/// </summary>
	class SubfolderBrowsable : BrowsableBase
	{
		private readonly IPropertyAdapter m_DirectoryInfoPropertyAdapter;

		/// <summary>
		/// The directory to be used for this browsable
		/// </summary>
		internal ISafeDirectoryInfo Directory
		{
			// Reads the directory back from the adapter, so the value reflects whatever the
			// adapter currently holds.
			get { return (ISafeDirectoryInfo)m_DirectoryInfoPropertyAdapter.PropertyValue; }
		}


		internal SubfolderBrowsable (ISafeDirectoryInfo directory, IVciViewModel vciViewModel)
			: base(vciViewModel)
		{
			// The adapter is created in the constructor and reused for every property container,
			// so Directory and the listed property share one instance watched by the workspace
			// directory watcher.
			m_DirectoryInfoPropertyAdapter = new DirectoryInfoPropertyAdapter(this, "directoryInfo",
                                        typeof(SafeDirectoryInfo),					// type of the property value
                                        directory,							        // DirectoryInfo of this folder
                                        ((IVciViewModelInternal)vciViewModel).WorkspaceDirectoryWatcher, vciViewModel);	// Property adapter watcher
		}


		/// <summary>
		/// Get plural type name
		/// </summary>
		protected override string PluralTypeName
		{
			get
			{
				return "folders";
			}
		}


		/// <summary>
		/// Get singular type name
		/// </summary>
		protected override string SingleTypeName
		{
			get
			{
				return "folder";
			}
		}

		/// <summary>
		/// Gets the corresponding property adapters
		/// </summary>
		/// <returns></returns>
		protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
		{
			// The folder name is derived from the directory adapter instead of a fixed string.
			yield return new FolderNamePropertyAdapter(m_DirectoryInfoPropertyAdapter);
			yield return new FileTypePropertyAdapter(this, FileType.Directory);
			// The directory adapter itself is listed last so the property container can also look
			// it up.
			yield return m_DirectoryInfoPropertyAdapter;
		}
	}
}
