/*
 * Exposes the file's underlying FileInfo under the name FilePath. The parsed info is read from the
 * inner adapter once, in the constructor, and kept.
 */
using System;
using System.IO;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FullFilePathPropertyAdapter : DelegatingPropertyAdapterBase
    {
        private IParsedFileInfo m_ParsedFileInfo;

        public FullFilePathPropertyAdapter(IPropertyAdapter innerAdapter)
            : base(innerAdapter)
        {
            // Read only here, so later changes to the inner adapter's value do not reach this
            // adapter.
            m_ParsedFileInfo = (IParsedFileInfo)innerAdapter.PropertyValue;
        }

        public override Type PropertyType
        {
            get { return typeof(FileInfo); }
        }

        public override string PropertyName
        {
            get { return "FilePath"; }
        }

        public override object PropertyValue
        {
            get { return m_ParsedFileInfo.FileInfo.FileInfo; }
        }
    }
}
