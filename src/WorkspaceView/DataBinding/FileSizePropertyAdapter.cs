/*
 * Size column for a file. It reads the parsed file info from the inner adapter and returns the
 * file length as a long. Setting the value throws.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;
using Siemens.Automation.Vci.Util.SafeFileHandling;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileSizePropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileSizePropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.Size";
            }
        }

        public override Type PropertyType
        {
            get
            {
                return typeof(long);
            }
        }

        public override object PropertyValue
        {
            get
            {
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                ISafeFileInfo fileInfo = parsedFile.FileInfo;

                // A file that does not exist reports 0L, so the boxed value is a long in both
                // branches, matching PropertyType.
                if (fileInfo.Exists)
                {
                    return fileInfo.Length;
                }

                return 0L;
            }
            set
            {
                throw new NotSupportedException("This property adapter is read only.");
            }
        }
    }
}
