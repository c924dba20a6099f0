/*
 * Name column for a file. It reads the parsed file info from the inner adapter and returns the
 * file name from its file info as a string. Setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.Client.BL;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileNamePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileNamePropertyAdapter(IPropertyAdapter innerAdapter)
            : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.Name";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }

        public override object PropertyValue
        {
            get
            {
                // The inner value must be an IParsedFileInfo; any other type throws
                // InvalidCastException.
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                return parsedFile.FileInfo.Name;
            }

            set
            {
                throw new NotSupportedException("This property adapter is read-only and cannot be set.");
            }
        }
    }
}
