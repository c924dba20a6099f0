using System.Collections.Generic;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
  /// <summary>
  /// Encapsulates a VCI file <see cref="T:System.IO.FileInfo" />, and contains the
  /// file name and the file contents in its properties.
  /// </summary>
  internal class FileBrowsable : BrowsableBase
	{
		/// <summary>
        /// PropertyAdapter used for the parsed file contents of the file.
        /// </summary>
		private readonly IPropertyAdapter m_ParsedFileInfoPropertyAdapter;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.FileBrowsable" /> class.
		/// Creates a file browsable. Instantiates a new file browsable with the given file and invalidates the
		/// file cache.
		/// </summary>
		/// <param name="initialFileInfo">The safe file info.</param>
		/// <param name="vciViewModel">The VciViewModel.</param>
		/// <param name="fileInfoParserServiceManager">The file parser manager</param>
		internal FileBrowsable(ISafeFileInfo initialFileInfo, IVciViewModel vciViewModel,
			IFileInfoParserServiceManager fileInfoParserServiceManager)
          : base(vciViewModel)
		{
			// One shared adapter parses the file and follows watcher changes; every per-column
			// adapter below reads from it.
			m_ParsedFileInfoPropertyAdapter = new FileInfoPropertyAdapter(
				this, "fileInfo",
				typeof(SafeFileInfo), initialFileInfo,
				((IVciViewModelInternal)vciViewModel).WorkspaceDirectoryWatcher,
				fileInfoParserServiceManager, vciViewModel);
		}

		/// <summary>
		/// Gets the type name in plural (e.g. modules instead of module).
		/// </summary>
		protected override string PluralTypeName => "files";

		/// <summary>
		/// Gets the type name in singular (e.g. module instead of modules).
		/// </summary>
		protected override string SingleTypeName => "file";

        /// <summary>
        /// Gets a new instance of all the <see cref="T:Siemens.Automation.Basics.DataBinding.IPropertyAdapter" /> that are needed for
        /// the object. After instantiating the <see cref="T:Siemens.Automation.Basics.DataBinding.IPropertyAdapter" />, the newly
        /// created <see cref="T:Siemens.Automation.Basics.DataBinding.IPropertyAdapter" /> needs to call their
        /// Update()-method to determine the initial state.
        /// </summary>
        /// <returns>A list of all the needed <see cref="T:Siemens.Automation.Basics.DataBinding.IPropertyAdapter" />s for the object.</returns>
        protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
		{
			yield return new FileNamePropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FileSizePropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FileModifiedDatePropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FileTypePropertyAdapter(this, FileType.File);
			yield return new FileContentPropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FileContentIconPropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FileContentObjectTypePropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			yield return new FullFilePathPropertyAdapter(m_ParsedFileInfoPropertyAdapter);
			// The shared adapter is returned last, after the derived adapters that wrap it.
			yield return m_ParsedFileInfoPropertyAdapter;
		}

        /// <summary>
        /// Valid only while the shared adapter holds a parsed file; the cast fails for any other
        /// value.
        /// </summary>
        internal IParsedFileInfo ParsedFile => (IParsedFileInfo)m_ParsedFileInfoPropertyAdapter.PropertyValue;
	}
}
