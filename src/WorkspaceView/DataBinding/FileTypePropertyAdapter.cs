/*
 * A fixed property named FileType that returns the FileType given at construction. It adds no
 * watcher, so it never reports a change.
 */
using Siemens.Automation.Basics.Browsing;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    [PrivateAttribute]
    internal class FileTypePropertyAdapter: PropertyAdapterBase
    {
        readonly FileType m_FileType;
        public FileTypePropertyAdapter(IBrowsable ownerBrowsable, FileType fileType):
        base(ownerBrowsable, "FileType", typeof(FileType) )
        {
            m_FileType = fileType;
        }

        protected override object GetValue()
        {
            return m_FileType;
        }
    }
}
