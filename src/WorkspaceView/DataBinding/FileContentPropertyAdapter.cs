/*
 * Content column for a file. It reads the parsed file info from the inner adapter and returns its
 * object name as a string. Setting the value throws NotSupportedException.
 */
using System;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.Vci.Client.BL;
using Siemens.Automation.Vci.Util.DataBinding.PropertyAdapter;

namespace Siemens.Automation.Vci.ViewModel.UI.WorkspaceView.DataBinding
{
    internal class FileContentPropertyAdapter : DelegatingPropertyAdapterBase
    {
        public FileContentPropertyAdapter(IPropertyAdapter innerAdapter) : base(innerAdapter)
        {
        }

        public override string PropertyName
        {
            get
            {
                return "Workspace.Column.Content";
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
                // The inner value must be an IParsedFileInfo, or the cast throws; null fails on
                // the next line.
                var parsedFile = (IParsedFileInfo)InnerAdapter.PropertyValue;
                return parsedFile.ObjectName;
            }

            set
            {
                throw new NotSupportedException("This property adapter is read only.");
            }
        }
    }
}
