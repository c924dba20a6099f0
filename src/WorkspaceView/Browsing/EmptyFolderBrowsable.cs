using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.Vci.Util.SafeFileHandling;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
    /// <summary>
    /// Representation for an empty folder
    /// </summary>
    internal class EmptyFolderBrowsable : BrowsableBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.EmptyFolderBrowsable" /> class.
        /// </summary>
        /// <param name="parentDirectory">Directory of the empty folder</param>
        /// <param name="vciViewModel">The <see cref="T:System.IServiceProvider" /> that provides access to the VCI services.</param>
        /// <exception cref="T:System.ArgumentNullException"> <paramref name="vciViewModel" /> is <see langword="null" />.</exception>
        internal EmptyFolderBrowsable(ISafeDirectoryInfo parentDirectory, IVciViewModel vciViewModel)
            : base(vciViewModel)
        {
            // Kept so the placeholder can still name the folder it stands for, even though it
            // shows no path.
            DirectoryInfo = parentDirectory;
        }

        internal ISafeDirectoryInfo DirectoryInfo;
        
        protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
        {
            // The display name is the localized "EmptyFolder" text, not a file name.
            yield return new NamePropertyAdapter(MultilingualTextFactory.CreateResourceBased("EmptyFolder", GetType()).ToString());

            // Typed like a missing or invalid folder so it gets the placeholder styling instead of
            // a real entry's.
            yield return new FileTypePropertyAdapter(this, FileType.MissingOrInvalidFolder);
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
