/*
 * Modified date column for a file. It reads the parsed file info from the inner adapter and
 * returns the file's last write time, typed as DateTime. Setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.Client.BL;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileModifiedDatePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileModifiedDatePropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.ModifyDate";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(DateTime);
            }
        }

        public override object PropertyValue
        {
            get
            {
                // The hard cast requires an IParsedFileInfo; any other type throws
                // InvalidCastException.
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                return parsedFile.FileInfo.LastWriteTime;
            }

            set
            {
                throw new NotSupportedException("This property adapter is read only.");
            }
        }
    }
}
