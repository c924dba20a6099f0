using System;
using System.Collections.Generic;
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.ComponentContracts;
using Siemens.Automation.Vci.Storage.BL;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
	/// <summary>
	/// Browsable class for represented a parent directory
	/// Object can not be linked.
	/// </summary>
	class ParentDirectoryBrowsable : BrowsableBase
	{
		/// <summary>
		/// The directory to be used for this browsable
		/// </summary>
		private readonly ISafeDirectoryInfo m_DirectoryInfo;

		/// <summary>
		/// The directory to be used for this browsable
		/// </summary>
		internal ISafeDirectoryInfo ParentDirectory
		{
			get { return m_DirectoryInfo; }
		}

		/// <summary>
		/// Creates a new <see cref="ParentDirectoryBrowsable"/> for a specific directory
		/// </summary>
		/// <param name="directoryInfo">the directory to be used for this browsable</param>
		/// <param name="vciViewModel">the parent VciViewModel</param>
		internal ParentDirectoryBrowsable(ISafeDirectoryInfo directoryInfo, IVciViewModel vciViewModel): base(vciViewModel)
		{
			// The directory is only exposed through ParentDirectory and is not shown as a
			// property.
			m_DirectoryInfo = directoryInfo; 
		}

		/// <summary>
		/// Get property adapters
		/// </summary>
		/// <returns>property adapters</returns>
		protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
		{
			// The name is fixed to the parent-directory marker and does not come from the wrapped
			// directory.
			yield return new NamePropertyAdapter("..\\");
			yield return new FileTypePropertyAdapter(this, FileType.ParentDirectory);
		}

		/// <summary>
		/// Returns the singular type name
		/// </summary>
		protected override string SingleTypeName
		{
			get { return "parent"; }
		}

		/// <summary>
		/// Returns the plural type name
		/// </summary>
		protected override string PluralTypeName
		{
			get { return "parents"; }
		}
		
	}
}
