using System.Collections.Generic;
using Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding;
using Siemens.Automation.Basics.DataBinding;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing
{
    /// <summary>
    /// Representation for an missing folder
    /// </summary>
    internal class MissingOrInvalidBrowsable : BrowsableBase
    {
        private readonly string m_MissingItemText;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.Browsing.MissingOrInvalidBrowsable" /> class.
        /// </summary>
        /// <param name="missingItemText">Text about the missing item</param>
        /// <param name="vciViewModel">The <see cref="T:System.IServiceProvider" /> that provides access to the VCI services.</param>
        /// <exception cref="T:System.ArgumentNullException"> <paramref name="vciViewModel" /> is <see langword="null" />.</exception>
        internal MissingOrInvalidBrowsable(string missingItemText, IVciViewModel vciViewModel)
            : base(vciViewModel)
        {
            m_MissingItemText = missingItemText;
        }

        protected override IEnumerable<IPropertyAdapter> GetPropertyAdapters()
        {
            // The caller's text is shown as the row name; it is either a localized message or an
            // invalid directory name.
            yield return new NamePropertyAdapter(m_MissingItemText);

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
