using System.Collections.Generic;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.Basics;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
    /// <summary>
    /// Representation for an invalid file
    /// </summary>
    internal class InvalidFileBrowsable : BrowsableBase
    {
        private string m_FileName;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.InvalidFileBrowsable" /> class.
        /// </summary>
        /// <param name="file">Path of the invalid file</param>
        /// <param name="parentDirectory">Directory containing the invalid file</param>
        /// <param name="vciViewModel">The <see cref="T:System.IServiceProvider" /> that provides access to the VCI services.</param>
        /// <exception cref="T:System.ArgumentNullException"> <paramref name="vciViewModel" /> is <see langword="null" />.</exception>
        internal InvalidFileBrowsable(string file, ISafeDirectoryInfo parentDirectory, IVciViewModel vciViewModel)
            : base(vciViewModel)
        {
            // Keeps only the part after the last backslash; with no backslash LastIndexOf gives -1
            // and the whole string is used.
            m_FileName = file.Substring(file.LastIndexOf("\\") + 1);
            ParentDirectory = parentDirectory;
        }

        internal ISafeDirectoryInfo ParentDirectory { get; }

        protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
        {
            // The name comes from the raw path because an invalid name cannot be wrapped in a safe
            // file info.
            yield return new NamePropertyAdapter(m_FileName);
            // Typed as a plain file even though the name is invalid.
            yield return new FileTypePropertyAdapter(this, FileType.File);
        }

        /// <summary>
        /// Gets the type name in plural (e.g. modules instead of module).
        /// </summary>
        protected override string PluralTypeName => "files";

        /// <summary>
        /// Gets the type name in singular (e.g. module instead of modules).
        /// </summary>
        protected override string SingleTypeName => "file";
    }
}
